/*
 * Holds the settings for one lighting analysis render element and writes them onto a
 * RenderChannelLightingAnalysis plugin in the renderer. AddToRenderer sets every property at once.
 * UpdateRenderer rewrites only the groups whose input is reported changed, so a new property must
 * be added to both methods. Each write sequence runs only after its Begin call succeeds and ends
 * with the matching End call. EnumParamHashSources yields the same seven values.
 */
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using System.Collections.Generic;
using VRay;
using VRay.Plugins;

namespace VRayForGrasshopper
{
    public class VRayRELightAnalysisGoo : VRayREGoo
    {
        /// <summary>
        /// Index into the component's two-entry quantity option list. The default of 1 selects the
        /// second entry.
        /// </summary>
        public int quantity;
        public Interval valueRange;
        public int scale;
        public int displayMode;
        public int gridSpacing;
        public bool fadeImage;
        public bool drawLegend;

        public VRayRELightAnalysisGoo(VRayComponent component, int iteration = 0) : base(component, iteration)
        {
            quantity = 1;
            // Min and Max are cast to int when sent, so fractions are dropped: an interval of
            // 500.9 to 2000.4 goes out as 500 and 2000.
            valueRange = new Interval(500, 2000);
            scale = 0;
            displayMode = 0;
            // One spacing value drives both the horizontal and the vertical grid spacing.
            gridSpacing = 40;
            fadeImage = true;
            drawLegend = true;
        }

        public override void AddToRenderer(VRayRenderer renderer, PluginRegister register)
        {
            // The early return also skips EndAddToRenderer, so End runs only after a Begin that
            // returned true.
            if (!BeginAddToRenderer(renderer, register)) { return; }

            RenderChannelLightingAnalysis lightAnalysis = FetchPlugin<RenderChannelLightingAnalysis>(renderer, register);
            lightAnalysis.RenderChannelLightingAnalysisName = "Lighting Analysis";
            lightAnalysis.Quantity = quantity;
            // Min and Max are used rather than the interval's ends, so a reversed interval such as
            // 2000 to 500 still sends 500 as MinValue.
            lightAnalysis.MinValue = (int)valueRange.Min;
            lightAnalysis.MaxValue = (int)valueRange.Max;
            lightAnalysis.Scale = scale;
            lightAnalysis.Display = displayMode;
            lightAnalysis.GridHorizontalSpacing = gridSpacing;
            lightAnalysis.GridVerticalSpacing = gridSpacing;
            lightAnalysis.FadeBackgroundImage = fadeImage;
            lightAnalysis.DrawLegend = drawLegend;

            EndAddToRenderer(renderer, register);
        }

        public override void UpdateRenderer(VRayRenderer renderer, PluginRegister register)
        {
            if (!BeginUpdateRenderer(renderer, register)) { return; }

            RenderChannelLightingAnalysis lightAnalysis = FetchPlugin<RenderChannelLightingAnalysis>(renderer, register);

            // Each check is keyed by the component's Inputs enum, so a field is resent only when
            // its own input changed.
            if (IsParamChanged(VRayRELightAnalysisComponent.Inputs.Quantity))
            {
                lightAnalysis.Quantity = quantity;
            }
            if (IsParamChanged(VRayRELightAnalysisComponent.Inputs.ValueRange))
            {
                lightAnalysis.MinValue = (int)valueRange.Min;
                lightAnalysis.MaxValue = (int)valueRange.Max;
            }
            if (IsParamChanged(VRayRELightAnalysisComponent.Inputs.Scale))
            {
                lightAnalysis.Scale = scale;
            }
            if (IsParamChanged(VRayRELightAnalysisComponent.Inputs.DisplayMode))
            {
                lightAnalysis.Display = displayMode;
            }
            if (IsParamChanged(VRayRELightAnalysisComponent.Inputs.GridSpacing))
            {
                lightAnalysis.GridHorizontalSpacing = gridSpacing;
                lightAnalysis.GridVerticalSpacing = gridSpacing;
            }
            if (IsParamChanged(VRayRELightAnalysisComponent.Inputs.FadeImage))
            {
                lightAnalysis.FadeBackgroundImage = fadeImage;
            }
            if (IsParamChanged(VRayRELightAnalysisComponent.Inputs.DrawLegend))
            {
                lightAnalysis.DrawLegend = drawLegend;
            }

            EndUpdateRenderer(renderer, register);
        }

        /// <summary>
        /// A setting that reaches the renderer should also be yielded here, beside its writes in
        /// AddToRenderer and UpdateRenderer.
        /// </summary>
        public override IEnumerable<object> EnumParamHashSources
        {
            get
            {
                yield return quantity;
                yield return valueRange;
                yield return scale;
                yield return displayMode;
                yield return gridSpacing;
                yield return fadeImage;
                yield return drawLegend;
            }
        }
    }
}
