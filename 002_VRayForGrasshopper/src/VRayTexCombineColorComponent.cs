/*
 * Blends a constant colour with an optional texture into a TexCombineColor renderer plugin, with
 * separate multipliers for the texture and the result and an invert switch. The component reads
 * five inputs into a fresh goo each iteration. The goo's constructor values double as the inputs'
 * registered defaults, because RegisterInputParams reads them from a throwaway instance. On first
 * add every plugin property is written; on update each property is rewritten only when its input
 * is reported changed. When a texture is present, it contributes its own placement, active
 * components and renderer plugin.
 */
using System.Drawing;

using Grasshopper.Kernel;

using VRayForGrasshopper.Extensions;

namespace VRayForGrasshopper
{
    /// <summary>
    /// Holds one iteration's input values; the fields are public so SolveInstance can fill them
    /// through GetData by ref.
    /// </summary>
    public class VRayTexCombineColorGoo : VRayTextureGoo
    {
        //input params
        public Color color;
        public VRayAColorTexFileNameGoo texture;
        public double textureMult;
        public double resultMult;
        public bool resultInvert;

        public VRayTexCombineColorGoo(VRayComponent component, int iteration = 0) : base(component, iteration)
        {
            color = Color.Black;
            texture = null;
            textureMult = 1.0;
            resultMult = 1.0;
            resultInvert = false;
        }

        /// <summary>
        /// Null when there is no texture wrapper or the wrapper holds no texture; otherwise it
        /// passes through the nested texture's own placement, since this blend has no UVW input of
        /// its own.
        /// </summary>
        public override VRayUVWGoo TexturePlacement
        {
            get
            {
                if (texture == null ||texture.Texture == null) return null;

                return texture.Texture.TexturePlacement;
            }
        }

        public override void AddToRenderer(VRay.VRayRenderer renderer, PluginRegister register)
        {
            if (!BeginAddToRenderer(renderer, register)) return;

            var texCombineColor = this.FetchPlugin<VRay.Plugins.TexCombineColor>(renderer, register, "texCombineColor");
            texCombineColor.Color = VRayGlobal.ToVRay(color);
            // A null texture leaves the plugin's Texture null, so only the colour contributes;
            // otherwise the nested texture is added with this goo and the slot name "texture".
            texCombineColor.Texture = texture?.AddToRenderer(renderer, register, this, "texture");
            // The double inputs are narrowed to float for the plugin, so a value such as 1.0
            // becomes 1.0f.
            texCombineColor.TextureMultiplier = (float)textureMult;
            texCombineColor.ResultMultiplier = (float)resultMult;
            texCombineColor.ResultInvert = resultInvert;

            PrincipalPluginName = texCombineColor.GetName();

            EndAddToRenderer(renderer, register);
        }

        public override void UpdateRenderer(VRay.VRayRenderer renderer, PluginRegister register)
        {
            if (!BeginUpdateRenderer(renderer, register)) return;

            var texCombineColor = this.GetPlugin<VRay.Plugins.TexCombineColor>(renderer, register, "texCombineColor");

            if (IsParamChanged(VRayTexCombineColorComponent.Inputs.Color))
            {
                texCombineColor.Color = VRayGlobal.ToVRay(color);
            }

            if (IsParamChanged(VRayTexCombineColorComponent.Inputs.Texture))
            {
                // Removing a connected texture sets Texture back to null on the plugin.
                texCombineColor.Texture = texture?.UpdateRenderer(renderer, register, this, "texture");
            }

            if (IsParamChanged(VRayTexCombineColorComponent.Inputs.TextureMult))
            {
                texCombineColor.TextureMultiplier = (float)textureMult;
            }

            if (IsParamChanged(VRayTexCombineColorComponent.Inputs.ResultMult))
            {
                texCombineColor.ResultMultiplier = (float)resultMult;
            }

            if (IsParamChanged(VRayTexCombineColorComponent.Inputs.ResultInvert))
            {
                texCombineColor.ResultInvert = resultInvert;
            }

            EndUpdateRenderer(renderer, register);
        }

        public override void FillActiveComponents(System.Collections.Generic.Dictionary<System.Guid, System.Collections.Generic.HashSet<int>> componentIterations)
        {
            base.FillActiveComponents(componentIterations);

            if (texture != null) texture.FillActiveComponents(componentIterations);
        }

        public override System.Collections.Generic.IEnumerable<object> EnumParamHashSources
        {
            get
            {
                // Yielded in the same order as VRayTexCombineColorComponent.Inputs, so each value
                // lines up with an input index.
                yield return this.color;
                yield return this.texture;
                yield return textureMult;
                yield return resultMult;
                yield return resultInvert;
            }
        }
    }

    public class VRayTexCombineColorComponent : VRayComponent
    {
        /// <summary>
        /// These members index the inputs in SolveInstance and IsParamChanged, so their order must
        /// match the registration order in RegisterInputParams.
        /// </summary>
        public enum Inputs
        {
            Color,
            Texture,
            TextureMult,
            ResultMult,
            ResultInvert,
        }

        public VRayTexCombineColorComponent()
            : base("TexCombineColor", "Textures", "A760457E-099D-490B-BC7E-C92D555E7E56", Resource.Tex_CombineColor, GH_Exposure.primary)
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Created with a null component only to read its field defaults: black, no texture,
            // both multipliers 1.0 and no inversion.
            var def = new VRayTexCombineColorGoo(null);
            pManager.AddColourParameter(Resource.TexCombineColor_Color_Name, Resource.TexCombineColor_Color_Nickname, Resource.TexCombineColor_Color_Description, GH_ParamAccess.item, def.color);
            AddAColorTexParameter(pManager, Resource.TexCombineColor_Texture_Name, Resource.TexCombineColor_Texture_Nickname, Resource.TexCombineColor_Texture_Description, GH_ParamAccess.item, def.texture);
            pManager.AddNumberParameter(Resource.TexCombineColor_TexMult_Name, Resource.TexCombineColor_TexMult_Nickname, Resource.TexCombineColor_TexMult_Description, GH_ParamAccess.item, def.textureMult);
            pManager.AddNumberParameter(Resource.TexCombineColor_ResMult_Name, Resource.TexCombineColor_ResMult_Nickname, Resource.TexCombineColor_ResMult_Description, GH_ParamAccess.item, def.resultMult);
            pManager.AddBooleanParameter(Resource.TexCombineColor_ResInvert_Name, Resource.TexCombineColor_ResInvert_Nickname, Resource.TexCombineColor_ResInvert_Description, GH_ParamAccess.item, def.resultInvert);
            base.RegisterInputParams(pManager);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(Resource.Tex_Texture_Name, Resource.Tex_Texture_Nickname, Resource.Tex_Texture_Description, GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var result = new VRayTexCombineColorGoo(this, DA.Iteration);

            DA.GetData((int)Inputs.Color, ref result.color);
            DA.GetData((int)Inputs.Texture, ref result.texture);
            DA.GetData((int)Inputs.TextureMult, ref result.textureMult);
            DA.GetData((int)Inputs.ResultMult, ref result.resultMult);
            DA.GetData((int)Inputs.ResultInvert, ref result.resultInvert);

            DA.SetData(0, result);
            UpdateHashMatrix(result);
        }
    }
}
