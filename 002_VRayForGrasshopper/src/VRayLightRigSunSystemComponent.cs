/*
 * Builds a sun-and-sky lighting item per solve iteration from eight inputs, and can fill in its
 * unwired position or target points from the active Rhino document's sun. RegisterInputParams
 * takes every default from a freshly built VRayLightRigSunSystemGoo, so the defaults live in that
 * class. Both RegisterInputParams and SolveInstance index inputs by casting the Inputs enum, so
 * the enum order must match the order in which the parameters are added. SolveInstance copies the
 * inputs into a new goo, outputs it and records one hash per input in hashMatrix, while
 * ShallExpirePreview asks ChangedInputs about the inputs that affect the preview. The context-menu
 * handler writes persistent data and then forces a recompute.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Rhino.Render;
using System;
using System.Windows.Forms;

namespace VRayForGrasshopper
{
    public class VRayLightRigSunSystemComponent : VRayComponent
    {
        /// <summary>
        /// Positions match the order of the Add calls in RegisterInputParams; reordering either one
        /// sends values to the wrong field.
        /// </summary>
        public enum Inputs
        {
            Enable,
            Position,
            Target,
            Intensity,
            Filter,
            Ground,
            PhotonRadius,
            CausticSubdivs
        }

        public VRayLightRigSunSystemComponent() : base("RigSun", "Lighting", "{3F6AC4AE-5BE1-4A27-8899-7641BED97677}", Resource.LightRig_SunAndSky, GH_Exposure.primary)
        {
        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            // True when at least one of position and target has no wires, meaning there is a point
            // the document sun can fill in.
            bool definedDir = Params.Input[(int)Inputs.Position].SourceCount == 0 || Params.Input[(int)Inputs.Target].SourceCount == 0;
            // The item is enabled only when such a free point exists and the document sun is on;
            // OnDocSun checks both conditions again before writing anything.
            Menu_AppendItem(menu, Resource.RigSun_Menu_FromDocSun, new EventHandler(OnDocSun), Resource.Sun_Document, definedDir && Rhino.RhinoDoc.ActiveDoc.Lights.Sun.Enabled, false);
        }

        private void OnDocSun(object sender, EventArgs ea)
        {
            Sun sun = Rhino.RhinoDoc.ActiveDoc.Lights.Sun;
            if (!sun.Enabled)
                return;

            Param_Point pPosition;
            Param_Point pTarget;
            if ((pPosition = Params.Input[(int)Inputs.Position] as Param_Point) == null ||
                (pTarget = Params.Input[(int)Inputs.Target] as Param_Point) == null)
                return;
            bool posSrc = pPosition.SourceCount != 0;
            bool targSrc = pTarget.SourceCount != 0;
            // With both points wired there is nothing to write, since Grasshopper ignores
            // persistent data on a parameter that has sources.
            if (posSrc && targSrc)
                return;

            Vector3d sunDir = sun.Vector;

            // Position wired: each incoming position gets a target one sun vector away, one target
            // per position. For example, position (0,0,0) with sun vector (0,0,-1) gives target
            // (0,0,-1).
            if (posSrc)
            {
                // Cleared first so that repeated use replaces the points instead of appending to
                // them.
                pTarget.PersistentData.Clear();
                var pData = pPosition.VolatileData.AllData(false);
                foreach (IGH_Goo datum in pData)
                {
                    GH_Point ghPoint = datum as GH_Point;
                    if (ghPoint == null)
                        continue;
                    pTarget.PersistentData.Append(new GH_Point(ghPoint.Value + sunDir));
                }
            }
            else if (targSrc)
            {
                // Target wired: the mirror case, where each position is the target minus the sun
                // vector.
                pPosition.PersistentData.Clear();
                var pData = pTarget.VolatileData.AllData(false);
                foreach (IGH_Goo datum in pData)
                {
                    GH_Point ghPoint = datum as GH_Point;
                    if (ghPoint == null)
                        continue;
                    pPosition.PersistentData.Append(new GH_Point(ghPoint.Value - sunDir));
                }
            }
            else
            {
                // Neither point wired: the target is pinned at the origin and the position sits
                // one sun vector behind it. For example, sun vector (1,0,-1) gives position
                // (-1,0,1).
                pPosition.PersistentData.Clear();
                pPosition.SetPersistentData(Point3d.Origin - sunDir);
                pTarget.PersistentData.Clear();
                pTarget.SetPersistentData(Point3d.Origin);
            }

            // Recomputes the solution so the newly written points take effect.
            ExpireSolution(true);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Built with no owner only to read its default field values.
            VRayLightRigSunSystemGoo goo = new VRayLightRigSunSystemGoo(null);
            pManager.AddBooleanParameter(Resource.RigSun_SunOn_Name, Resource.RigSun_SunOn_Nickname, Resource.RigSun_SunOn_Description, GH_ParamAccess.item, goo.enable);
            pManager.AddPointParameter(Resource.RigSun_Position_Name, Resource.RigSun_Position_Nickname, Resource.RigSun_Position_Description, GH_ParamAccess.item, goo.position);
            pManager.AddPointParameter(Resource.RigSun_Target_Name, Resource.RigSun_Target_Nickname, Resource.RigSun_Target_Description, GH_ParamAccess.item, goo.target);
            pManager.AddNumberParameter(Resource.RigSun_Intensity_Name, Resource.RigSun_Intensity_Nickname, Resource.RigSun_Intensity_Description, GH_ParamAccess.item, goo.intensity);
            pManager.AddColourParameter(Resource.RigSun_Filter_Name, Resource.RigSun_Filter_Nickname, Resource.RigSun_Filter_Description, GH_ParamAccess.item, goo.filterColor);
            pManager.AddColourParameter(Resource.RigSun_GroundColor_Name, Resource.RigSun_GroundColor_Nickname, Resource.RigSun_GroundColor_Description, GH_ParamAccess.item, goo.groundColor);
            pManager.AddNumberParameter(Resource.RigSun_EmitRadius_Name, Resource.RigSun_EmitRadius_Nickname, Resource.RigSun_EmitRadius_Description, GH_ParamAccess.item, goo.photonRadius);
            pManager.AddIntegerParameter(Resource.RigSun_CausticSubdivs_Name, Resource.RigSun_CausticSubdivs_Nickname, Resource.RigSun_CausticSubdivs_Description, GH_ParamAccess.item, goo.causticSubdivs);
            // Called after the enum-ordered inputs so that those keep indices 0 to 7.
            base.RegisterInputParams(pManager);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(Resource.Rig_Lighting_Name, Resource.Rig_Lighting_Nickname, Resource.Rig_Lighting_Description, GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            VRayLightRigSunSystemGoo goo = new VRayLightRigSunSystemGoo(this, DA.Iteration);
            DA.GetData((int)Inputs.Enable, ref goo.enable);
            DA.GetData((int)Inputs.Position, ref goo.position);
            DA.GetData((int)Inputs.Target, ref goo.target);
            DA.GetData((int)Inputs.Intensity, ref goo.intensity);
            DA.GetData((int)Inputs.Filter, ref goo.filterColor);
            DA.GetData((int)Inputs.Ground, ref goo.groundColor);
            DA.GetData((int)Inputs.PhotonRadius, ref goo.photonRadius);
            DA.GetData((int)Inputs.CausticSubdivs, ref goo.causticSubdivs);
            DA.SetData(0, goo);

            // Stores one hash per input per iteration, in the same enum-indexed slots used to read
            // the inputs.
            hashMatrix[(int)Inputs.Enable].Add(goo.enable.GetHashCode());
            hashMatrix[(int)Inputs.Position].Add(goo.position.GetHashCode());
            hashMatrix[(int)Inputs.Target].Add(goo.target.GetHashCode());
            hashMatrix[(int)Inputs.Intensity].Add(goo.intensity.GetHashCode());
            hashMatrix[(int)Inputs.Filter].Add(goo.filterColor.GetHashCode());
            hashMatrix[(int)Inputs.Ground].Add(goo.groundColor.GetHashCode());
            hashMatrix[(int)Inputs.PhotonRadius].Add(goo.photonRadius.GetHashCode());
            hashMatrix[(int)Inputs.CausticSubdivs].Add(goo.causticSubdivs.GetHashCode());
        }

        protected override bool ShallExpirePreview()
        {
            // Only enable, position, target and photon radius expire the preview; changing
            // intensity or colours alone does not.
            return ChangedInputs.HasAny(Inputs.Enable, Inputs.Position, Inputs.Target, Inputs.PhotonRadius);
        }
    }
}
