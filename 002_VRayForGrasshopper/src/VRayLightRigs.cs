/*
 * Builds two prewired lighting clusters by assembling a private Grasshopper document of V-Ray
 * components, cluster hooks and groups, then handing it to the cluster base class. Each
 * constructor follows the same order: create the objects, add them to the inner document, place
 * them, wire sources from the input hooks through the chain to the output hooks, and only then
 * call CreateFromDocument, so every connection must exist before that final call. The simple rig
 * feeds a gradient ramp and an image map into one environment and drives a directional light from
 * an angle. The sun rig passes one sun into a sky texture that fills every environment slot. It
 * also adds a context menu item that copies the active Rhino document's sun into its point inputs
 * and recomputes.
 */
using System;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Data;
using VRay;
using System.Drawing;
using Color = System.Drawing.Color;
using Grasshopper.Kernel.Parameters;
using Rhino;
using System.Windows.Forms;

namespace VRayForGrasshopper
{
    #region SIMPLE RIG

    /// <summary>
    /// Cluster with seven input hooks and two output hooks, the directional light and the
    /// environment. It keeps no fields of its own; everything it exposes comes from the inner
    /// document built in the constructor.
    /// </summary>
    public class VRayLightRigSimpleCluster : GH_Cluster
    {
        /// <summary>
        /// All work happens at construction, so every new instance rebuilds and wires a fresh inner
        /// document from scratch.
        /// </summary>
        public VRayLightRigSimpleCluster()
        {
            Name = Resource.RigSimple_Name;
            NickName = Resource.RigSimple_Nickname;
            Description = Resource.RigSimple_Description;
            Category = "V-Ray";
            SubCategory = "Lighting";

            // Emitted from the component server by id rather than constructed directly. It is
            // later used only by index: its first two inputs get the expressions cos(x*π/180) and
            // sin(x*π/180), the third is fixed to 1, and its first output feeds the light's input
            // 1. Feeding the same angle into both expression inputs gives 1, 0, 1 for an angle of
            // 0 and 0, 1, 1 for an angle of 90.
            IGH_Component colorLeft =  Grasshopper.Instances.ComponentServer.EmitObject(new Guid("56b92eab-d121-43f7-94d3-6cd8f0ddead8")) as IGH_Component;

            // These parameters sit between the hooks and the components so that one value can fan
            // out to several inputs; numAngle, for example, feeds both expression inputs of
            // colorLeft.
            var boolLightOn = new Param_Boolean();
            var boolReflOn = new Param_Boolean();
            var numAngle = new Param_Number();
            var colGiColor = new Param_Colour();

            // Two separate UVW generators, later given the persistent integers 4 and 2. The first
            // maps the gradient ramp and the second maps the bitmap, so each texture gets its own
            // mapping.
            VRayUVWGenEnvironmentComponent uvwEnv = new VRayUVWGenEnvironmentComponent();
            VRayUVWGenEnvironmentComponent uvwEnv2 = new VRayUVWGenEnvironmentComponent();

            VRayTexRampComponent multitex = new VRayTexRampComponent();
            VRayTexBitmapComponent texBitmap = new VRayTexBitmapComponent();

            VRayTexCombineColorComponent combColor = new VRayTexCombineColorComponent();
            VRayTexCombineColorComponent combColor2 = new VRayTexCombineColorComponent();

            VRayEnvironmentComponent envLights = new VRayEnvironmentComponent();
            VRayLightDirectComponent lightDirect = new VRayLightDirectComponent();

            // Hooks gH_ClusterInputHook, 3 and 5 feed the environment side; hooks 7, 8, 9 and 10
            // feed the light side.
            GH_ClusterInputHook gH_ClusterInputHook = new GH_ClusterInputHook();
            GH_ClusterInputHook gH_ClusterInputHook3 = new GH_ClusterInputHook();
            GH_ClusterInputHook gH_ClusterInputHook5 = new GH_ClusterInputHook();
            GH_ClusterInputHook gH_ClusterInputHook7 = new GH_ClusterInputHook();
            GH_ClusterInputHook gH_ClusterInputHook8 = new GH_ClusterInputHook();
            GH_ClusterInputHook gH_ClusterInputHook9 = new GH_ClusterInputHook();
            GH_ClusterInputHook gH_ClusterInputHook10 = new GH_ClusterInputHook();

            // Declared as the base hook type but built as output hooks; they are cast to
            // GH_Param<IGH_Goo> when wired so that AddSource is available.
            GH_ClusterHook gH_ClusterHook3 = new GH_ClusterOutputHook();
            GH_ClusterHook gH_ClusterHook5 = new GH_ClusterOutputHook();


            GH_Group gH_Group = new GH_Group();
            GH_Group gH_Group2 = new GH_Group();

            // Every object that is wired, placed or grouped must be added here before
            // CreateFromDocument reads the document. Passing false skips an update on each add,
            // and int.MaxValue appends at the end of the object list.
            GH_Document gH_Document = new GH_Document();
            gH_Document.AddObject(gH_ClusterInputHook, false, int.MaxValue);
            gH_Document.AddObject(gH_ClusterInputHook3, false, int.MaxValue);
            gH_Document.AddObject(gH_ClusterInputHook5, false, int.MaxValue);
            gH_Document.AddObject(gH_ClusterInputHook7, false, int.MaxValue);
            gH_Document.AddObject(gH_ClusterInputHook8, false, int.MaxValue);
            gH_Document.AddObject(gH_ClusterInputHook9, false, int.MaxValue);
            gH_Document.AddObject(gH_ClusterInputHook10, false, int.MaxValue);
            gH_Document.AddObject(gH_ClusterHook3, false, int.MaxValue);
            gH_Document.AddObject(gH_ClusterHook5, false, int.MaxValue);
            gH_Document.AddObject(boolLightOn, false, int.MaxValue);
            gH_Document.AddObject(colGiColor, false, int.MaxValue);
            gH_Document.AddObject(boolReflOn, false, int.MaxValue);
            gH_Document.AddObject(numAngle, false, int.MaxValue);
            gH_Document.AddObject(uvwEnv, false, int.MaxValue);
            gH_Document.AddObject(uvwEnv2, false, int.MaxValue);
            gH_Document.AddObject(multitex, false, int.MaxValue);
            gH_Document.AddObject(combColor, false, int.MaxValue);
            gH_Document.AddObject(texBitmap, false, int.MaxValue);
            gH_Document.AddObject(combColor2, false, int.MaxValue);
            gH_Document.AddObject(colorLeft, false, int.MaxValue);

            gH_Document.AddObject(envLights, false, int.MaxValue);
            gH_Document.AddObject(lightDirect, false, int.MaxValue);

            gH_Document.AddObject(gH_Group, false, int.MaxValue);
            gH_Document.AddObject(gH_Group2, false, int.MaxValue);

            // Pivots only place objects on the cluster's inner canvas. Within each group the
            // hooks' vertical positions rise in the same order as the hook numbers.
            gH_ClusterInputHook.Attributes.Pivot = new PointF(230f, 240f);
            gH_ClusterInputHook3.Attributes.Pivot = new PointF(228f, 270f);
            gH_ClusterInputHook5.Attributes.Pivot = new PointF(229f, 302f);

            gH_ClusterInputHook7.Attributes.Pivot = new PointF(470f, 642f);
            gH_ClusterInputHook8.Attributes.Pivot = new PointF(779f, 708f);
            gH_ClusterInputHook9.Attributes.Pivot = new PointF(456f, 718f);
            gH_ClusterInputHook10.Attributes.Pivot = new PointF(444f, 749f);


            gH_ClusterHook3.Attributes.Pivot = new PointF(1320f, 583f);
            gH_ClusterHook5.Attributes.Pivot = new PointF(1320f, 625f);


            boolLightOn.Attributes.Pivot = new PointF(662f, 252f);
            colGiColor.Attributes.Pivot = new PointF(856f, 317f);
            boolReflOn.Attributes.Pivot = new PointF(655f, 282f);
            numAngle.Attributes.Pivot = new PointF(610f, 706f);

            uvwEnv.Attributes.Pivot = new PointF(450f, 144f);
            uvwEnv2.Attributes.Pivot = new PointF(458f, 412f);
            multitex.Attributes.Pivot = new PointF(645f, 175f);
            combColor.Attributes.Pivot = new PointF(839f, 236f);
            texBitmap.Attributes.Pivot = new PointF(661f, 371f);
            combColor2.Attributes.Pivot = new PointF(835f, 391f);
            colorLeft.Attributes.Pivot = new PointF(725f, 716f);

            envLights.Attributes.Pivot = new PointF(1033f, 334f);
            lightDirect.Attributes.Pivot = new PointF(1009f, 731f);

            // Groups are purely visual and store member instance ids, so they can only be filled
            // once the objects exist. The alpha value of 150 out of 255 makes the group fill
            // translucent.
            gH_Group.NickName = "Environment";
            gH_Group.Colour = Color.FromArgb(150, 170, 135, 255);
            gH_Group.AddObject(gH_ClusterInputHook.InstanceGuid);
            gH_Group.AddObject(gH_ClusterInputHook3.InstanceGuid);
            gH_Group.AddObject(gH_ClusterInputHook5.InstanceGuid);


            gH_Group.AddObject(gH_ClusterHook5.InstanceGuid);
            gH_Group.AddObject(boolLightOn.InstanceGuid);
            gH_Group.AddObject(colGiColor.InstanceGuid);
            gH_Group.AddObject(boolReflOn.InstanceGuid);
            gH_Group.AddObject(uvwEnv.InstanceGuid);
            gH_Group.AddObject(uvwEnv2.InstanceGuid);
            gH_Group.AddObject(multitex.InstanceGuid);
            gH_Group.AddObject(combColor.InstanceGuid);
            gH_Group.AddObject(texBitmap.InstanceGuid);
            gH_Group.AddObject(combColor2.InstanceGuid);
            gH_Group.AddObject(envLights.InstanceGuid);

            // The Lighting group collects the light-side hooks, the angle parameter, colorLeft and
            // the directional light.
            gH_Group2.NickName = "Lighting";
            gH_Group2.Colour = Color.FromArgb(150, 233, 175, 20);
            gH_Group2.AddObject(gH_ClusterInputHook7.InstanceGuid);
            gH_Group2.AddObject(gH_ClusterInputHook8.InstanceGuid);
            gH_Group2.AddObject(gH_ClusterInputHook9.InstanceGuid);
            gH_Group2.AddObject(gH_ClusterInputHook10.InstanceGuid);
            gH_Group2.AddObject(gH_ClusterHook3.InstanceGuid);
            gH_Group2.AddObject(numAngle.InstanceGuid);
            gH_Group2.AddObject(colorLeft.InstanceGuid);
            gH_Group2.AddObject(lightDirect.InstanceGuid);

            boolLightOn.Name = Resource.RigSimple_GradientOn_Name;
            boolLightOn.NickName = Resource.RigSimple_GradientOn_Nickname;
            boolLightOn.Description = Resource.RigSimple_GradientOn_Description;
            boolLightOn.SetPersistentData(true);

            boolReflOn.Name = Resource.RigSimple_ReflectEnvOn_Name;
            boolReflOn.NickName = Resource.RigSimple_ReflectEnvOn_Nickname;
            boolReflOn.Description = Resource.RigSimple_ReflectEnvOn_Description;
            boolReflOn.SetPersistentData(true);

            numAngle.Name = Resource.RigSimple_LightAngle_Name;
            numAngle.NickName = Resource.RigSimple_LightAngle_Nickname;
            numAngle.Description = Resource.RigSimple_LightAngle_Description;
            numAngle.SetPersistentData(0);

            colGiColor.Name = Resource.RigSimple_GiColor_Name;
            colGiColor.NickName = Resource.RigSimple_GiColor_Nickname;
            colGiColor.Description = Resource.RigSimple_GiColor_Description;
            colGiColor.SetPersistentData(new Grasshopper.Kernel.Types.GH_Colour(Color.FromArgb(204, 229, 255)));

            (colorLeft.Params.Input[0] as IGH_ExpressionParameter).Expression = "cos(x*π/180)";
            (colorLeft.Params.Input[1] as IGH_ExpressionParameter).Expression = "sin(x*π/180)";
            (colorLeft.Params.Input[2] as GH_PersistentParam<GH_Number>).ClearAndSetPersistentData(1);

            (uvwEnv.Params.Input[0] as GH_PersistentParam<GH_Integer>).SetPersistentData(new int[] { 4 });
            (uvwEnv2.Params.Input[0] as GH_PersistentParam<GH_Integer>).SetPersistentData(new int[] { 2 });

            (texBitmap.Params.Input[0] as GH_PersistentParam<GH_Integer>).SetPersistentData(new int[] { 0 });
            (texBitmap.Params.Input[1] as GH_PersistentParam<VRayPathString>).SetPersistentData(VRayGlobal.LocateFile("maps\\BOX_6 (blured).hdr", out bool located, null));
            (texBitmap.Params.Input[2] as GH_PersistentParam<GH_Integer>).SetPersistentData(new int[] { 1 });

            (multitex.Params.Input[0] as GH_PersistentParam<GH_Integer>).SetPersistentData(new int[] { 0 });
            (multitex.Params.Input[1] as GH_PersistentParam<GH_Integer>).SetPersistentData(new int[] { 4 });

            (multitex.Params.Input[2] as GH_PersistentParam<GH_Colour>).ClearAndSetPersistentData(new Color[] { Color.FromArgb(25, 25, 25), Color.FromArgb(63, 63, 63) });
            (multitex.Params.Input[3] as GH_PersistentParam<GH_Number>).ClearAndSetPersistentData(new int[] { 0, 1 });


            (boolLightOn as GH_Param<GH_Boolean>).AddSource(gH_ClusterInputHook);
            (boolReflOn as GH_Param<GH_Boolean>).AddSource(gH_ClusterInputHook3);

            // Image chain: the second UVW generator maps the bitmap, and combColor2 receives the
            // bitmap as input 1 and the reflection switch as input 2.
            texBitmap.Params.Input[3].AddSource(uvwEnv2.Params.Output[0]);
            combColor2.Params.Input[1].AddSource(texBitmap.Params.Output[0]);
            combColor2.Params.Input[2].AddSource(boolReflOn);
            // Gradient chain: the first UVW generator maps the ramp, which runs between two dark
            // greys at positions 0 and 1. combColor takes the ramp as input 1 and the gradient
            // switch as input 2.
            multitex.Params.Input[4].AddSource(uvwEnv.Params.Output[0]);
            combColor.Params.Input[1].AddSource(multitex.Params.Output[0]);
            combColor.Params.Input[2].AddSource(boolLightOn);


            (numAngle as GH_Param<GH_Number>).AddSource(gH_ClusterInputHook9);

            // The angle arrives through hook 9 and goes to both expression inputs of colorLeft,
            // where the expressions read it as x.
            colorLeft.Params.Input[0].AddSource(numAngle);
            colorLeft.Params.Input[1].AddSource(numAngle);

            (colGiColor as GH_Param<GH_Colour>).AddSource(gH_ClusterInputHook5);

            // The environment takes the switched gradient in slot 0, the GI colour in slot 1 and
            // the switched image map in slot 2. Its output leaves through output hook 5.
            envLights.Params.Input[0].AddSource(combColor.Params.Output[0]);
            envLights.Params.Input[1].AddSource(colGiColor);
            envLights.Params.Input[2].AddSource(combColor2.Params.Output[0]);

            // The light takes its input 0 from hook 7, the angle-derived value from colorLeft in
            // input 1, hook 8 in input 3 and hook 10 in input 4. Input 2 is left unwired.
            lightDirect.Params.Input[0].AddSource(gH_ClusterInputHook7);
            lightDirect.Params.Input[1].AddSource(colorLeft.Params.Output[0]);
            lightDirect.Params.Input[3].AddSource(gH_ClusterInputHook8);
            lightDirect.Params.Input[4].AddSource(gH_ClusterInputHook10);


            (gH_ClusterHook3 as GH_Param<IGH_Goo>).AddSource(lightDirect.Params.Output[0]);
            (gH_ClusterHook5 as GH_Param<IGH_Goo>).AddSource(envLights.Params.Output[0]);


            // Custom names replace the default hook labels that users see on the outside of the
            // cluster.
            gH_ClusterInputHook7.CustomName = Resource.RigSimple_LightOn_Name;
            gH_ClusterInputHook7.CustomNickName = Resource.RigSimple_LightOn_Nickname;
            gH_ClusterInputHook7.CustomDescription = Resource.RigSimple_LightOn_Description;

            gH_ClusterInputHook8.CustomName = Resource.RigSimple_LightColor_Name;
            gH_ClusterInputHook8.CustomNickName = Resource.RigSimple_LightColor_Nickname;
            gH_ClusterInputHook8.CustomDescription = Resource.RigSimple_LightColor_Description;

            gH_ClusterInputHook10.CustomName = Resource.RigSimple_LightIntensity_Name;
            gH_ClusterInputHook10.CustomNickName = Resource.RigSimple_LightIntensity_Nickname;
            gH_ClusterInputHook10.CustomDescription = Resource.RigSimple_LightIntensity_Description;

            // Must run last, after all wiring and naming, because the cluster's outer parameters
            // are taken from the finished document.
            base.CreateFromDocument(gH_Document);
        }

        /// <summary>
        /// Saved definitions locate this cluster type by this id, so it has to stay fixed.
        /// </summary>
        public override Guid ComponentGuid => new Guid("75377EA6-1C61-4DDD-AED9-45B0EEF059BD");
        protected override System.Drawing.Bitmap Icon => Resource.LightRig_Simple;
        public override GH_Exposure Exposure => GH_Exposure.primary;
        /// <summary>
        /// The rig produces render settings rather than geometry, so baking is switched off.
        /// </summary>
        public override bool IsBakeCapable => false;
    }

    #endregion

    #region SUN & SKY RIG

    /// <summary>
    /// Cluster that exposes the eight sun inputs directly, together with two outputs: the sun
    /// itself and a sky-based environment.
    /// </summary>
    public class VRayLightRigSunSystemCluster : GH_Cluster
    {
        public VRayLightRigSunSystemCluster()
        {
            Name = Resource.RigSun_Name;
            NickName = Resource.RigSun_Nickname;
            Description = Resource.RigSun_Description;
            Category = "V-Ray";
            SubCategory = "Lighting";

            // The sun drives the sky texture, and the sky texture drives the environment.
            VRayLightSunComponent lightSun = new VRayLightSunComponent();
            VRayTexSkyComponent texSky = new VRayTexSkyComponent();
            VRayEnvironmentComponent environment = new VRayEnvironmentComponent();

            // One hook for each sun input, 0 to 7, in the same numeric order as the variables.
            GH_ClusterInputHook gH_ClusterInputHook = new GH_ClusterInputHook();
            GH_ClusterInputHook gH_ClusterInputHook3 = new GH_ClusterInputHook();
            GH_ClusterInputHook gH_ClusterInputHook5 = new GH_ClusterInputHook();
            GH_ClusterInputHook gH_ClusterInputHook7 = new GH_ClusterInputHook();
            GH_ClusterInputHook gH_ClusterInputHook8 = new GH_ClusterInputHook();
            GH_ClusterInputHook gH_ClusterInputHook9 = new GH_ClusterInputHook();
            GH_ClusterInputHook gH_ClusterInputHook10 = new GH_ClusterInputHook();
            GH_ClusterInputHook gH_ClusterInputHook11 = new GH_ClusterInputHook();
            
            GH_ClusterHook gH_ClusterHook3 = new GH_ClusterOutputHook();
            GH_ClusterHook gH_ClusterHook5 = new GH_ClusterOutputHook();

            // As in the simple rig, the objects are added first and appended at the end without an
            // update on each add.
            GH_Document gH_Document = new GH_Document();
            gH_Document.AddObject(gH_ClusterInputHook, false, int.MaxValue);
            gH_Document.AddObject(gH_ClusterInputHook3, false, int.MaxValue);
            gH_Document.AddObject(gH_ClusterInputHook5, false, int.MaxValue);
            gH_Document.AddObject(gH_ClusterInputHook7, false, int.MaxValue);
            gH_Document.AddObject(gH_ClusterInputHook8, false, int.MaxValue);
            gH_Document.AddObject(gH_ClusterInputHook9, false, int.MaxValue);
            gH_Document.AddObject(gH_ClusterInputHook10, false, int.MaxValue);
            gH_Document.AddObject(gH_ClusterInputHook11, false, int.MaxValue);
            gH_Document.AddObject(gH_ClusterHook3, false, int.MaxValue);
            gH_Document.AddObject(gH_ClusterHook5, false, int.MaxValue);
            
            gH_Document.AddObject(lightSun, false, int.MaxValue);
            gH_Document.AddObject(texSky, false, int.MaxValue);
            gH_Document.AddObject(environment, false, int.MaxValue);

            // The Y values rise with the hook number, so the hooks are laid out top to bottom in
            // the same order as the sun inputs they feed.
            gH_ClusterInputHook.Attributes.Pivot = new PointF(68f, 16f);
            gH_ClusterInputHook3.Attributes.Pivot = new PointF(55f, 51f);
            gH_ClusterInputHook5.Attributes.Pivot = new PointF(63f, 88f);
            gH_ClusterInputHook7.Attributes.Pivot = new PointF(53f, 124f);
            gH_ClusterInputHook8.Attributes.Pivot = new PointF(41f, 161f);
            gH_ClusterInputHook9.Attributes.Pivot = new PointF(28f, 198f);
            gH_ClusterInputHook10.Attributes.Pivot = new PointF(19f, 234f);
            gH_ClusterInputHook11.Attributes.Pivot = new PointF(14f, 271f);

            gH_ClusterHook3.Attributes.Pivot = new PointF(451f, 119f);
            gH_ClusterHook5.Attributes.Pivot = new PointF(747f, 179f);            


            lightSun.Attributes.Pivot = new PointF(282f, 158f);
            texSky.Attributes.Pivot = new PointF(454f, 182f);
            environment.Attributes.Pivot = new PointF(662f, 191f);
            
            // Each hook maps one to one onto the sun input with the same position in this list.
            lightSun.Params.Input[0].AddSource(gH_ClusterInputHook);
            lightSun.Params.Input[1].AddSource(gH_ClusterInputHook3);
            lightSun.Params.Input[2].AddSource(gH_ClusterInputHook5);
            lightSun.Params.Input[3].AddSource(gH_ClusterInputHook7);
            lightSun.Params.Input[4].AddSource(gH_ClusterInputHook8);
            lightSun.Params.Input[5].AddSource(gH_ClusterInputHook9);
            lightSun.Params.Input[6].AddSource(gH_ClusterInputHook10);
            lightSun.Params.Input[7].AddSource(gH_ClusterInputHook11);
            // The sky texture takes the sun's output as its input 0, so sky and sun stay in step.
            texSky.Params.Input[0].AddSource(lightSun.Params.Output[0]);

            // The same sky output fills all four environment slots, so every slot uses one sky.
            environment.Params.Input[0].AddSource(texSky.Params.Output[0]);
            environment.Params.Input[1].AddSource(texSky.Params.Output[0]);
            environment.Params.Input[2].AddSource(texSky.Params.Output[0]);
            environment.Params.Input[3].AddSource(texSky.Params.Output[0]);

            (gH_ClusterHook3 as GH_Param<IGH_Goo>).AddSource(lightSun.Params.Output[0]);
            (gH_ClusterHook5 as GH_Param<IGH_Goo>).AddSource(environment.Params.Output[0]);

            // Builds the cluster's outer parameters from the finished inner document; every link
            // above must already exist at this point.
            base.CreateFromDocument(gH_Document);
        }

        /// <summary>
        /// Adds the document-sun item after the base menu items.
        /// </summary>
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);

            // True only when at least one of the cluster's inputs 1 and 2 has no wire, an active
            // Rhino document exists and its sun is enabled. The pattern match fails when ActiveDoc
            // is null, so the item is disabled without a document. If both inputs are wired, the
            // item is also disabled.
            bool canApplyDocsSun = (Params.Input[1].SourceCount == 0 || Params.Input[2].SourceCount == 0)
                && RhinoDoc.ActiveDoc is RhinoDoc rhinoDoc
                && rhinoDoc.Lights.Sun.Enabled;

            // Arguments in order: the label, the click handler, the icon, the enabled state from
            // the check above, and false for the checked state.
            Menu_AppendItem(menu, Resource.LightSun_Menu_FromDocSun, OnDocSun, Resource.Sun_Document, canApplyDocsSun, false);
        }

        /// <summary>
        /// Menu handler that copies the active document's sun into the cluster's point inputs.
        /// </summary>
        private void OnDocSun(object sender, EventArgs ea)
        {
            // The as casts give null when an input is not a Param_Point. The solution is expired
            // and recomputed only when SetDocSun reports true.
            if (VRayLightSunComponent.SetDocSun(Params.Input[1] as Param_Point, Params.Input[2] as Param_Point))
                ExpireSolution(true);
        }

        /// <summary>
        /// Saved definitions locate this cluster type by this id, so it must not change.
        /// </summary>
        public override Guid ComponentGuid => new Guid("CF709E02-FCEC-4A65-AF46-096ED8DF3C29");
        protected override System.Drawing.Bitmap Icon => Resource.LightRig_SunAndSky;
        public override GH_Exposure Exposure => GH_Exposure.primary;
        public override bool IsBakeCapable => false;
    }

    #endregion
}
