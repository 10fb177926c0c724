/*
 * Defines the Grasshopper component that collects UV channel settings and outputs them as a
 * VRayUVWGenChannelGoo. Input defaults come from a goo built with no component. Each solve fills a
 * fresh goo for the current iteration, sets it as the only output and updates the component's hash
 * matrix from it.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

using Rhino.Geometry;

namespace VRayForGrasshopper
{
    /// <summary>
    /// Component class for UVW Generate channel
    /// </summary>
    public class VRayUVWGenChannelComponent : VRayComponent
    {
        /// <summary>
        /// The values serve as input indices in SolveInstance and as the keys that
        /// VRayUVWGenChannelGoo.UpdateRenderer checks with IsParamChanged, so their order must
        /// match the registration order below.
        /// </summary>
        public enum Inputs
        {
            Channel,
            Repeat,
            Offset,
            Rotate,
            Tile,
            Mirror
        }

        /// <summary>
        /// The GUID string identifies this component to Grasshopper, including in saved
        /// definitions, so it must not change.
        /// </summary>
        public VRayUVWGenChannelComponent()
          : base("UVWGenChannel", "Textures", "40985EF1-F6DE-4AE2-8D3F-BB0AB4FAC6EE", Resource.UVW_Channel, GH_Exposure.secondary)
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            var defGoo = new VRayUVWGenChannelGoo(null);
            pManager.AddIntegerParameter(
                Resource.UVWGenChannel_Channel_Name,
                Resource.UVWGenChannel_Channel_Nickname,
                Resource.UVWGenChannel_Channel_Description,
                GH_ParamAccess.item,
                defGoo.channel);
            pManager.AddVectorParameter(
                Resource.UVW_Repeat_Name,
                Resource.UVW_Repeat_Nickname,
                Resource.UVW_Repeat_Description,
                GH_ParamAccess.item,
                defGoo.repeat);
            pManager.AddVectorParameter(
                Resource.UVW_Offset_Name,
                Resource.UVW_Offset_Nickname,
                Resource.UVW_Offset_Description,
                GH_ParamAccess.item,
                defGoo.offset);
            pManager.AddAngleParameter(
                Resource.UVW_Rotation_Name,
                Resource.UVW_Rotation_Nickname,
                Resource.UVW_Rotation_Description,
                GH_ParamAccess.item,
                defGoo.rotate);
            // Tile and mirror are lists with one flag per direction, and each defaults to two
            // entries.
            pManager.AddBooleanParameter(
                Resource.UVW_Tile_Name,
                Resource.UVW_Tile_Nickname,
                Resource.UVW_Tile_Description,
                GH_ParamAccess.list,
                defaultTile);
            pManager.AddBooleanParameter(
                Resource.UVW_Mirror_Name,
                Resource.UVW_Mirror_Nickname,
                Resource.UVW_Mirror_Description,
                GH_ParamAccess.list,
                defaultMirror);

            // The base inputs are added after these six, so they take indices from 6 upward and do
            // not shift the enum values.
            base.RegisterInputParams(pManager);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(
                Resource.UVW_UVW_Name,
                Resource.UVW_UVW_Nickname,
                Resource.UVW_UVW_Description,
                GH_ParamAccess.item
                );
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // A new goo per iteration keeps each solution's values and iteration number separate.
            var uvw = new VRayUVWGenChannelGoo(this, DA.Iteration);
            DA.GetData((int)Inputs.Channel, ref uvw.channel);
            DA.GetData((int)Inputs.Repeat, ref uvw.repeat);
            DA.GetData((int)Inputs.Offset, ref uvw.offset);
            DA.GetData((int)Inputs.Rotate, ref uvw.rotate);
            // GetDataList appends to the goo's lists, which start empty.
            DA.GetDataList((int)Inputs.Tile, uvw.tile);
            DA.GetDataList((int)Inputs.Mirror, uvw.mirror);
            DA.SetData(0, uvw);
            UpdateHashMatrix(uvw);
        }

        /// <summary>
        /// Default tile flags
        /// </summary>
        static readonly bool[] defaultTile = new bool[] { true, true};
        /// <summary>
        /// Default mirror flags
        /// </summary>
        static readonly bool[] defaultMirror = new bool[] { false, false };
    }
}
