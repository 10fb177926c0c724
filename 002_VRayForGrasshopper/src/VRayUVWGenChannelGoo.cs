/*
 * Holds one solution's UV channel settings and turns them into a UVWGenChannel render plugin.
 * AddToRenderer creates the plugin and sets every parameter. UpdateRenderer fetches the registered
 * plugin again and rewrites only the values whose component inputs changed. The transform, crop
 * and wrap values are derived from the raw fields each time they are read.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Runtime.CompilerServices;
using VRay;
using VRay.Plugins;
using VRayForGrasshopper.Converters.Plugins;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace VRayForGrasshopper
{
    /// <summary>
    /// Grasshopper representation of the VRay UVWGenChannel
    /// </summary>
    public class VRayUVWGenChannelGoo : VRayUVWGoo
    {
        /// <summary>
        /// UV channel to use
        /// </summary>
        public int channel;
        /// <summary>
        /// Vector to repeat the UV's
        /// </summary>
        public Rhino.Geometry.Vector3d repeat;
        /// <summary>
        /// UV offset vector
        /// </summary>
        public Rhino.Geometry.Vector3d offset;
        /// <summary>
        /// UV rotation
        /// </summary>
        public double rotate;
        /// <summary>
        /// UV tile flags for each of the U and V directions
        /// </summary>
        public List<bool> tile;
        /// <summary>
        /// UV mirroring flags for each of the U and V directions
        /// </summary>
        public List<bool> mirror;

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="component">Optional reference to the component being solved</param>
        /// <param name="iteration">Solution iteration</param>
        public VRayUVWGenChannelGoo(VRayComponent component, int iteration = 0) : base(component, iteration)
        {
            // These values also serve as the component's input defaults, because
            // VRayUVWGenChannelComponent reads them from a fresh instance.
            channel = 1;
            repeat = new Rhino.Geometry.Vector3d(1, 1, 0);
            offset = new Rhino.Geometry.Vector3d(0, 0, 0);
            rotate = 0;
            tile = new List<bool>();
            mirror = new List<bool>();
        }

        public override void AddToRenderer(VRayRenderer renderer, PluginRegister register)
        {
            // When the base setup returns false, no plugin is created and PrincipalPluginName is
            // left unchanged.
            if (!BeginAddToRenderer(renderer, register)) return;

            // Crop and Wrap each give a pair read as U then V; each read builds a new array, so
            // they are read once here.
            var cc = Crop;
            var ww = Wrap;

            var uvwGenChannel = FetchPlugin<UVWGenChannel>(renderer, register, "uvwGenChannel", true);
            uvwGenChannel.UvwChannel = channel;
            // The transform scales by repeat.X and repeat.Y, rotates about Z by rotate degrees
            // converted to radians, and translates by offset.X and offset.Y. The Z parts of repeat
            // and offset are not used. For example, rotate 90 becomes about 1.5708 radians.
            uvwGenChannel.UvwTransform = UVWTransform;
            uvwGenChannel.WrapMode = 1;
            uvwGenChannel.CropU = cc[0];
            uvwGenChannel.CropV = cc[1];
            uvwGenChannel.WrapU = ww[0];
            uvwGenChannel.WrapV = ww[1];
            PrincipalPluginName = uvwGenChannel.GetName();

            EndAddToRenderer(renderer, register);
        }

        public override void UpdateRenderer(VRayRenderer renderer, PluginRegister register)
        {
            if (!BeginUpdateRenderer(renderer, register)) return;

            var uvwGenChannel = GetPlugin<UVWGenChannel>(renderer, register, "uvwGenChannel", true);
            if (IsParamChanged(VRayUVWGenChannelComponent.Inputs.Channel))
                uvwGenChannel.UvwChannel = channel;

            // All three inputs feed the one transform, so a change to any of them rebuilds it.
            if (IsParamChanged(VRayUVWGenChannelComponent.Inputs.Offset, VRayUVWGenChannelComponent.Inputs.Repeat, VRayUVWGenChannelComponent.Inputs.Rotate))
                uvwGenChannel.UvwTransform = UVWTransform;

            // Crop comes from the tile flags and wrap from the mirror flags, so each pair is
            // resent only when its own input changed.
            if (IsParamChanged(VRayUVWGenChannelComponent.Inputs.Tile)) {
                var cc = Crop;
                uvwGenChannel.CropU = cc[0];
                uvwGenChannel.CropV = cc[1];
            }

            if (IsParamChanged(VRayUVWGenChannelComponent.Inputs.Mirror)) {
                var ww = Wrap;
                uvwGenChannel.WrapU = ww[0];
                uvwGenChannel.WrapV = ww[1];
            }

            EndUpdateRenderer(renderer, register);
        }

        /// <summary>
        /// Make the UVW Transform
        /// </summary>
        private Transform UVWTransform => new Transform(
                    Matrix.MakeDiagonal(new Vector(repeat.X, repeat.Y, 1)) *
                    Matrix.MakeRotationMatrixZ((float)(rotate * Math.PI / 180))
                    , new Vector(offset.X, offset.Y, 0));
        /// <summary>
        /// Fetch set of crop values
        /// </summary>
        private int[] Crop => GetSafePair(tile, 0, 1, 0);
        /// <summary>
        /// Fetch set of wrap values
        /// </summary>
        private int[] Wrap => GetSafePair(mirror, 2, 0, 0);

        /// <summary>
        /// Enumerates the easily hashable parameters for the UV generator
        /// </summary>
        public override IEnumerable<object> EnumParamHashSources
        {
            // Yields every value that SolveInstance fills in, in a fixed order, as the sources for
            // this goo's parameter hash.
            get {
                yield return channel;
                yield return repeat;
                yield return offset;
                yield return rotate;
                yield return tile;
                yield return mirror;
            }
        }
    }
}
