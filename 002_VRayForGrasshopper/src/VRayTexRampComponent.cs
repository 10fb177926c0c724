/*
 * Builds gradient ramp texture goos from a ramp type, an interpolation mode, parallel colour and
 * position lists and an optional UVW placement. PostConstructor creates option pickers for type
 * and interpolation, using the goo's defaults. The colour and position inputs are registered with
 * static default lists. SolveInstance reads the list inputs into the goo, then replaces an empty
 * list or a missing UVW with the shared defaults, so the goo always reaches the renderer with data
 * to send.
 */
using og = System.Collections.Generic;
using System.Linq;

using Grasshopper.Kernel;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI;

using VRayForGrasshopper.Extensions;

namespace VRayForGrasshopper
{
    public class VRayTexRampComponent : VRayComponent
    {
        VRayOptionPicker<Grasshopper.Kernel.Types.GH_Integer> typePicker;
        VRayOptionPicker<Grasshopper.Kernel.Types.GH_Integer> interpolationPicker;

        /// <summary>
        /// Black at 0.0 and White at 1.0 form the default two-stop ramp; the two lists are matched
        /// by index, and each serves both as the registered parameter default and as the
        /// SolveInstance fallback.
        /// </summary>
        static readonly og::List<System.Drawing.Color> defaultColors = new og::List<System.Drawing.Color> { System.Drawing.Color.Black, System.Drawing.Color.White };
        static readonly og::List<double> defaultPositions = new og::List<double> { 0.0, 1.0 };
        
        public enum Inputs
        {
            Type,
            Interpolation,
            Colors,
            Positions,
            UVW,
        }

        /// <summary>
        /// Static and shared by all instances; the first constructed component creates it once,
        /// passing itself in.
        /// </summary>
        private static VRayUVWGoo defaultUVW;

        public VRayTexRampComponent()
            : base("TexRamp", "Textures", "82AEC0F9-D52F-44F7-96B2-817FFBB28312", Resource.Tex_Ramp, GH_Exposure.primary)
        {
            if (defaultUVW == null)
            {
                defaultUVW = new VRayUVWGenChannelGoo(this, 0);
                defaultUVW.UseAsDefault(true);
            }
        }

        protected override void PostConstructor()
        {
            // Built with a null component only to read the type and interpolation defaults, both
            // 1.
            VRayTexRampGoo def = new VRayTexRampGoo(null);
            typePicker = new VRayOptionPicker<Grasshopper.Kernel.Types.GH_Integer>(new[] { Resource.TexRamp_Option_Type_V, Resource.TexRamp_Option_Type_U, Resource.TexRamp_Option_Type_Diagonal, Resource.TexRamp_Option_Type_Radial, Resource.TexRamp_Option_Type_Circular, Resource.TexRamp_Option_Type_Box, Resource.TexRamp_Option_Type_UV, Resource.TexRamp_Option_Type_4Corner, Resource.TexRamp_Option_Type_Tartan }, def.type);
            interpolationPicker = new VRayOptionPicker<Grasshopper.Kernel.Types.GH_Integer>(new[] { Resource.TexRamp_Option_Interpolation_None, Resource.TexRamp_Option_Interpolation_Linear, Resource.TexRamp_Option_Interpolation_ExpUp, Resource.TexRamp_Option_Interpolation_ExpDown, Resource.TexRamp_Option_Interpolation_Smooth, Resource.TexRamp_Option_Interpolation_Bump, Resource.TexRamp_Option_Interpolation_Spike }, def.interpolation);
            // The pickers exist before the base call, so they are ready when RegisterInputParams
            // adds them.
            base.PostConstructor();
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddParameter(typePicker, Resource.TexRamp_Type_Name, Resource.TexRamp_Type_Nickname, Resource.TexRamp_Type_Description, GH_ParamAccess.item);
            pManager.AddParameter(interpolationPicker, Resource.TexRamp_Interpolation_Name, Resource.TexRamp_Interpolation_Nickname, Resource.TexRamp_Interpolation_Description, GH_ParamAccess.item);
            pManager.AddColourParameter(Resource.TexRamp_Colors_Name, Resource.TexRamp_Colors_Nickname, Resource.TexRamp_Colors_Description, GH_ParamAccess.list, defaultColors);
            pManager.AddNumberParameter(Resource.TexRamp_Positions_Name, Resource.TexRamp_Positions_Nickname, Resource.TexRamp_Positions_Description, GH_ParamAccess.list, defaultPositions);
            pManager.AddGenericParameter(Resource.Tex_UVW_Name, Resource.Tex_UVW_Nickname, Resource.Tex_UVW_Description, GH_ParamAccess.item);
            base.RegisterInputParams(pManager);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(Resource.Tex_Texture_Name, Resource.Tex_Texture_Nickname, Resource.Tex_Texture_Description, GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var result = new VRayTexRampGoo(this, DA.Iteration);
            DA.GetData((int)Inputs.Type, ref result.type);
            DA.GetData((int)Inputs.Interpolation, ref result.interpolation);
            // GetDataList appends into the goo's own empty lists; if an input still yields
            // nothing, the lists stay empty and the checks below supply defaults.
            DA.GetDataList((int)Inputs.Colors, result.colors);
            DA.GetDataList((int)Inputs.Positions, result.positions);
            DA.GetData((int)Inputs.UVW, ref result.uvw);

            if (result.uvw == null)
            {
                result.uvw = defaultUVW;
            }
            
            if (!result.colors.Any())
            {
                // The goo then holds the shared static list itself rather than a copy, so the same
                // instance backs every iteration that falls back.
                result.colors = defaultColors;
            }

            if (!result.positions.Any())
            {
                result.positions = defaultPositions;
            }

            DA.SetData(0, result);
            UpdateHashMatrix(result);
        }
    }
}
