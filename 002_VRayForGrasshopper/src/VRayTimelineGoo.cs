/*
 * Carries a timeline's frame settings to downstream components and adds nothing to the renderer
 * itself. Hash changes with the current frame, so each frame step counts as new data.
 * EnumParamHashSources yields frames, start and end as the parameter hash sources.
 */
using System;
using Grasshopper.Kernel;
using System.Collections.Generic;
using Rhino;

using VRay;

namespace VRayForGrasshopper
{
    public class VRayTimelineGoo : VRayGoo
    {
        public int frames;
        public int start;
        public int end;
        public int currentFrame;
        public double currentFraction;

        public VRayTimelineGoo(VRayComponent component, int iteration = 0)
            : base(component, iteration)
        {
            // RegisterInputParams reads this value from a fresh instance as the default for the
            // Frames input.
            this.frames = 30;
            this.start = 0;
            // SolveInstance also writes 0 here when a range input is missing.
            this.end = 0;
            this.currentFrame = 0;
            this.currentFraction = 0.0;
        }

        public override int Hash
        {
            get
            {
                return VRayGlobal.GetHashCodeFromObjects(
                        base.Hash,
                        this.currentFrame
                );
            }
        }

        public override void AddToRenderer(VRayRenderer renderer, PluginRegister register)
        {
            // no-op
        }

        public override void UpdateRenderer(VRayRenderer renderer, PluginRegister register)
        {
            // no-op
        }

        public override string ToString()
        {
            return string.Format("Range: {0}..{1}, Current: {2} ({3})", 0, this.frames, this.currentFrame, (float)this.currentFraction);
        }

        public void Regen()
        {
            // Re-solves the owning component with a recompute request.
            this.Owner.ExpireSolution(true);
        }

        public override IEnumerable<object> EnumParamHashSources
        {
            get
            {
                yield return this.frames;
                yield return this.start;
                yield return this.end;
            }
        }
    }
}
