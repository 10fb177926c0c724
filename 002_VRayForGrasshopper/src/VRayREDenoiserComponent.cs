/*
 * Defines the Grasshopper node that turns three option pickers into a VRayREDenoiserGoo output.
 * PostConstructor builds the pickers with defaults read from a goo made without a component, so
 * the goo constructor is the one place those defaults are kept. SolveInstance fills a fresh goo on
 * each iteration, reading inputs by the Inputs indices, and emits it on output 0.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace VRayForGrasshopper
{
    public class VRayREDenoiserComponent : VRayComponent
    {
        private VRayOptionPicker<GH_Integer> enginePicker = null;
        private VRayOptionPicker<GH_Integer> presetPicker = null;
        private VRayOptionPicker<GH_Integer> modePicker = null;

        /// <summary>
        /// Each value is the input's registration order and is also the key the goo passes to
        /// IsParamChanged.
        /// </summary>
        public enum Inputs { Engine = 0, Preset = 1, Mode = 2 }

        public VRayREDenoiserComponent() : base("RE_Denoiser", "Render Elements", "C916207A-CE3E-4F5B-93DC-C63271BC714F", Resource.RE_Denoiser, GH_Exposure.primary)
        { }

        protected override void PostConstructor()
        {
            // Only its three index fields are read.
            VRayREDenoiserGoo defaults = new VRayREDenoiserGoo(null);
            // The option order sets the index sent to the renderer, with the first string as 0.
            // Adding or reordering options changes what the stored indices mean.
            enginePicker = new VRayOptionPicker<GH_Integer>(new string[]
                {   Resource.RE_Denoiser_Option_Engine_VRay,
                    Resource.RE_Denoiser_Option_Engine_NVidia,
                    Resource.RE_Denoiser_Option_Engine_Intel
                }, defaults.engine);
            presetPicker = new VRayOptionPicker<GH_Integer>(new string[]
                {   Resource.RE_Denoiser_Option_Preset_Mild,
                    Resource.RE_Denoiser_Option_Preset_Default,
                    Resource.RE_Denoiser_Option_Preset_Strong
                }, defaults.preset);
            modePicker = new VRayOptionPicker<GH_Integer>(new string[]
                {   Resource.RE_Denoiser_Option_Mode_RE,
                    Resource.RE_Denoiser_Option_Mode_Hide,
                    Resource.RE_Denoiser_Option_Mode_Show
                }, defaults.mode);

            // Called only after all three pickers exist.
            base.PostConstructor();
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(enginePicker,
                Resource.RE_Denoiser_Engine_Name,
                Resource.RE_Denoiser_Engine_Nickname,
                Resource.RE_Denoiser_Engine_Description,
                GH_ParamAccess.item);
            pManager.AddParameter(presetPicker,
                Resource.RE_Denoiser_Preset_Name,
                Resource.RE_Denoiser_Preset_Nickname,
                Resource.RE_Denoiser_Preset_Description,
                GH_ParamAccess.item);
            pManager.AddParameter(modePicker,
                Resource.RE_Denoiser_Mode_Name,
                Resource.RE_Denoiser_Mode_Nickname,
                Resource.RE_Denoiser_Mode_Description,
                GH_ParamAccess.item);

            // Called after the three pickers are registered, so they keep indices 0 to 2.
            base.RegisterInputParams(pManager);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(
                Resource.RE_Denoiser_Element_Name,
                Resource.RE_Denoiser_Element_Nickname,
                Resource.RE_Denoiser_Element_Description,
                GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            VRayREDenoiserGoo goo = new VRayREDenoiserGoo(this, DA.Iteration);

            // The GetData results are not checked, so an input with no value leaves the goo's
            // default in place.
            DA.GetData((int)Inputs.Engine, ref goo.engine);
            DA.GetData((int)Inputs.Preset, ref goo.preset);
            DA.GetData((int)Inputs.Mode, ref goo.mode);

            DA.SetData(0, goo);

            // Receives the same goo that was just set as the output.
            UpdateHashMatrix(goo);
        }
    }
}
