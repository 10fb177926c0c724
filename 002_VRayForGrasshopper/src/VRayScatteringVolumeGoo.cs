/*
 * Holds the settings for random scattering through a volume: instance count, density flag and edge
 * size. ApplyToScatter copies them onto a GeomScatter. Adding and updating only run the base
 * Begin/End steps, and if a Begin call returns false the End call is skipped.
 */
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Types;
using VRay;
using VRay.Plugins;

namespace VRayForGrasshopper
{
    public class VRayScatteringVolumeGoo : VRayScatteringGoo
    {
        public int instanceCount;
        public bool useDensity;
        public double edgeSize;

        public VRayScatteringVolumeGoo(GH_ActiveObject component, int iteration = 0)
        :base(component, iteration)
        {
            instanceCount = 1000;
            useDensity = false;
            edgeSize = 1000.0;
        }

        public override void ApplyToScatter(GeomScatter scatter, VRayRenderer renderer, PluginRegister register)
        {
            // Only the three VolumeRandom properties are written; all other scatter settings are
            // left as they are.
            scatter.VolumeRandomCount = instanceCount;
            scatter.VolumeRandomUseDensity = useDensity;
            // The edge size is narrowed from double to float here, so it loses precision beyond
            // float range.
            scatter.VolumeRandomEdgeSize = (float)edgeSize;
        }

        public override void AddToRenderer(VRayRenderer renderer, PluginRegister register)
        {
            if(!BeginAddToRenderer(renderer, register))
            {
                return;
            }
            EndAddToRenderer(renderer, register);
        }

        public override void UpdateRenderer(VRayRenderer renderer, PluginRegister register)
        {
            if(!BeginUpdateRenderer(renderer, register))
            {
                return;
            }
            EndUpdateRenderer(renderer, register);
        }

        public override ScatteringMode Mode => ScatteringMode.Volume;

        /// <summary>
        /// The values are yielded in the same order as the component's Inputs enum (InstanceCount,
        /// UseDensity, EdgeSize), and the order should stay in step with it.
        /// </summary>
        public override IEnumerable<object> EnumParamHashSources { get
        {
            yield return instanceCount;
            yield return useDensity;
            yield return edgeSize;
        }}
    }
}
