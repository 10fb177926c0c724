/*
 * Defines the Grasshopper node that gathers lighting analysis inputs and outputs one
 * VRayRELightAnalysisGoo per solve iteration. PostConstructor builds the three option pickers.
 * RegisterInputParams places them among the plain inputs in the order fixed by the Inputs enum.
 * SolveInstance reads each input by that enum's index into a fresh goo. The interval, spacing and
 * boolean inputs take their defaults from the goo's constructor, while the picker defaults are
 * written here as literals and must match it.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace VRayForGrasshopper
{
    public class VRayRELightAnalysisComponent : VRayComponent
    {
        /// <summary>
        /// The pickers are created in PostConstructor and passed to AddParameter, so they are null
        /// until PostConstructor has run.
        /// </summary>
        private VRayOptionPicker<GH_Integer> quantityPicker = null;
        private VRayOptionPicker<GH_Integer> scalePicker = null;
        private VRayOptionPicker<GH_Integer> displayModePicker = null;

        /// <summary>
        /// Each value is the input's position in RegisterInputParams and is also the key the goo
        /// passes to IsParamChanged. Reordering the inputs means renumbering this enum.
        /// </summary>
        public enum Inputs { Quantity = 0, ValueRange = 1, Scale = 2, DisplayMode = 3, GridSpacing = 4, FadeImage = 5, DrawLegend = 6 }

        public VRayRELightAnalysisComponent() : base("RE_LightAnalysis", "Render Elements", "{B637225C-5C40-462F-96A7-A80BE522334A}", Resource.RE_LightAnalysis, GH_Exposure.primary)
        { }

        protected override void PostConstructor()
        {
            // Default index 1 selects the second option and matches the goo constructor's quantity
            // of 1. The 0 defaults below match its scale and displayMode.
            quantityPicker = new VRayOptionPicker<GH_Integer>(new string[]
                {   Resource.RE_LightAnalysis_Option_Quantity_Luminance,
                    Resource.RE_LightAnalysis_Option_Quantity_Illuminance
                }, 1);
            scalePicker = new VRayOptionPicker<GH_Integer>(new string[]
                {   Resource.RE_LightAnalysis_Option_Scale_Linear,
                    Resource.RE_LightAnalysis_Option_Scale_Log
                }, 0);
            displayModePicker = new VRayOptionPicker<GH_Integer>(new string[]
                {   Resource.RE_LightAnalysis_Option_Display_FalceColors,
                    Resource.RE_LightAnalysis_Option_Display_Grid
                }, 0);

            // Called only after all three pickers exist.
            base.PostConstructor();
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // A goo with no component. It is used only to read the constructor defaults for the
            // interval, spacing and boolean inputs.
            VRayRELightAnalysisGoo goo = new VRayRELightAnalysisGoo(null);
            pManager.AddParameter(quantityPicker,
                Resource.RE_LightAnalysis_Quantity_Name,
                Resource.RE_LightAnalysis_Quantity_Nickname,
                Resource.RE_LightAnalysis_Quantity_Description,
                GH_ParamAccess.item);
            pManager.AddIntervalParameter(
                Resource.RE_LightAnalysis_ValueRange_Name,
                Resource.RE_LightAnalysis_ValueRange_Nickname,
                Resource.RE_LightAnalysis_ValueRange_Description,
                GH_ParamAccess.item, goo.valueRange);
            pManager.AddParameter(scalePicker,
                Resource.RE_LightAnalysis_Scale_Name,
                Resource.RE_LightAnalysis_Scale_Nickname,
                Resource.RE_LightAnalysis_Scale_Description,
                GH_ParamAccess.item);
            pManager.AddParameter(displayModePicker,
                Resource.RE_LightAnalysis_DisplayMode_Name,
                Resource.RE_LightAnalysis_DisplayMode_Nickname,
                Resource.RE_LightAnalysis_DisplayMode_Description,
                GH_ParamAccess.item);
            // The grid spacing default is 40, read from the goo rather than written here.
            pManager.AddIntegerParameter(
                Resource.RE_LightAnalysis_GridSpacing_Name,
                Resource.RE_LightAnalysis_GridSpacing_Nickname,
                Resource.RE_LightAnalysis_GridSpacing_Description,
                GH_ParamAccess.item, goo.gridSpacing);
            pManager.AddBooleanParameter(
                Resource.RE_LightAnalysis_FadeImage_Name,
                Resource.RE_LightAnalysis_FadeImage_Nickname,
                Resource.RE_LightAnalysis_FadeImage_Description,
                GH_ParamAccess.item, goo.fadeImage);
            pManager.AddBooleanParameter(
                Resource.RE_LightAnalysis_DrawLegend_Name,
                Resource.RE_LightAnalysis_DrawLegend_Nickname,
                Resource.RE_LightAnalysis_DrawLegend_Description,
                GH_ParamAccess.item, goo.drawLegend);
            // Called last, so the seven inputs above keep indices 0 to 6, as the Inputs enum
            // expects.
            base.RegisterInputParams(pManager);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // This is the only output, which is why SolveInstance writes to index 0.
            pManager.AddGenericParameter(
                Resource.RE_LightAnalysis_Element_Name,
                Resource.RE_LightAnalysis_Element_Nickname,
                Resource.RE_LightAnalysis_Element_Description,
                GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // DA.Iteration ties each goo to the solve iteration that built it.
            VRayRELightAnalysisGoo goo = new VRayRELightAnalysisGoo(this, DA.Iteration);

            // The GetData results are not checked. When an input yields no value, the field keeps
            // its constructor default.
            DA.GetData((int)Inputs.Quantity, ref goo.quantity);
            DA.GetData((int)Inputs.ValueRange, ref goo.valueRange);
            DA.GetData((int)Inputs.Scale, ref goo.scale);
            DA.GetData((int)Inputs.DisplayMode, ref goo.displayMode);
            DA.GetData((int)Inputs.GridSpacing, ref goo.gridSpacing);
            DA.GetData((int)Inputs.FadeImage, ref goo.fadeImage);
            DA.GetData((int)Inputs.DrawLegend, ref goo.drawLegend);

            DA.SetData(0, goo);

            // Receives the same goo that was just set as the output.
            UpdateHashMatrix(goo);
        }
    }
}
