/*
 * Grasshopper component that reads five inputs into a new VRayInstancerGoo on each iteration and
 * outputs it. It also stores the viewport preview mode chosen from its context menu. Changing the
 * relevant inputs or the mode expires the preview, so the goo rebuilds its cache with the current
 * PreviewType.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Windows.Forms;

namespace VRayForGrasshopper
{
    public class VRayInstancerComponent : VRayComponent
    {
        /// <summary>
        /// The values are used as input indices, so their order must match the registration order
        /// in RegisterInputParams.
        /// </summary>
        public enum Inputs
        {
            Geometries,
            Positions,
            Rotations,
            Scales,
            Group
        }

        public enum PreviewTypes
        {
            None,
            Full,
            BoundingBoxes,
            Points
        }
        /// <summary>
        /// The preview starts in full-geometry mode.
        /// </summary>
        private PreviewTypes previewType = PreviewTypes.Full;

        public VRayInstancerComponent() : base
        (
            "Instancer",
            "Geometry",
            "5A7187DC-B8DE-49F3-8E11-8269B23F4F86",
            Resource.Instancer,
            GH_Exposure.primary
        ){
        }

        #region Inputs/Outputs
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // This instance exists only to supply the default value of group (false) for the Group
            // input.
            VRayInstancerGoo teData = new VRayInstancerGoo(null, 0);

            pManager.AddGenericParameter(Resource.Instancer_GeoIn_Name, Resource.Instancer_GeoIn_Nickname, Resource.Instancer_GeoIn_Description, GH_ParamAccess.list);
            pManager.AddTransformParameter(Resource.Instancer_Move_Name, Resource.Instancer_Move_Nickname, Resource.Instancer_Move_Description, GH_ParamAccess.list);
            pManager.AddTransformParameter(Resource.Instancer_Rotate_Name, Resource.Instancer_Rotate_Nickname, Resource.Instancer_Rotate_Description, GH_ParamAccess.list);
            pManager.AddTransformParameter(Resource.Instancer_Scale_Name, Resource.Instancer_Scale_Nickname, Resource.Instancer_Scale_Description, GH_ParamAccess.list);
            pManager.AddBooleanParameter(Resource.Instancer_Group_Name, Resource.Instancer_Group_Nickname, Resource.Instancer_Group_Description, GH_ParamAccess.item, teData.group);
            base.RegisterInputParams(pManager);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(Resource.Instancer_VGeometry_Name, Resource.Instancer_VGeometry_Nickname, Resource.Instancer_VGeometry_Description, GH_ParamAccess.item);
        }
        #endregion

        #region Context Menu
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);

            // Each item sets PreviewType, and the item for the current mode is shown checked.
            ToolStripMenuItem mPreview = GH_DocumentObject.Menu_AppendItem(menu, Resource.Menu_Preview);
            GH_DocumentObject.Menu_AppendItem(mPreview.DropDown, Resource.Menu_Preview_Full, (o, e) => PreviewType = PreviewTypes.Full, true, PreviewType == PreviewTypes.Full);
            GH_DocumentObject.Menu_AppendItem(mPreview.DropDown, Resource.Menu_Preview_BBoxes, (o, e) => PreviewType = PreviewTypes.BoundingBoxes, true, PreviewType == PreviewTypes.BoundingBoxes);
            GH_DocumentObject.Menu_AppendItem(mPreview.DropDown, Resource.Menu_Preview_Points, (o, e) => PreviewType = PreviewTypes.Points, true, PreviewType == PreviewTypes.Points);
        }
        #endregion
        
        #region Calculation
        /// <summary>
        /// List inputs fill the goo's lists directly, with indices 0 to 4 following the Inputs
        /// order. Each goo is tagged with this solve's iteration.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            VRayInstancerGoo teData = new VRayInstancerGoo(this, DA.Iteration);

            DA.GetDataList(0, teData.geometries);
            DA.GetDataList(1, teData.positions);
            DA.GetDataList(2, teData.rotations);
            DA.GetDataList(3, teData.scales);
            DA.GetData(4, ref teData.group);
            DA.SetData(0, teData);

            UpdateHashMatrix(teData);
        }

        /// <summary>
        /// The preview expires only when one of the five instancing inputs changed.
        /// </summary>
        protected override bool ShallExpirePreview()
        {
            return ChangedInputs.HasAny(Inputs.Geometries, Inputs.Positions, Inputs.Rotations, Inputs.Scales, Inputs.Group);
        }
        #endregion
        #region Public
        /// <summary>
        /// Setting an unchanged value does nothing; a new value expires the preview so the cache is
        /// rebuilt for the new mode.
        /// </summary>
        public PreviewTypes PreviewType
        {
            get { return previewType; }
            set
            {
                if (previewType != value)
                {
                    previewType = value;
                    ExpirePreview(true);
                }
            }
        }
        #endregion
    }
}
