/*
 * Builds a simple reflective material from six inputs: diffuse, reflection colour, glossiness,
 * Fresnel IOR, opacity and emission. The component reads each input into a goo whose fields start
 * at defaults. The goo exports a BRDFVRayMtl wrapped in an MtlSingleBRDF and, on later updates,
 * rewrites only the BRDF properties whose inputs changed. The same defaults are used to register
 * the inputs, so unconnected inputs match the export defaults. The Inputs enum indexes both
 * GetData and IsParamChanged, so its order must follow the registration order.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using GH_IO.Serialization;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using VRay;
using VRay.Plugins;

namespace VRayForGrasshopper
{
    public class VRayMaterialSimpleGoo : VRayMaterialGoo
    {
        public VRayAColorTexFileNameGoo diffuse;
        public VRayAColorTexFileNameGoo reflection;
        public VRayAColorTexFileNameGoo reflectionGlossiness;
        /// <summary>
        /// A plain number, not a texture, so it is cast to float and written straight to the BRDF.
        /// </summary>
        public double reflectionIOR;
        public VRayAColorTexFileNameGoo opacity;
        public VRayAColorTexFileNameGoo emission;

        public VRayMaterialSimpleGoo(VRayComponent component, int iteration = 0) : base(component, iteration)
        {
            // Defaults are 0.54 grey for diffuse and reflection, black emission, opacity 1,
            // glossiness 0.85 and IOR 1.3. These same objects become the component's input
            // defaults.
            diffuse = new VRayAColorTexFileNameGoo(VRayGlobal.FromFloatColor(0.54f));
            emission = new VRayAColorTexFileNameGoo(VRayGlobal.FromFloatColor(0.0f));
            opacity = new VRayAColorTexFileNameGoo(1.0f);
            reflection = new VRayAColorTexFileNameGoo(VRayGlobal.FromFloatColor(0.54f));
            reflectionGlossiness = new VRayAColorTexFileNameGoo(0.85f);
            reflectionIOR = 1.3;
        }
        public override void AddToRenderer(VRayRenderer renderer, PluginRegister register)
        {
            if (!BeginAddToRenderer(renderer, register))
                return;

            // UpdateRenderer fetches the BRDF again by the key "brdfMtl", so the two keys must
            // match.
            BRDFVRayMtl brdf = FetchPlugin<BRDFVRayMtl>(renderer, register, "brdfMtl", true);

            // Each texture input exports itself as a sub-plugin named by its slot. The trailing
            // flag is true only for glossiness and opacity, and the update path passes the same
            // slot names and flags.
            brdf.Diffuse = diffuse.AddToRenderer(renderer, register, this, "diffuse", false);
            brdf.Reflect = reflection.AddToRenderer(renderer, register, this, "reflection", false);
            brdf.ReflectGlossiness = reflectionGlossiness.AddToRenderer(renderer, register, this, "reflectionGlossiness", true);
            // These values are fixed, not driven by inputs, and the update path never rewrites
            // them.
            brdf.HilightGlossiness = 0.85f;

            brdf.Fresnel = true;
            brdf.FresnelIor = (float)reflectionIOR;
            brdf.FresnelIorLock = false;
            brdf.ReflectDepth = 2;

            brdf.Opacity = opacity.AddToRenderer(renderer, register, this, "opacity", true);
            brdf.OpacitySource = 0;

            brdf.SelfIllumination = emission.AddToRenderer(renderer, register, this, "self_illumination", false);

            // The wrapper's name becomes PrincipalPluginName, which is the name other plugins use
            // to reference this material.
            MtlSingleBRDF name = FetchPlugin<MtlSingleBRDF>(renderer, register, "mtlSingle", true);
            name.Brdf = brdf;

            PrincipalPluginName = name.GetName();

            EndAddToRenderer(renderer, register);
        }

        public override void UpdateRenderer(VRayRenderer renderer, PluginRegister register)
        {
            if (!BeginUpdateRenderer(renderer, register))
                return;

            // The wrapper plugin and PrincipalPluginName are left as they are, and only the BRDF
            // properties whose inputs changed are rewritten.
            BRDFVRayMtl brdf = GetPlugin<BRDFVRayMtl>(renderer, register, "brdfMtl", true);

            if (IsParamChanged(VRayMaterialSimpleComponent.Inputs.Diffuse))
                brdf.Diffuse = diffuse.UpdateRenderer(renderer, register, this, "diffuse", false);

            if (IsParamChanged(VRayMaterialSimpleComponent.Inputs.Reflection))
                brdf.Reflect = reflection.UpdateRenderer(renderer, register, this, "reflection", false);

            if (IsParamChanged(VRayMaterialSimpleComponent.Inputs.ReflectionGloss))
                brdf.ReflectGlossiness = reflectionGlossiness.UpdateRenderer(renderer, register, this, "reflectionGlossiness", true);

            if (IsParamChanged(VRayMaterialSimpleComponent.Inputs.ReflectionIOR))
                brdf.FresnelIor = (float)reflectionIOR;

            if (IsParamChanged(VRayMaterialSimpleComponent.Inputs.Opacity))
                brdf.Opacity = opacity.UpdateRenderer(renderer, register, this, "opacity", true);

            if (IsParamChanged(VRayMaterialSimpleComponent.Inputs.Emission))
                brdf.SelfIllumination = emission.UpdateRenderer(renderer, register, this, "self_illumination", false);

            EndUpdateRenderer(renderer, register);
        }

        /// <summary>
        /// Adds the components feeding each texture input, skipping null inputs, so their plugins
        /// count as active too.
        /// </summary>
        public override void FillActiveComponents(Dictionary<Guid, HashSet<int>> componentIterations)
        {
            base.FillActiveComponents(componentIterations);
            if (diffuse != null)
                diffuse.FillActiveComponents(componentIterations);
            if (reflection != null)
                reflection.FillActiveComponents(componentIterations);
            if (reflectionGlossiness != null)
                reflectionGlossiness.FillActiveComponents(componentIterations);
            if (emission != null)
                emission.FillActiveComponents(componentIterations);
            if (opacity != null)
                opacity.FillActiveComponents(componentIterations);
        }

        /// <summary>
        /// All six values feed the hash in a fixed order, including the IOR number.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<object> EnumParamHashSources
        { get {
                yield return diffuse;
                yield return reflection;
                yield return reflectionGlossiness;
                yield return reflectionIOR;
                yield return opacity;
                yield return emission;
            } }
    }
    public class VRayMaterialSimpleComponent : VRayComponent
    {
        public VRayMaterialSimpleComponent() : base("MtlSimple", "Materials", "{8991BA2F-3099-480C-928D-B8DB658287DC}", Resource.Material_Simple,  GH_Exposure.primary){}

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);

            // The menu item runs OnSaveAsVRMat to save the material as a .vrmat file.
            GH_DocumentObject.Menu_AppendItem(menu, Resource.Generic_Menu_SaveVRMat, OnSaveAsVRMat, Resource.Save);
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // A throwaway goo, used only to supply default values.
            var defaults = new VRayMaterialSimpleGoo(this);

            AddAColorTexParameter(pManager, Resource.MtlSimple_Diffuse_Name, Resource.MtlSimple_Diffuse_Nickname, Resource.MtlSimple_Diffuse_Description, GH_ParamAccess.item, defaults.diffuse);
            AddAColorTexParameter(pManager, Resource.MtlSimple_Reflection_Name, Resource.MtlSimple_Reflection_Nickname, Resource.MtlSimple_Reflection_Description, GH_ParamAccess.item, defaults.reflection);
            AddAColorTexParameter(pManager, Resource.MtlSimple_Glossiness_Name, Resource.MtlSimple_Glossiness_Nickname, Resource.MtlSimple_Glossiness_Description, GH_ParamAccess.item, defaults.reflectionGlossiness);
            pManager.AddNumberParameter(Resource.MtlSimple_IOR_Name, Resource.MtlSimple_IOR_Nickname, Resource.MtlSimple_IOR_Description, GH_ParamAccess.item, defaults.reflectionIOR);
            AddAColorTexParameter(pManager, Resource.MtlSimple_Opacity_Name, Resource.MtlSimple_Opacity_Nickname, Resource.MtlSimple_Opacity_Description, GH_ParamAccess.item, defaults.opacity);
            AddAColorTexParameter(pManager, Resource.MtlSimple_Emission_Name, Resource.MtlSimple_Emission_Nickname, Resource.MtlSimple_Emission_Description, GH_ParamAccess.item, defaults.emission);

            // Base inputs come after these six, so these keep indices 0–5 to match Inputs.
            base.RegisterInputParams(pManager);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(Resource.MtlSimple_Material_Name, Resource.MtlSimple_Material_Nickname, Resource.MtlSimple_Material_Description, GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Passing DA.Iteration keeps each iteration's plugins apart in the register. Fields
            // start at the defaults and are overwritten from the inputs.
            VRayMaterialSimpleGoo mat = new VRayMaterialSimpleGoo(this, DA.Iteration);
            DA.GetData((int)Inputs.Diffuse, ref mat.diffuse);
            DA.GetData((int)Inputs.Reflection, ref mat.reflection);
            DA.GetData((int)Inputs.ReflectionGloss, ref mat.reflectionGlossiness);
            DA.GetData((int)Inputs.ReflectionIOR, ref mat.reflectionIOR);
            DA.GetData((int)Inputs.Opacity, ref mat.opacity);
            DA.GetData((int)Inputs.Emission, ref mat.emission);
            // The material is output at index 0, the only output, before being passed to
            // UpdateHashMatrix.
            DA.SetData(0, mat);

            UpdateHashMatrix(mat);
        }

        public enum Inputs
        {
            Diffuse,
            Reflection,
            ReflectionGloss,
            ReflectionIOR,
            Opacity,
            Emission
        }
    }
}
