namespace VRayForGrasshopper {
    public partial class Resource {

        public static string LightIES_Option_Shape_Circle {
            get {
                return ResourceManager.GetString("LightIES_Option_Shape_Circle", resourceCulture);
            }
        }
        
        public static string LightIES_Option_Shape_FromFile {
            get {
                return ResourceManager.GetString("LightIES_Option_Shape_FromFile", resourceCulture);
            }
        }
        
        public static string LightIES_Option_Shape_Point {
            get {
                return ResourceManager.GetString("LightIES_Option_Shape_Point", resourceCulture);
            }
        }
        
        public static string LightIES_Option_Shape_Sphere {
            get {
                return ResourceManager.GetString("LightIES_Option_Shape_Sphere", resourceCulture);
            }
        }
        
        public static string LightIES_Plane_Description {
            get {
                return ResourceManager.GetString("LightIES_Plane_Description", resourceCulture);
            }
        }
        
        public static string LightIES_Plane_Name {
            get {
                return ResourceManager.GetString("LightIES_Plane_Name", resourceCulture);
            }
        }
        
        public static string LightIES_Plane_Nickname {
            get {
                return ResourceManager.GetString("LightIES_Plane_Nickname", resourceCulture);
            }
        }
        
        public static string LightIES_Power_Description {
            get {
                return ResourceManager.GetString("LightIES_Power_Description", resourceCulture);
            }
        }
        
        public static string LightIES_Power_Name {
            get {
                return ResourceManager.GetString("LightIES_Power_Name", resourceCulture);
            }
        }
        
        public static string LightIES_Power_Nickname {
            get {
                return ResourceManager.GetString("LightIES_Power_Nickname", resourceCulture);
            }
        }
        
        public static string LightIES_Shape_Description {
            get {
                return ResourceManager.GetString("LightIES_Shape_Description", resourceCulture);
            }
        }
        
        public static string LightIES_Shape_Name {
            get {
                return ResourceManager.GetString("LightIES_Shape_Name", resourceCulture);
            }
        }
        
        public static string LightIES_Shape_Nickname {
            get {
                return ResourceManager.GetString("LightIES_Shape_Nickname", resourceCulture);
            }
        }
        
        public static string LightMesh_Description {
            get {
                return ResourceManager.GetString("LightMesh_Description", resourceCulture);
            }
        }
        
        public static string LightMesh_Geo_Description {
            get {
                return ResourceManager.GetString("LightMesh_Geo_Description", resourceCulture);
            }
        }
        
        public static string LightMesh_Geo_Name {
            get {
                return ResourceManager.GetString("LightMesh_Geo_Name", resourceCulture);
            }
        }
        
        public static string LightMesh_Geo_Nickname {
            get {
                return ResourceManager.GetString("LightMesh_Geo_Nickname", resourceCulture);
            }
        }
        
        public static string LightMesh_Name {
            get {
                return ResourceManager.GetString("LightMesh_Name", resourceCulture);
            }
        }
        
        public static string LightMesh_Nickname {
            get {
                return ResourceManager.GetString("LightMesh_Nickname", resourceCulture);
            }
        }
        
        public static string LightOmni_Description {
            get {
                return ResourceManager.GetString("LightOmni_Description", resourceCulture);
            }
        }
        
        public static string LightOmni_Name {
            get {
                return ResourceManager.GetString("LightOmni_Name", resourceCulture);
            }
        }
        
        public static string LightOmni_Nickname {
            get {
                return ResourceManager.GetString("LightOmni_Nickname", resourceCulture);
            }
        }
        
        public static string LightRect_Description {
            get {
                return ResourceManager.GetString("LightRect_Description", resourceCulture);
            }
        }
        
        public static string LightRect_Directionality_Description {
            get {
                return ResourceManager.GetString("LightRect_Directionality_Description", resourceCulture);
            }
        }
        
        public static string LightRect_Directionality_Name {
            get {
                return ResourceManager.GetString("LightRect_Directionality_Name", resourceCulture);
            }
        }
        
        public static string LightRect_Directionality_Nickname {
            get {
                return ResourceManager.GetString("LightRect_Directionality_Nickname", resourceCulture);
            }
        }
        
        public static string LightRect_Name {
            get {
                return ResourceManager.GetString("LightRect_Name", resourceCulture);
            }
        }
        
        public static string LightRect_Nickname {
            get {
                return ResourceManager.GetString("LightRect_Nickname", resourceCulture);
            }
        }
        
        public static string LightRect_Option_Disc {
            get {
                return ResourceManager.GetString("LightRect_Option_Disc", resourceCulture);
            }
        }
        
        public static string LightRect_Option_Rectangle {
            get {
                return ResourceManager.GetString("LightRect_Option_Rectangle", resourceCulture);
            }
        }
        
        public static string LightRect_Plane_Description {
            get {
                return ResourceManager.GetString("LightRect_Plane_Description", resourceCulture);
            }
        }
        
        public static string LightRect_Plane_Name {
            get {
                return ResourceManager.GetString("LightRect_Plane_Name", resourceCulture);
            }
        }
        
        public static string LightRect_Plane_Nickname {
            get {
                return ResourceManager.GetString("LightRect_Plane_Nickname", resourceCulture);
            }
        }
        
        public static string LightRect_Shape_Description {
            get {
                return ResourceManager.GetString("LightRect_Shape_Description", resourceCulture);
            }
        }
        
        public static string LightRect_Shape_Name {
            get {
                return ResourceManager.GetString("LightRect_Shape_Name", resourceCulture);
            }
        }
        
        public static string LightRect_Shape_Nickname {
            get {
                return ResourceManager.GetString("LightRect_Shape_Nickname", resourceCulture);
            }
        }
        
        public static string LightRect_USize_Description {
            get {
                return ResourceManager.GetString("LightRect_USize_Description", resourceCulture);
            }
        }
        
        public static string LightRect_USize_Name {
            get {
                return ResourceManager.GetString("LightRect_USize_Name", resourceCulture);
            }
        }
        
        public static string LightRect_USize_Nickname {
            get {
                return ResourceManager.GetString("LightRect_USize_Nickname", resourceCulture);
            }
        }
        
        public static string LightRect_VSize_Description {
            get {
                return ResourceManager.GetString("LightRect_VSize_Description", resourceCulture);
            }
        }
        
        public static string LightRect_VSize_Name {
            get {
                return ResourceManager.GetString("LightRect_VSize_Name", resourceCulture);
            }
        }
        
        public static string LightRect_VSize_Nickname {
            get {
                return ResourceManager.GetString("LightRect_VSize_Nickname", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        /// </summary>
        public static System.Drawing.Bitmap LightRig_Dome {
            get {
                object obj = ResourceManager.GetObject("LightRig_Dome", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        /// </summary>
        public static System.Drawing.Bitmap LightRig_Simple {
            get {
                object obj = ResourceManager.GetObject("LightRig_Simple", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        /// </summary>
        public static System.Drawing.Bitmap LightRig_SunAndSky {
            get {
                object obj = ResourceManager.GetObject("LightRig_SunAndSky", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string LightSphere_Description {
            get {
                return ResourceManager.GetString("LightSphere_Description", resourceCulture);
            }
        }
        
        public static string LightSphere_Name {
            get {
                return ResourceManager.GetString("LightSphere_Name", resourceCulture);
            }
        }
        
        public static string LightSphere_Nickname {
            get {
                return ResourceManager.GetString("LightSphere_Nickname", resourceCulture);
            }
        }
        
        public static string LightSphere_Radius_Description {
            get {
                return ResourceManager.GetString("LightSphere_Radius_Description", resourceCulture);
            }
        }
        
        public static string LightSphere_Radius_Name {
            get {
                return ResourceManager.GetString("LightSphere_Radius_Name", resourceCulture);
            }
        }
        
        public static string LightSphere_Radius_Nickname {
            get {
                return ResourceManager.GetString("LightSphere_Radius_Nickname", resourceCulture);
            }
        }
        
        public static string LightSpot_ConeAngle_Description {
            get {
                return ResourceManager.GetString("LightSpot_ConeAngle_Description", resourceCulture);
            }
        }
        
        public static string LightSpot_ConeAngle_Name {
            get {
                return ResourceManager.GetString("LightSpot_ConeAngle_Name", resourceCulture);
            }
        }
        
        public static string LightSpot_ConeAngle_Nickname {
            get {
                return ResourceManager.GetString("LightSpot_ConeAngle_Nickname", resourceCulture);
            }
        }
        
        public static string LightSpot_Description {
            get {
                return ResourceManager.GetString("LightSpot_Description", resourceCulture);
            }
        }
        
        public static string LightSpot_Name {
            get {
                return ResourceManager.GetString("LightSpot_Name", resourceCulture);
            }
        }
        
        public static string LightSpot_Nickname {
            get {
                return ResourceManager.GetString("LightSpot_Nickname", resourceCulture);
            }
        }
        
        public static string LightSpot_PenumbraAngle_Description {
            get {
                return ResourceManager.GetString("LightSpot_PenumbraAngle_Description", resourceCulture);
            }
        }
        
        public static string LightSpot_PenumbraAngle_Name {
            get {
                return ResourceManager.GetString("LightSpot_PenumbraAngle_Name", resourceCulture);
            }
        }
        
        public static string LightSpot_PenumbraAngle_Nickname {
            get {
                return ResourceManager.GetString("LightSpot_PenumbraAngle_Nickname", resourceCulture);
            }
        }
        
        public static string LightSun_CausticSubdivs_Description {
            get {
                return ResourceManager.GetString("LightSun_CausticSubdivs_Description", resourceCulture);
            }
        }
        
        public static string LightSun_CausticSubdivs_Name {
            get {
                return ResourceManager.GetString("LightSun_CausticSubdivs_Name", resourceCulture);
            }
        }
        
        public static string LightSun_CausticSubdivs_Nickname {
            get {
                return ResourceManager.GetString("LightSun_CausticSubdivs_Nickname", resourceCulture);
            }
        }
        
        public static string LightSun_Description {
            get {
                return ResourceManager.GetString("LightSun_Description", resourceCulture);
            }
        }
        
        public static string LightSun_EmitRadius_Description {
            get {
                return ResourceManager.GetString("LightSun_EmitRadius_Description", resourceCulture);
            }
        }
        
        public static string LightSun_EmitRadius_Name {
            get {
                return ResourceManager.GetString("LightSun_EmitRadius_Name", resourceCulture);
            }
        }
        
        public static string LightSun_EmitRadius_Nickname {
            get {
                return ResourceManager.GetString("LightSun_EmitRadius_Nickname", resourceCulture);
            }
        }
        
        public static string LightSun_Filter_Description {
            get {
                return ResourceManager.GetString("LightSun_Filter_Description", resourceCulture);
            }
        }
        
        public static string LightSun_Filter_Name {
            get {
                return ResourceManager.GetString("LightSun_Filter_Name", resourceCulture);
            }
        }
        
        public static string LightSun_Filter_Nickname {
            get {
                return ResourceManager.GetString("LightSun_Filter_Nickname", resourceCulture);
            }
        }
        
        public static string LightSun_GroundColor_Description {
            get {
                return ResourceManager.GetString("LightSun_GroundColor_Description", resourceCulture);
            }
        }
        
        public static string LightSun_GroundColor_Name {
            get {
                return ResourceManager.GetString("LightSun_GroundColor_Name", resourceCulture);
            }
        }
        
        public static string LightSun_GroundColor_Nickname {
            get {
                return ResourceManager.GetString("LightSun_GroundColor_Nickname", resourceCulture);
            }
        }
        
        public static string LightSun_Menu_FromDocSun {
            get {
                return ResourceManager.GetString("LightSun_Menu_FromDocSun", resourceCulture);
            }
        }
        
        public static string LightSun_Name {
            get {
                return ResourceManager.GetString("LightSun_Name", resourceCulture);
            }
        }
        
        public static string LightSun_Nickname {
            get {
                return ResourceManager.GetString("LightSun_Nickname", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        /// </summary>
        public static System.Drawing.Bitmap Live_Link_B {
            get {
                object obj = ResourceManager.GetObject("Live_Link_B", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string LiveLink_Address_Description {
            get {
                return ResourceManager.GetString("LiveLink_Address_Description", resourceCulture);
            }
        }
        
        public static string LiveLink_Address_Name {
            get {
                return ResourceManager.GetString("LiveLink_Address_Name", resourceCulture);
            }
        }
        
        public static string LiveLink_Address_Nickname {
            get {
                return ResourceManager.GetString("LiveLink_Address_Nickname", resourceCulture);
            }
        }
        
        public static string LiveLink_Description {
            get {
                return ResourceManager.GetString("LiveLink_Description", resourceCulture);
            }
        }
        
        public static string LiveLink_Error_DRCheck {
            get {
                return ResourceManager.GetString("LiveLink_Error_DRCheck", resourceCulture);
            }
        }
        
        public static string LiveLink_Error_MultipleInstances {
            get {
                return ResourceManager.GetString("LiveLink_Error_MultipleInstances", resourceCulture);
            }
        }
        
        public static string LiveLink_Error_VantageCantConnect {
            get {
                return ResourceManager.GetString("LiveLink_Error_VantageCantConnect", resourceCulture);
            }
        }
        
        public static string LiveLink_Error_VantageCantStart {
            get {
                return ResourceManager.GetString("LiveLink_Error_VantageCantStart", resourceCulture);
            }
        }
        
        public static string LiveLink_Error_VisionCantConnect {
            get {
                return ResourceManager.GetString("LiveLink_Error_VisionCantConnect", resourceCulture);
            }
        }
        
        public static string LiveLink_Error_VisionCantStart {
            get {
                return ResourceManager.GetString("LiveLink_Error_VisionCantStart", resourceCulture);
            }
        }
        
        public static string LiveLink_Error_VisionNoDir {
            get {
                return ResourceManager.GetString("LiveLink_Error_VisionNoDir", resourceCulture);
            }
        }
        
        public static string LiveLink_Menu_ExportAnimation {
            get {
                return ResourceManager.GetString("LiveLink_Menu_ExportAnimation", resourceCulture);
            }
        }
        
        public static string LiveLink_Menu_StartVantage {
            get {
                return ResourceManager.GetString("LiveLink_Menu_StartVantage", resourceCulture);
            }
        }
        
        public static string LiveLink_Menu_StartVision {
            get {
                return ResourceManager.GetString("LiveLink_Menu_StartVision", resourceCulture);
            }
        }
        
        public static string LiveLink_Message_Checking {
            get {
                return ResourceManager.GetString("LiveLink_Message_Checking", resourceCulture);
            }
        }
        
        public static string LiveLink_Message_Connected {
            get {
                return ResourceManager.GetString("LiveLink_Message_Connected", resourceCulture);
            }
        }
        
        public static string LiveLink_Message_Initialized {
            get {
                return ResourceManager.GetString("LiveLink_Message_Initialized", resourceCulture);
            }
        }
        
        public static string LiveLink_Message_NotConnected {
            get {
                return ResourceManager.GetString("LiveLink_Message_NotConnected", resourceCulture);
            }
        }
        
        public static string LiveLink_Name {
            get {
                return ResourceManager.GetString("LiveLink_Name", resourceCulture);
            }
        }
        
        public static string LiveLink_Nickname {
            get {
                return ResourceManager.GetString("LiveLink_Nickname", resourceCulture);
            }
        }
        
        public static string LiveLink_On_Description {
            get {
                return ResourceManager.GetString("LiveLink_On_Description", resourceCulture);
            }
        }
        
        public static string LiveLink_On_Name {
            get {
                return ResourceManager.GetString("LiveLink_On_Name", resourceCulture);
            }
        }
        
        public static string LiveLink_On_Nickname {
            get {
                return ResourceManager.GetString("LiveLink_On_Nickname", resourceCulture);
            }
        }
        
        public static string LiveLink_Port_Description {
            get {
                return ResourceManager.GetString("LiveLink_Port_Description", resourceCulture);
            }
        }
        
        public static string LiveLink_Port_Name {
            get {
                return ResourceManager.GetString("LiveLink_Port_Name", resourceCulture);
            }
        }
        
        public static string LiveLink_Port_Nickname {
            get {
                return ResourceManager.GetString("LiveLink_Port_Nickname", resourceCulture);
            }
        }
        
        public static string LiveLink_Remark_DRPortOpened {
            get {
                return ResourceManager.GetString("LiveLink_Remark_DRPortOpened", resourceCulture);
            }
        }
        
        public static string LiveLink_Scene_Description {
            get {
                return ResourceManager.GetString("LiveLink_Scene_Description", resourceCulture);
            }
        }
        
        public static string LiveLink_Scene_Name {
            get {
                return ResourceManager.GetString("LiveLink_Scene_Name", resourceCulture);
            }
        }
        
        public static string LiveLink_Scene_Nickname {
            get {
                return ResourceManager.GetString("LiveLink_Scene_Nickname", resourceCulture);
            }
        }
        
        public static string LiveLink_Warning_VantageNoFile {
            get {
                return ResourceManager.GetString("LiveLink_Warning_VantageNoFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        /// </summary>
        public static System.Drawing.Bitmap Material {
            get {
                object obj = ResourceManager.GetObject("Material", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        /// </summary>
        public static System.Drawing.Bitmap Material_Doc {
            get {
                object obj = ResourceManager.GetObject("Material_Doc", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        /// </summary>
        public static System.Drawing.Bitmap Material_Simple {
            get {
                object obj = ResourceManager.GetObject("Material_Simple", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        /// </summary>
        public static System.Drawing.Bitmap Material_VRMat {
            get {
                object obj = ResourceManager.GetObject("Material_VRMat", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string Menu_Preview {
            get {
                return ResourceManager.GetString("Menu_Preview", resourceCulture);
            }
        }
        
        public static string Menu_Preview_BBox {
            get {
                return ResourceManager.GetString("Menu_Preview_BBox", resourceCulture);
            }
        }
        
        public static string Menu_Preview_BBoxes {
            get {
                return ResourceManager.GetString("Menu_Preview_BBoxes", resourceCulture);
            }
        }
        
        public static string Menu_Preview_Full {
            get {
                return ResourceManager.GetString("Menu_Preview_Full", resourceCulture);
            }
        }
        
        public static string Menu_Preview_Point {
            get {
                return ResourceManager.GetString("Menu_Preview_Point", resourceCulture);
            }
        }
        
        public static string Menu_Preview_Points {
            get {
                return ResourceManager.GetString("Menu_Preview_Points", resourceCulture);
            }
        }
        
        public static string MtlPreset_Color_Description {
            get {
                return ResourceManager.GetString("MtlPreset_Color_Description", resourceCulture);
            }
        }
        
        public static string MtlPreset_Color_Name {
            get {
                return ResourceManager.GetString("MtlPreset_Color_Name", resourceCulture);
            }
        }
        
        public static string MtlPreset_Color_Nickname {
            get {
                return ResourceManager.GetString("MtlPreset_Color_Nickname", resourceCulture);
            }
        }
        
        public static string MtlPreset_Description {
            get {
                return ResourceManager.GetString("MtlPreset_Description", resourceCulture);
            }
        }
        
        public static string MtlPreset_Name {
            get {
                return ResourceManager.GetString("MtlPreset_Name", resourceCulture);
            }
        }
        
        public static string MtlPreset_Nickname {
            get {
                return ResourceManager.GetString("MtlPreset_Nickname", resourceCulture);
            }
        }
        
        public static string MtlPreset_Option_Type_Generic {
            get {
                return ResourceManager.GetString("MtlPreset_Option_Type_Generic", resourceCulture);
            }
        }
        
        public static string MtlPreset_Option_Type_Glass {
            get {
                return ResourceManager.GetString("MtlPreset_Option_Type_Glass", resourceCulture);
            }
        }
        
        public static string MtlPreset_Option_Type_Metal {
            get {
                return ResourceManager.GetString("MtlPreset_Option_Type_Metal", resourceCulture);
            }
        }
        
        public static string MtlPreset_Option_Type_Paint {
            get {
                return ResourceManager.GetString("MtlPreset_Option_Type_Paint", resourceCulture);
            }
        }
        
        public static string MtlPreset_Option_Type_Plastic {
            get {
                return ResourceManager.GetString("MtlPreset_Option_Type_Plastic", resourceCulture);
            }
        }
        
        public static string MtlPreset_Type_Description {
            get {
                return ResourceManager.GetString("MtlPreset_Type_Description", resourceCulture);
            }
        }
        
        public static string MtlPreset_Type_Name {
            get {
                return ResourceManager.GetString("MtlPreset_Type_Name", resourceCulture);
            }
        }
        
        public static string MtlPreset_Type_Nickname {
            get {
                return ResourceManager.GetString("MtlPreset_Type_Nickname", resourceCulture);
            }
        }
        
        public static string MtlProject_Description {
            get {
                return ResourceManager.GetString("MtlProject_Description", resourceCulture);
            }
        }
        
        public static string MtlProject_Name {
            get {
                return ResourceManager.GetString("MtlProject_Name", resourceCulture);
            }
        }
        
        public static string MtlProject_Nickname {
            get {
                return ResourceManager.GetString("MtlProject_Nickname", resourceCulture);
            }
        }
        
        public static string MtlSimple_Description {
            get {
                return ResourceManager.GetString("MtlSimple_Description", resourceCulture);
            }
        }
        
        public static string MtlSimple_Diffuse_Description {
            get {
                return ResourceManager.GetString("MtlSimple_Diffuse_Description", resourceCulture);
            }
        }
        
        public static string MtlSimple_Diffuse_Name {
            get {
                return ResourceManager.GetString("MtlSimple_Diffuse_Name", resourceCulture);
            }
        }
        
        public static string MtlSimple_Diffuse_Nickname {
            get {
                return ResourceManager.GetString("MtlSimple_Diffuse_Nickname", resourceCulture);
            }
        }
        
        public static string MtlSimple_Emission_Description {
            get {
                return ResourceManager.GetString("MtlSimple_Emission_Description", resourceCulture);
            }
        }
        
        public static string MtlSimple_Emission_Name {
            get {
                return ResourceManager.GetString("MtlSimple_Emission_Name", resourceCulture);
            }
        }
        
        public static string MtlSimple_Emission_Nickname {
            get {
                return ResourceManager.GetString("MtlSimple_Emission_Nickname", resourceCulture);
            }
        }
        
        public static string MtlSimple_Glossiness_Description {
            get {
                return ResourceManager.GetString("MtlSimple_Glossiness_Description", resourceCulture);
            }
        }
        
        public static string MtlSimple_Glossiness_Name {
            get {
                return ResourceManager.GetString("MtlSimple_Glossiness_Name", resourceCulture);
            }
        }
        
        public static string MtlSimple_Glossiness_Nickname {
            get {
                return ResourceManager.GetString("MtlSimple_Glossiness_Nickname", resourceCulture);
            }
        }
        
        public static string MtlSimple_IOR_Description {
            get {
                return ResourceManager.GetString("MtlSimple_IOR_Description", resourceCulture);
            }
        }
        
        public static string MtlSimple_IOR_Name {
            get {
                return ResourceManager.GetString("MtlSimple_IOR_Name", resourceCulture);
            }
        }
        
        public static string MtlSimple_IOR_Nickname {
            get {
                return ResourceManager.GetString("MtlSimple_IOR_Nickname", resourceCulture);
            }
        }
        
        public static string MtlSimple_Material_Description {
            get {
                return ResourceManager.GetString("MtlSimple_Material_Description", resourceCulture);
            }
        }
        
        public static string MtlSimple_Material_Name {
            get {
                return ResourceManager.GetString("MtlSimple_Material_Name", resourceCulture);
            }
        }
        
        public static string MtlSimple_Material_Nickname {
            get {
                return ResourceManager.GetString("MtlSimple_Material_Nickname", resourceCulture);
            }
        }
        
        public static string MtlSimple_Name {
            get {
                return ResourceManager.GetString("MtlSimple_Name", resourceCulture);
            }
        }
        
        public static string MtlSimple_Nickname {
            get {
                return ResourceManager.GetString("MtlSimple_Nickname", resourceCulture);
            }
        }
        
        public static string MtlSimple_Opacity_Description {
            get {
                return ResourceManager.GetString("MtlSimple_Opacity_Description", resourceCulture);
            }
        }
        
        public static string MtlSimple_Opacity_Name {
            get {
                return ResourceManager.GetString("MtlSimple_Opacity_Name", resourceCulture);
            }
        }
        
        public static string MtlSimple_Opacity_Nickname {
            get {
                return ResourceManager.GetString("MtlSimple_Opacity_Nickname", resourceCulture);
            }
        }
        
        public static string MtlSimple_Reflection_Description {
            get {
                return ResourceManager.GetString("MtlSimple_Reflection_Description", resourceCulture);
            }
        }
        
        public static string MtlSimple_Reflection_Name {
            get {
                return ResourceManager.GetString("MtlSimple_Reflection_Name", resourceCulture);
            }
        }
        
        public static string MtlSimple_Reflection_Nickname {
            get {
                return ResourceManager.GetString("MtlSimple_Reflection_Nickname", resourceCulture);
            }
        }
        
        public static string MtlVRMat_Description {
            get {
                return ResourceManager.GetString("MtlVRMat_Description", resourceCulture);
            }
        }
        
        public static string MtlVRMat_Menu_Cosmos {
            get {
                return ResourceManager.GetString("MtlVRMat_Menu_Cosmos", resourceCulture);
            }
        }
        
        public static string MtlVRMat_Menu_Library {
            get {
                return ResourceManager.GetString("MtlVRMat_Menu_Library", resourceCulture);
            }
        }
        
        public static string MtlVRMat_Name {
            get {
                return ResourceManager.GetString("MtlVRMat_Name", resourceCulture);
            }
        }
        
        public static string MtlVRMat_Nickname {
            get {
                return ResourceManager.GetString("MtlVRMat_Nickname", resourceCulture);
            }
        }
        
        public static string OP_Description {
            get {
                return ResourceManager.GetString("OP_Description", resourceCulture);
            }
        }
        
        public static string OP_Name {
            get {
                return ResourceManager.GetString("OP_Name", resourceCulture);
            }
        }
        
        public static string OP_Nickname {
            get {
                return ResourceManager.GetString("OP_Nickname", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        /// </summary>
        public static System.Drawing.Bitmap Open {
            get {
                object obj = ResourceManager.GetObject("Open", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string OptionPicker_Menu_SetOption {
            get {
                return ResourceManager.GetString("OptionPicker_Menu_SetOption", resourceCulture);
            }
        }
        
        public static string OptionPicker_Warning_NoSelection {
            get {
                return ResourceManager.GetString("OptionPicker_Warning_NoSelection", resourceCulture);
            }
        }
        
        public static string Proxy_Box_Description {
            get {
                return ResourceManager.GetString("Proxy_Box_Description", resourceCulture);
            }
        }
        
        public static string Proxy_Box_Name {
            get {
                return ResourceManager.GetString("Proxy_Box_Name", resourceCulture);
            }
        }
        
        public static string Proxy_Box_Nickname {
            get {
                return ResourceManager.GetString("Proxy_Box_Nickname", resourceCulture);
            }
        }
        
        public static string Proxy_Plane_Description {
            get {
                return ResourceManager.GetString("Proxy_Plane_Description", resourceCulture);
            }
        }
        
        public static string Proxy_Plane_Name {
            get {
                return ResourceManager.GetString("Proxy_Plane_Name", resourceCulture);
            }
        }
        
        public static string Proxy_Plane_Nickname {
            get {
                return ResourceManager.GetString("Proxy_Plane_Nickname", resourceCulture);
            }
        }
        
        public static string Proxy_Scale_Description {
            get {
                return ResourceManager.GetString("Proxy_Scale_Description", resourceCulture);
            }
        }
        
        public static string Proxy_Scale_Name {
            get {
                return ResourceManager.GetString("Proxy_Scale_Name", resourceCulture);
            }
        }
        
        public static string Proxy_Scale_Nickname {
            get {
                return ResourceManager.GetString("Proxy_Scale_Nickname", resourceCulture);
            }
        }
        
        public static string Proxy_VGeometry_Description {
            get {
                return ResourceManager.GetString("Proxy_VGeometry_Description", resourceCulture);
            }
        }
        
        public static string Proxy_VGeometry_Name {
            get {
                return ResourceManager.GetString("Proxy_VGeometry_Name", resourceCulture);
            }
        }
        
        public static string Proxy_VGeometry_Nickname {
            get {
                return ResourceManager.GetString("Proxy_VGeometry_Nickname", resourceCulture);
            }
        }
        
        public static string ProxyCosmos_Color_Description {
            get {
                return ResourceManager.GetString("ProxyCosmos_Color_Description", resourceCulture);
            }
        }
        
        public static string ProxyCosmos_Color_Name {
            get {
                return ResourceManager.GetString("ProxyCosmos_Color_Name", resourceCulture);
            }
        }
        
        public static string ProxyCosmos_Color_Nickname {
            get {
                return ResourceManager.GetString("ProxyCosmos_Color_Nickname", resourceCulture);
            }
        }
        
        public static string ProxyCosmos_Description {
            get {
                return ResourceManager.GetString("ProxyCosmos_Description", resourceCulture);
            }
        }
        
        public static string ProxyCosmos_Error_UnknownAsset {
            get {
                return ResourceManager.GetString("ProxyCosmos_Error_UnknownAsset", resourceCulture);
            }
        }
        
        public static string ProxyCosmos_Intensity_Description {
            get {
                return ResourceManager.GetString("ProxyCosmos_Intensity_Description", resourceCulture);
            }
        }
        
        public static string ProxyCosmos_Intensity_Name {
            get {
                return ResourceManager.GetString("ProxyCosmos_Intensity_Name", resourceCulture);
            }
        }
        
        public static string ProxyCosmos_Intensity_Nickname {
            get {
                return ResourceManager.GetString("ProxyCosmos_Intensity_Nickname", resourceCulture);
            }
        }
        
        public static string ProxyCosmos_Lights_Description {
            get {
                return ResourceManager.GetString("ProxyCosmos_Lights_Description", resourceCulture);
            }
        }
        
        public static string ProxyCosmos_Lights_Name {
            get {
                return ResourceManager.GetString("ProxyCosmos_Lights_Name", resourceCulture);
            }
        }
        
        public static string ProxyCosmos_Lights_Nickname {
            get {
                return ResourceManager.GetString("ProxyCosmos_Lights_Nickname", resourceCulture);
            }
        }
        
        public static string ProxyCosmos_Menu_Browser {
            get {
                return ResourceManager.GetString("ProxyCosmos_Menu_Browser", resourceCulture);
            }
        }
        
        public static string ProxyCosmos_Menu_Download {
            get {
                return ResourceManager.GetString("ProxyCosmos_Menu_Download", resourceCulture);
            }
        }
        
        public static string ProxyCosmos_Menu_Pending {
            get {
                return ResourceManager.GetString("ProxyCosmos_Menu_Pending", resourceCulture);
            }
        }
        
        public static string ProxyCosmos_Menu_Preview_High {
            get {
                return ResourceManager.GetString("ProxyCosmos_Menu_Preview_High", resourceCulture);
            }
        }
        
        public static string ProxyCosmos_Menu_Preview_Low {
            get {
                return ResourceManager.GetString("ProxyCosmos_Menu_Preview_Low", resourceCulture);
            }
        }
        
        public static string ProxyCosmos_Menu_Preview_Medium {
            get {
                return ResourceManager.GetString("ProxyCosmos_Menu_Preview_Medium", resourceCulture);
            }
        }
        
        public static string ProxyCosmos_Menu_SetFromLibrary {
            get {
                return ResourceManager.GetString("ProxyCosmos_Menu_SetFromLibrary", resourceCulture);
            }
        }
        
        public static string ProxyCosmos_Menu_SetMultiAssetNames {
            get {
                return ResourceManager.GetString("ProxyCosmos_Menu_SetMultiAssetNames", resourceCulture);
            }
        }
        
        public static string ProxyCosmos_Menu_SetOneAssetName {
            get {
                return ResourceManager.GetString("ProxyCosmos_Menu_SetOneAssetName", resourceCulture);
            }
        }
        
        public static string ProxyCosmos_Menu_Update {
            get {
                return ResourceManager.GetString("ProxyCosmos_Menu_Update", resourceCulture);
            }
        }
    }
}
