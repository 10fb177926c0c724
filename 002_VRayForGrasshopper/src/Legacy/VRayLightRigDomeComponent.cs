/*
 * Declares only the parameter layout of the legacy dome rig, built on VRayLightRig rather than
 * VRayComponent: six item inputs, one list input and one lighting output.
 * VRayLightRigDomeComponentUpgrader depends on these indices. It moves inputs 0 to 5 and output 0
 * unchanged and sends input 6 to downstream components.
 */
using Grasshopper.Kernel;

namespace VRayForGrasshopper.Legacy
{
    public class VRayLightRigDomeComponent : VRayLightRig
    {
        /// <summary>
        /// This id string matches the first id the upgrader lists.
        /// </summary>
        public VRayLightRigDomeComponent() : base("RigDome", "Lighting", "{55480B86-C433-4C17-BA89-8AAE318B7FE3}", Resource.LightRig_Dome) { }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter(Resource.RigDome_UseTexture_Name, Resource.RigDome_UseTexture_Nickname, Resource.RigDome_UseTexture_Description, GH_ParamAccess.item);
            pManager.AddBooleanParameter(Resource.RigDome_InvertNormals_Name, Resource.RigDome_InvertNormals_Nickname, Resource.RigDome_InvertNormals_Description, GH_ParamAccess.item);
            // The texture path at index 2 comes from a default file picker rather than a plain
            // text parameter.
            pManager.AddParameter(new VRayDefaultFilePicker(), Resource.RigDome_Texture_Name, Resource.RigDome_Texture_Nickname, Resource.RigDome_Texture_Description, GH_ParamAccess.item);
            pManager.AddNumberParameter(Resource.RigDome_TexIntensity_Name, Resource.RigDome_TexIntensity_Nickname, Resource.RigDome_TexIntensity_Description, GH_ParamAccess.item);
            pManager.AddNumberParameter(Resource.RigDome_Multiplier_Name, Resource.RigDome_Multiplier_Nickname, Resource.RigDome_Multiplier_Description, GH_ParamAccess.item);
            pManager.AddNumberParameter(Resource.RigDome_EnvironmentOverride_Name, Resource.RigDome_EnvironmentOverride_Nickname, Resource.RigDome_EnvironmentOverride_Description, GH_ParamAccess.item);
            // Index 6 is the only list-access input; the upgrader rewires it to input 8 of
            // qualifying downstream components.
            pManager.AddGenericParameter(Resource.Rig_Additional_Name, Resource.Rig_Additional_Nickname, Resource.Rig_Additional_Description, GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(Resource.Rig_Lighting_Name, Resource.Rig_Lighting_Nickname, Resource.Rig_Lighting_Description, GH_ParamAccess.item);
        }
    }
}
