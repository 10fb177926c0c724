/*
 * Builds a directional-light value from six component inputs and maps it onto a MayaLightDirect
 * render plugin. The component reads each input into a fresh VRayLightDirectGoo per solve
 * iteration, outputs it and refreshes its hash matrix. On the first pass the goo creates the
 * plugin with every setting; on later passes it rewrites only the settings whose inputs
 * IsParamChanged reports. The Inputs enum ties these steps together, because its values are the
 * input indices used at registration, in SolveInstance and in change checks. The viewport shows
 * the light as an arrow from position to target.
 */
using System.Drawing;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Grasshopper.Kernel.Types;

using VRay.Plugins;

namespace VRayForGrasshopper
{
    public class VRayLightDirectGoo : VRayLightGoo
    {
        /// <summary>
        /// Fields are public so SolveInstance can pass them by ref straight into DA.GetData.
        /// </summary>
        public bool on;
        public Point3d position;
        public Point3d target;
        public Color color;
        public double intensity;
        public double shadowSoftness;

        /// <summary>
        /// component may be null, as in RegisterInputParams, to build an instance only for reading
        /// its default values.
        /// </summary>
        public VRayLightDirectGoo(VRayComponent component, int iteration = 0)
            : base(component, iteration)
        {
            on = true;
            position = new Point3d(1.000, 1.000, 1.000);
            target = new Point3d(0.000, 0.000, 0.000);
            color = VRayGlobal.FromFloatColor(1.000f);
            intensity = 1.000;
            shadowSoftness = 0.080;
        }

        public override void AddToRenderer(VRay.VRayRenderer renderer, PluginRegister register)
        {
            // Returns early, with nothing set, when BeginAddToRenderer reports false;
            // EndAddToRenderer is reached only after every setting is written.
            if (!BeginAddToRenderer(renderer, register)) { return; }

            var lightGeneric = FetchPlugin<MayaLightDirect>(renderer, register, "mayaLightDirect");

            lightGeneric.Enabled = on;
            // Position and target together form the transform, so the light aims from position
            // toward target; with the defaults it points from (1,1,1) to the origin.
            lightGeneric.Transform = VRayGlobal.ToVRayTransform(position, target);
            lightGeneric.Color = VRayGlobal.ToVRay(color);
            lightGeneric.Intensity = (float)intensity;

            lightGeneric.ShadowRadius = (float)shadowSoftness;
            // Shadow radius mode and specular contribution are written only here and never in
            // UpdateRenderer, so they keep these fixed values.
            lightGeneric.ShadowRadiusMode = 0;

            lightGeneric.SpecularContribution = 0.5f;
            PrincipalPluginName = lightGeneric.GetName();

            EndAddToRenderer(renderer, register);
        }

        public override void UpdateRenderer(VRay.VRayRenderer renderer, PluginRegister register)
        {
            if (!BeginUpdateRenderer(renderer, register)) { return; }

            // Uses the same plugin type and name as AddToRenderer so that it reaches the plugin
            // created there.
            var lightGeneric = GetPlugin<MayaLightDirect>(renderer, register, "mayaLightDirect");

            if (IsParamChanged(VRayLightDirectComponent.Inputs.On))
            {
                lightGeneric.Enabled = on;
            }

            // The transform depends on both points, so a change to either one rebuilds it.
            if (IsParamChanged(VRayLightDirectComponent.Inputs.Position,
                               VRayLightDirectComponent.Inputs.Target))
            {
                lightGeneric.Transform = VRayGlobal.ToVRayTransform(position, target);
            }

            if (IsParamChanged(VRayLightDirectComponent.Inputs.Color))
            {
                lightGeneric.Color = VRayGlobal.ToVRay(color);
            }

            if (IsParamChanged(VRayLightDirectComponent.Inputs.Intensity))
            {
                lightGeneric.Intensity = (float)intensity;
            }

            if (IsParamChanged(VRayLightDirectComponent.Inputs.ShadowSoftness))
            {
                lightGeneric.ShadowRadius = (float)shadowSoftness;
            }


            EndUpdateRenderer(renderer, register);
        }


        public override PreviewCache UpdatePreviewCache()
        {
            // A light that is off gets no cache; DrawViewportWires then gets null from its cast
            // and draws nothing.
            if (!on)
                return null;

            var l = new Line(this.position, this.target);
            // The bounding box is the line's own box, so it spans just the two endpoints.
            return new LocalPreviewCache() { line = l, boundingBox = l.BoundingBox };
        }

        public override void DrawViewportWires(GH_PreviewWireArgs args)
        {
            LocalPreviewCache cache = PreviewCache as LocalPreviewCache;
            if (cache == null)
                return;

            args.Pipeline.DrawArrow(cache.line, args.Color);
        }

        sealed class LocalPreviewCache : PreviewCache
        {
            public Line line;
        }

        public override System.Collections.Generic.IEnumerable<object> EnumParamHashSources
        {
            get
            {
                // Yields every input-driven field, in the same order as the Inputs enum.
                yield return on;
                yield return position;
                yield return target;
                yield return color;
                yield return intensity;
                yield return shadowSoftness;
            }
        }
    }

    public class VRayLightDirectComponent : VRayComponent
    {
        /// <summary>
        /// Values must match the order in which RegisterInputParams adds inputs and the indices
        /// SolveInstance reads; IsParamChanged and ShallExpirePreview look inputs up by these
        /// values.
        /// </summary>
        public enum Inputs
        {
            On = 0,
            Position = 1,
            Target = 2,
            Color = 3,
            Intensity = 4,
            ShadowSoftness = 5
        }

        public VRayLightDirectComponent()
            : base("LightDirect", "Lighting", "{E96F8C4D-EFBD-4ECF-B586-D9B598779D78}", VRayForGrasshopper.Resource.Light_Direct, GH_Exposure.secondary)
        { }


        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // A throwaway goo with no component supplies the defaults, so the input defaults
            // always match the goo constructor.
            var defaultPriSrc = new VRayLightDirectGoo(null);

            pManager.AddBooleanParameter(Resource.Light_On_Name, Resource.Light_On_Nickname, Resource.Light_On_Description, GH_ParamAccess.item, defaultPriSrc.on);
            pManager.AddPointParameter(Resource.Light_Position_Name, Resource.Light_Position_Nickname, Resource.Light_Position_Description, GH_ParamAccess.item, defaultPriSrc.position);
            pManager.AddPointParameter(Resource.Light_Target_Name, Resource.Light_Target_Nickname, Resource.Light_Target_Description, GH_ParamAccess.item, defaultPriSrc.target);
            pManager.AddColourParameter(Resource.Light_Color_Name, Resource.Light_Color_Nickname, Resource.Light_Color_Description, GH_ParamAccess.item, defaultPriSrc.color);
            pManager.AddNumberParameter(Resource.Light_Intensity_Name, Resource.Light_Intensity_Nickname, Resource.Light_Intensity_Description, GH_ParamAccess.item, defaultPriSrc.intensity);
            pManager.AddNumberParameter(Resource.Light_ShadowSoftness_Name, Resource.Light_ShadowSoftness_Nickname, Resource.Light_ShadowSoftness_Description, GH_ParamAccess.item, defaultPriSrc.shadowSoftness);

            base.RegisterInputParams(pManager);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(Resource.Light_Light_Name, Resource.Light_Light_Nickname, Resource.Light_Light_Description, GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // A new goo is built for each iteration; where GetData yields nothing, the field keeps
            // its constructor default.
            var outputData = new VRayLightDirectGoo(this, DA.Iteration);

            DA.GetData(0, ref outputData.on);
            DA.GetData(1, ref outputData.position);
            DA.GetData(2, ref outputData.target);
            DA.GetData(3, ref outputData.color);
            DA.GetData(4, ref outputData.intensity);
            DA.GetData(5, ref outputData.shadowSoftness);

            DA.SetData(0, outputData);
            UpdateHashMatrix(outputData);
        }

        protected override bool ShallExpirePreview()
        {
            // Only these inputs move the preview arrow or hide it, so colour, intensity and shadow
            // changes leave the preview as it is.
            return ChangedInputs.HasAny(Inputs.On,
                                        Inputs.Position, 
                                        Inputs.Target);
        }
    }
}
