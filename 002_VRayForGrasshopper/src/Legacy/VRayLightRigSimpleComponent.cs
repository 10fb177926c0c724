/*
 * Declares only the parameter layout of the legacy simple rig on the VRayLightRig base: eight item
 * inputs, a list input and one lighting output. VRayLightRigSimpleComponentUpgrader relies on
 * these indices. It carries inputs 0 to 7 and output 0 over unchanged and reroutes input 8 to
 * downstream components.
 */
using Grasshopper.Kernel;

namespace VRayForGrasshopper.Legacy
{
    public class VRayLightRigSimpleComponent : VRayLightRig
    {
        /// <summary>
        /// Its id string matches the first id in the upgrader's constructor.
        /// </summary>
        public VRayLightRigSimpleComponent() : base("RigSimple", "Lighting", "{D3A53B4F-EDDF-41AB-B7B6-AD56D2DF3793}", Resource.LightRig_Simple) { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The order fixes the indices: UseTexture 0, UseMap 1, Preview 2, Color 3, Reverse 4,
            // HorizonColor 5, Multiplier 6, environment override 7.
            pManager.AddBooleanParameter(Resource.RigSimple_UseTexture_Name, Resource.RigSimple_UseTexture_Nickname, Resource.RigSimple_UseTexture_Description, GH_ParamAccess.item);
            pManager.AddBooleanParameter(Resource.RigSimple_UseMap_Name, Resource.RigSimple_UseMap_Nickname, Resource.RigSimple_UseMap_Description, GH_ParamAccess.item);
            pManager.AddBooleanParameter(Resource.RigSimple_Preview_Name, Resource.RigSimple_Preview_Nickname, Resource.RigSimple_Preview_Description, GH_ParamAccess.item);
            pManager.AddColourParameter(Resource.RigSimple_Color_Name, Resource.RigSimple_Color_Nickname, Resource.RigSimple_Color_Description, GH_ParamAccess.item);
            pManager.AddBooleanParameter(Resource.RigSimple_Reverse_Name, Resource.RigSimple_Reverse_Nickname, Resource.RigSimple_Reverse_Description, GH_ParamAccess.item);
            pManager.AddColourParameter(Resource.RigSimple_HorizonColor_Name, Resource.RigSimple_HorizonColor_Nickname, Resource.RigSimple_HorizonColor_Description, GH_ParamAccess.item);
            pManager.AddNumberParameter(Resource.RigSimple_Multiplier_Name, Resource.RigSimple_Multiplier_Nickname, Resource.RigSimple_Multiplier_Description, GH_ParamAccess.item);
            pManager.AddNumberParameter(Resource.RigSimple_EnviromentOverride_Name, Resource.RigSimple_EnviromentOverride_Nickname, Resource.RigSimple_EnviromentOverride_Description, GH_ParamAccess.item);
            // Index 8 is the only list-access input and holds additional items; the upgrader moves
            // its wires downstream rather than onto the new rig.
            pManager.AddGenericParameter(Resource.Rig_Additional_Name, Resource.Rig_Additional_Nickname, Resource.Rig_Additional_Description, GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(Resource.Rig_Lighting_Name, Resource.Rig_Lighting_Nickname, Resource.Rig_Lighting_Description, GH_ParamAccess.item);
        }
    }
}
