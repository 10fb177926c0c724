/*
 * Carries the denoiser render element's engine, preset and mode as option indices and applies them
 * to a RenderChannelDenoiser plugin. Adding the plugin sets these three values plus some fixed
 * ones. Updating rewrites only the indices whose input changed. Each sequence runs between a
 * successful Begin call and its End call.
 */
using Grasshopper.Kernel;
using System.Collections.Generic;
using VRay;
using VRay.Plugins;

namespace VRayForGrasshopper
{
    public class VRayREDenoiserGoo : VRayREGoo
    {
        public int engine;
        public int preset;
        public int mode;

        /// <summary>
        /// The defaults 0, 1 and 2 select the first engine, the second preset and the third mode
        /// entry. The component reads these values for its pickers.
        /// </summary>
        public VRayREDenoiserGoo(VRayComponent component, int iteration = 0) : base(component, iteration)
        {
            engine = 0;
            preset = 1;
            mode = 2;
        }

        public override void AddToRenderer(VRayRenderer renderer, PluginRegister register)
        {
            if (!BeginAddToRenderer(renderer, register)) { return; }

            RenderChannelDenoiser fDenoiser = FetchPlugin<RenderChannelDenoiser>(renderer, register);
            fDenoiser.RenderChannelDenoiserName = "Denoiser";
            fDenoiser.Engine = engine;
            fDenoiser.Preset = preset;
            fDenoiser.Mode = mode;
            // These three values are set only when the plugin is added, so UpdateRenderer never
            // changes them.
            fDenoiser.RenderChannelDenoiserType = 0;
            fDenoiser.UseGpu = true;
            fDenoiser.GenerateRenderElements = 1;

            EndAddToRenderer(renderer, register);
        }

        public override void UpdateRenderer(VRayRenderer renderer, PluginRegister register)
        {
            if (!BeginUpdateRenderer(renderer, register)) { return; }

            RenderChannelDenoiser fDenoiser = FetchPlugin<RenderChannelDenoiser>(renderer, register);

            if (IsParamChanged(VRayREDenoiserComponent.Inputs.Engine))
            {
                fDenoiser.Engine = engine;
            }
            if (IsParamChanged(VRayREDenoiserComponent.Inputs.Preset))
            {
                fDenoiser.Preset = preset;
            }
            if (IsParamChanged(VRayREDenoiserComponent.Inputs.Mode))
            {
                fDenoiser.Mode = mode;
            }

            EndUpdateRenderer(renderer, register);
        }

        /// <summary>
        /// Yields the same three indices that the update checks cover.
        /// </summary>
        public override IEnumerable<object> EnumParamHashSources
        {
            get
            {
                yield return engine;
                yield return preset;
                yield return mode;
            }
        }
    }
}
