/*
 * Grasshopper component that reads six dome-light inputs, resolves the texture path and outputs
 * one VRayLightRigDomeGoo per solve iteration. The input registration order, the GetData indices,
 * the hashMatrix rows and the Inputs enum share one numbering. The goo's UpdateRenderer detects
 * changed inputs by their Inputs value, so all four must be edited together.
 */
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Rhino.Geometry;

using VRay;
using VRayGlobal = VRayForGrasshopper.VRayGlobal;
using VRayDebugger = VRayForGrasshopper.VRayDebugger;
using VRayForGrasshopper;
using VRay.Plugins;
using GH_IO.Serialization;
using Rhino.Display;

/// <summary>
/// Simple-dome light component.
/// </summary>
namespace VRayForGrasshopper
{
    /*! \brief Constructs data structures for dome lighting. */
    public class VRayLightRigDomeComponent : VRayComponent
    {
        /// <summary>
        /// File-open parameter for the dome image, kept as a field because RegisterInputParams
        /// passes this same instance to AddParameter.
        /// </summary>
        VRayDefaultFilePicker texturePicker;
        
        /// <summary>
        /// The fixed GUID string identifies the component in saved Grasshopper documents, so it
        /// must not change.
        /// </summary>
        public VRayLightRigDomeComponent():base(  "RigDome",
                                                  "Lighting",
                                                  "{F73F219B-7DC6-4939-AE72-093A7E09CB7C}",
                                                  Resource.LightRig_Dome,
                                                  Grasshopper.Kernel.GH_Exposure.primary
                                                )
        {    
        }
        protected override void PostConstructor()
        {
            bool isResolved;
            // The picker is built before base.PostConstructor runs and starts with a bundled HDR
            // map found through VRayGlobal.LocateFile; the resolved flag is not read.
            texturePicker = new VRayDefaultFilePicker(FilePickerType.Open, Resource.FileTypeFilter_OpenAllGraphics, true)
            {
                FilePath = VRayGlobal.LocateFile("maps\\Road_A.hdr", out isResolved)
            };
            base.PostConstructor();
        }
        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // A goo with no owner supplies the defaults, so each parameter starts with the same
            // value as a freshly constructed rig.
            var def = new VRayLightRigDomeGoo(null);

            pManager.AddBooleanParameter(Resource.RigDome_LightOn_Name, Resource.RigDome_LightOn_Nickname, Resource.RigDome_LightOn_Description, GH_ParamAccess.item, def.enable);
            pManager.AddBooleanParameter(Resource.RigDome_Visible_Name, Resource.RigDome_Visible_Nickname, Resource.RigDome_Visible_Description, GH_ParamAccess.item, def.visible);
            // The texture input uses the picker instead of a plain text parameter, giving it a
            // file-open dialog filtered to graphics files.
            pManager.AddParameter(texturePicker, Resource.RigDome_Texture_Name, Resource.RigDome_Texture_Nickname, Resource.RigDome_Texture_Description, GH_ParamAccess.item);
            pManager.AddNumberParameter(Resource.RigDome_Intensity_Name, Resource.RigDome_Intensity_Nickname, Resource.RigDome_Intensity_Description, GH_ParamAccess.item, def.intensity);
            pManager.AddNumberParameter(Resource.RigDome_Rotation_Name, Resource.RigDome_Rotation_Nickname, Resource.RigDome_Rotation_Description, GH_ParamAccess.item, def.rotation);
            pManager.AddNumberParameter(Resource.RigDome_BgIntensity_Name, Resource.RigDome_BgIntensity_Nickname, Resource.RigDome_BgIntensity_Description, GH_ParamAccess.item, def.bgIntensity);

            base.RegisterInputParams(pManager);
        }
        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(Resource.Rig_Lighting_Name, Resource.Rig_Lighting_Nickname, Resource.Rig_Lighting_Description, GH_ParamAccess.item);
        }
        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA"> The DA object can be used to retrieve data from input parameters and 
        /// Indices for the input</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // A new goo per iteration, tagged with DA.Iteration, keeps each branch of input data
            // in its own rig object.
            VRayLightRigDomeGoo rig = new VRayLightRigDomeGoo(this, DA.Iteration);
            {
                // When an input has no data, GetData leaves the constructor default in that field.
                DA.GetData(0, ref rig.enable);
                DA.GetData(1, ref rig.visible);
                DA.GetData(2, ref rig.texture);
                DA.GetData(3, ref rig.intensity);
                DA.GetData(4, ref rig.rotation);
                DA.GetData(5, ref rig.bgIntensity);
                // Solve with document path.
                VRayGlobal.ResolveInputFileName(ref rig.texture, this);
            }
            // Dump plugin.
            DA.SetData(0, rig);

            // Hash spam.
            hashMatrix[0].Add(rig.enable.GetHashCode());
            hashMatrix[1].Add(rig.visible.GetHashCode());
            // Row N of hashMatrix belongs to input N; the texture hash is taken after path
            // resolution, so it reflects the resolved path.
            hashMatrix[2].Add(rig.texture.GetHashCode());
            hashMatrix[3].Add(rig.intensity.GetHashCode());
            hashMatrix[4].Add(rig.rotation.GetHashCode());
            hashMatrix[5].Add(rig.bgIntensity.GetHashCode());
        }

        /// <summary>
        /// Values 0 to 5 equal the input indices registered above; reordering inputs means
        /// reordering these.
        /// </summary>
        public enum Inputs
        {
            Enable,
            Visible,
            Texture,
            Intensity,
            Rotation,
            BgIntensity
        }
    }
}
