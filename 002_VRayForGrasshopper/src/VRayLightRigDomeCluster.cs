/*
 * Builds a ready-made dome light rig as one cluster node. The constructor assembles a private
 * GH_Document of components, parameters and cluster hooks, positions them, wires them, fills in
 * defaults and finally hands the document to CreateFromDocument. Data flows from an environment
 * UVW generator through a bitmap texture into both a dome light and a colour combiner. The
 * combiner's other input is the first output of VRayExplicitDomeRig, which is fed by a boolean and
 * a number parameter, and the combiner's result drives an environment. The light and the
 * environment leave the cluster through two output hooks.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;

namespace VRayForGrasshopper
{
    /// <summary>
    /// The inner graph is fixed in the constructor, so every instance rebuilds the same document
    /// from scratch.
    /// </summary>
    public class VRayLightRigDomeCluster : GH_Cluster
    {
        public VRayLightRigDomeCluster()
        {
            Name = Resource.RigDome_Name;
            NickName = Resource.RigDome_Nickname;
            Description = Resource.RigDome_Description;
            Category = "V-Ray";
            SubCategory = "Lighting";

            // VRayExplicitDomeRig is obtained from the component server by GUID rather than
            // constructed here. The as cast gives null when the emitted object is not an
            // IGH_Component, and every later use of it assumes it is not null.
            var VRayExplicitDomeRig = Grasshopper.Instances.ComponentServer.EmitObject(new Guid("ce46b74e-00c9-43c4-805a-193b69ea4a11")) as IGH_Component;

            var numberParam = new Grasshopper.Kernel.Parameters.Param_Number();
            var booleanParam = new Grasshopper.Kernel.Parameters.Param_Boolean();

            var gradientComp = new VRayUVWGenEnvironmentComponent();
            var textureComp = new VRayTexBitmapComponent();
            var combineComp = new VRayTexCombineColorComponent();
            var lightComp = new VRayLightDomeComponent();
            var envComp = new VRayEnvironmentComponent();

            // These seven hooks become the cluster's inputs. Five feed component inputs directly,
            // while lightOn and bgIntensity pass through booleanParam and numberParam, which hold
            // the default values set below.
            var visible = new GH_ClusterInputHook();
            var lightOn = new GH_ClusterInputHook();
            var texFilePath = new GH_ClusterInputHook();
            var sampleSubdivs = new GH_ClusterInputHook();
            var lightTimesSamples = new GH_ClusterInputHook();
            var gradRotation = new GH_ClusterInputHook();
            var bgIntensity = new GH_ClusterInputHook();

            // output0 carries the dome light and output1 carries the environment.
            var output0 = new GH_ClusterOutputHook();         
            var output1 = new GH_ClusterOutputHook();
            // Scratch document that holds every inner object. Passing false and int.MaxValue to
            // AddObject appends each object without asking for an update.
            var workNode = new GH_Document();

            workNode.AddObject(visible, false, int.MaxValue);
            workNode.AddObject(lightOn, false, int.MaxValue);
            workNode.AddObject(texFilePath, false, int.MaxValue);
            workNode.AddObject(sampleSubdivs, false, int.MaxValue);
            workNode.AddObject(lightTimesSamples, false, int.MaxValue);
            workNode.AddObject(gradRotation, false, int.MaxValue);
            workNode.AddObject(bgIntensity, false, int.MaxValue);
            workNode.AddObject(output0, false, int.MaxValue);
            workNode.AddObject(output1, false, int.MaxValue);
            workNode.AddObject(VRayExplicitDomeRig, false, int.MaxValue);
            workNode.AddObject(gradientComp, false, int.MaxValue);
            workNode.AddObject(textureComp, false, int.MaxValue);
            workNode.AddObject(combineComp, false, int.MaxValue);
            workNode.AddObject(lightComp, false, int.MaxValue);
            workNode.AddObject(envComp, false, int.MaxValue);
            workNode.AddObject(booleanParam, false, int.MaxValue);
            workNode.AddObject(numberParam, false, int.MaxValue);

            // Layout ------------------------------------------
            visible.Attributes.Pivot = new PointF(653, 10);
            // Pivots are canvas coordinates that only set the layout seen when the cluster is
            // opened. They have no effect on the data flow.
            lightOn.Attributes.Pivot = new PointF(138, 28);
            sampleSubdivs.Attributes.Pivot = new PointF(654, 84);
            output0.Attributes.Pivot = new PointF(941, 70);
            output1.Attributes.Pivot = new PointF(941, 255);
            VRayExplicitDomeRig.Attributes.Pivot = new PointF(530, 227);
            gradientComp.Attributes.Pivot = new PointF(144, 226);
            textureComp.Attributes.Pivot = new PointF(479, 62);
            combineComp.Attributes.Pivot = new PointF(669, 227);
            lightComp.Attributes.Pivot = new PointF(837, 82);
            envComp.Attributes.Pivot = new PointF(855, 267);
            booleanParam.Attributes.Pivot = new PointF(437, 212);
            numberParam.Attributes.Pivot = new PointF(427, 248);

            bgIntensity.Attributes.Pivot = new PointF(276, 235);
            lightTimesSamples.Attributes.Pivot = new PointF(669, 119);
            gradRotation.Attributes.Pivot = new PointF(-50, 154);
            texFilePath.Attributes.Pivot = new PointF(277, 40);
            // Names -------------------------------------------
            booleanParam.Name = Resource.RigDome_Visible_Name;
            booleanParam.NickName = Resource.RigDome_Visible_Nickname;
            booleanParam.Description = Resource.RigDome_Visible_Description;

            numberParam.Name = Resource.RigDome_BgIntensity_Name;
            numberParam.NickName = Resource.RigDome_BgIntensity_Nickname;
            numberParam.Description = Resource.RigDome_BgIntensity_Description;

            visible.CustomName = Resource.RigDome_LightOn_Name;
            visible.CustomNickName = Resource.RigDome_LightOn_Nickname;
            visible.CustomDescription = Resource.RigDome_LightOn_Description;

            gradRotation.CustomName = Resource.RigDome_Rotation_Name;
            gradRotation.CustomNickName = Resource.RigDome_Rotation_Nickname;
            gradRotation.CustomDescription = Resource.RigDome_Rotation_Description;

            // Internal source and sinks -----------------------
            booleanParam.AddSource(lightOn);
            numberParam.AddSource(bgIntensity);
            gradientComp.Params.Input[1].AddSource(gradRotation);
            textureComp.Params.Input[1].AddSource(texFilePath);
            textureComp.Params.Input[3].AddSource(gradientComp.Params.Output[0]);
            lightComp.Params.Input[0].AddSource(visible);
            lightComp.Params.Input[2].AddSource(textureComp.Params.Output[0]);
            lightComp.Params.Input[3].AddSource(sampleSubdivs);
            lightComp.Params.Input[4].AddSource(lightTimesSamples);                                    
            VRayExplicitDomeRig.Params.Input[0].AddSource(booleanParam);
            VRayExplicitDomeRig.Params.Input[1].AddSource(numberParam);
            combineComp.Params.Input[1].AddSource(textureComp.Params.Output[0]);
            combineComp.Params.Input[2].AddSource(VRayExplicitDomeRig.Params.Output[0]);
            envComp.Params.Input[0].AddSource(combineComp.Params.Output[0]);
            output0.AddSource(lightComp.Params.Output[0]);
            output1.AddSource(envComp.Params.Output[0]);

            // Default values ----------------------------------

            booleanParam.SetPersistentData(true);
            // With these values, the rig starts with the boolean set to true and the background
            // intensity set to 1.
            numberParam.SetPersistentData(1);

            (gradientComp.Params.Input[0] as GH_PersistentParam<GH_Integer>
                ).SetPersistentData(2);

            (textureComp.Params.Input[0] as GH_PersistentParam<GH_Integer>
                ).SetPersistentData(0);
            (textureComp.Params.Input[1] as GH_PersistentParam<VRayPathString>
                ).SetPersistentData(VRayGlobal.LocateFile("maps\\Road_A.hdr", out _, null));
            (textureComp.Params.Input[2] as GH_PersistentParam<GH_Integer>
                ).SetPersistentData(1);

            // lightComp input 1 goes through VRayGlobal.ClearAndSetPersistentData instead of the
            // direct SetPersistentData call used for the other inputs.
            VRayGlobal.ClearAndSetPersistentData<GH_Boolean>(lightComp.Params.Input[1] as GH_PersistentParam<GH_Boolean>, true);
            (lightComp.Params.Input[4] as GH_PersistentParam<GH_Integer>
                ).SetPersistentData(0);
            (lightComp.Params.Input[5] as GH_PersistentParam<GH_Integer>
                ).SetPersistentData(1);

            // This step runs only after every object, link and default is in place, and it hands
            // the finished workNode to the cluster.
            CreateFromDocument(workNode);
        }     

        /// <summary>
        /// This fixed GUID identifies the node type, so it must stay stable for saved definitions
        /// to find it.
        /// </summary>
        public override Guid ComponentGuid => new Guid("58F3CFB5-3BCF-4902-A321-7B82AFE4D4CB");

        protected override Bitmap Icon => Resource.LightRig_Dome;

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        /// <summary>
        /// Baking is turned off for this node.
        /// </summary>
        public override bool IsBakeCapable => false;
    }
}
