/*
 * Holds surface scattering settings as public fields, which ApplyToScatter copies onto a
 * GeomScatter plugin. When a density map is set, AddToRenderer first creates the map's plugin and
 * keeps it in densityMapPlugin, and ApplyToScatter passes it on. The map therefore reaches the
 * scatter only after AddToRenderer has run. UpdateRenderer resends the map only when the Density
 * input of VRayScatteringSurfaceComponent has changed.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using Grasshopper;
using Grasshopper.Kernel.Data;
using System.Collections.Generic;
using System;

namespace VRayForGrasshopper
{
    public class VRayScatteringSurfaceGoo : VRayScatteringGoo
    {
        public int              mode;
        public int              instancesCount;
        public bool             useDensity;
        public double           edgeSize;
        /// <summary>
        /// Optional. When null, no map plugin is created and SurfaceRandomDensityMap receives null.
        /// </summary>
        public VRayAColorTexFileNameGoo densityMap;
        public int              mapChannel;

        public int              slopeLimitMode;
        /// <summary>
        /// Minimum and maximum slope in degrees, converted to radians in ApplyToScatter. The
        /// default range of 0 to 179.99 covers nearly every slope.
        /// </summary>
        public Interval         slopeAngles;

        public bool             edgeTrimming;

        public int              gridPattern;
        /// <summary>
        /// Only X and Y are used, as U and V; ApplyToScatter ignores Z in all three grid vectors.
        /// </summary>
        public Vector3d         gridSpacing;
        public Vector3d         gridJitter;
        public Vector3d         gridOffset;

        /// <summary>
        /// Plugin returned by densityMap.AddToRenderer; it stays null until that call runs with a
        /// map present.
        /// </summary>
        private object densityMapPlugin;

        public VRayScatteringSurfaceGoo(GH_ActiveObject component, int iteration = 0) : base(component, iteration)
        {
            mode = 0;
            instancesCount = 1000;
            useDensity = false;
            edgeSize = 1000;
            densityMap = null;
            mapChannel = 1;

            slopeLimitMode = 0;
            slopeAngles = new Interval(0, 179.99);

            edgeTrimming = false;

            gridPattern = 0;
            gridSpacing = new Vector3d(0.1, 0.1, 0);
            gridJitter = new Vector3d(0, 0, 0);
            gridOffset = new Vector3d(0.5, 0.5, 0);
        }

        public override void AddToRenderer(VRay.VRayRenderer renderer, PluginRegister register)
        {
            if (!BeginAddToRenderer(renderer, register)) {
                return;
            }

            if (densityMap != null) {
                densityMapPlugin = densityMap.AddToRenderer(renderer, register, this, densityMapParamName, true);
            }

            EndAddToRenderer(renderer, register);
        }

        public override void UpdateRenderer(VRay.VRayRenderer renderer, PluginRegister register)
        {
            if (!BeginAddToRenderer(renderer, register)) {
                return;
            }

            // Skips resending the map unless the density input changed, so an unchanged map is not
            // touched on every update.
            if (IsParamChanged(VRayScatteringSurfaceComponent.Inputs.Density))
            {
                densityMapPlugin = densityMap?.UpdateRenderer(renderer, register, this, densityMapParamName, true);
            }
       
            EndAddToRenderer(renderer, register);
        }

        public override void ApplyToScatter(VRay.Plugins.GeomScatter scatter,
                                            VRay.VRayRenderer        renderer,
                                            PluginRegister           register)
        {
            // Planar mapping is always off and the slope limit is always on, so slopeAngles always
            // applies.
            scatter.SurfaceMapPlanar            = false;

            scatter.SurfaceRandomCount          = instancesCount;
            scatter.SurfaceScatterMode          = mode;
            scatter.SurfaceRandomEdgeSize       = (float)edgeSize;

            scatter.SurfaceSlopeLimitEnabled    = true;
            scatter.SurfaceSlopeLimitMode       = slopeLimitMode;
            // Degrees to radians: the default maximum of 179.99 becomes about 3.1414.
            scatter.SurfaceSlopeLimitMin        = (float)Rhino.RhinoMath.ToRadians(slopeAngles.Min);
            scatter.SurfaceSlopeLimitMax        = (float)Rhino.RhinoMath.ToRadians(slopeAngles.Max);

            // The plugin takes an integer flag: true becomes 1 and false becomes 0.
            scatter.EdgeTrimmingEnabled         = edgeTrimming ? 1 : 0;

            scatter.SurfaceMapPattern           = gridPattern;
            scatter.SurfaceMapLockV             = false;
            scatter.SurfaceMapSpacingU          = (float)gridSpacing.X;
            scatter.SurfaceMapSpacingV          = (float)gridSpacing.Y;
            scatter.SurfaceMapJitterU           = (float)gridJitter.X;
            scatter.SurfaceMapJitterV           = (float)gridJitter.Y;
            scatter.SurfaceMapOffsetU           = (float)gridOffset.X;
            scatter.SurfaceMapOffsetV           = (float)gridOffset.Y;

            scatter.SurfaceRandomUseDensity     = useDensity;
            // Null unless AddToRenderer or a density change created a map plugin beforehand.
            scatter.SurfaceRandomDensityMap     = densityMapPlugin;
            scatter.MapChannel = mapChannel;
        }

        public override ScatteringMode Mode => ScatteringMode.Surface;

        /// <summary>
        /// Lets the density map add its own entries to the same dictionary after the base entries.
        /// </summary>
        public override void FillActiveComponents(Dictionary<Guid, HashSet<int>> componentIterations)
        {
            base.FillActiveComponents(componentIterations);

            if (densityMap != null)
                densityMap.FillActiveComponents(componentIterations);
        }

        /// <summary>
        /// Lists every public setting, including the map goo itself; the cached densityMapPlugin is
        /// not listed.
        /// </summary>
        public override IEnumerable<object> EnumParamHashSources
        {
            get
            {
                yield return mode;
                yield return instancesCount;
                yield return useDensity;
                yield return edgeSize;
                yield return densityMap;
                yield return mapChannel;
                yield return slopeLimitMode;
                yield return slopeAngles;
                yield return edgeTrimming;
                yield return gridPattern;
                yield return gridSpacing;
                yield return gridJitter;
                yield return gridOffset;
            }
        }
    }
}
