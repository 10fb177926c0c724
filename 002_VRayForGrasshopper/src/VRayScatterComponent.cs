/*
 * Builds the Grasshopper component that collects scatter settings into a VRayScatterGoo and
 * outputs it, and keeps the canvas preview settings. SolveInstance makes a new goo for each
 * iteration and copies each input into its fields by the Inputs index. When no Scattering input
 * arrives, it puts in a shared default surface scattering, then outputs the goo and calls
 * UpdateHashMatrix on it. Input defaults come from a throwaway goo, so an unconnected input and a
 * new goo agree. Preview type, count multiplier and the adaptive flag are component state: the
 * context menu edits them, Write saves them and Read restores them, and changes expire the
 * preview.
 */
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using System;
using System.Linq;
using System.Windows.Forms;

namespace VRayForGrasshopper
{
    public class VRayScatterComponent : VRayComponent
    {
        /// <summary>
        /// Indices of the inputs in the order RegisterInputParams adds them. SolveInstance casts
        /// these to int to read each input, so inserting, removing or reordering a parameter there
        /// needs the same change here, or values land in the wrong goo fields.
        /// </summary>
        public enum Inputs
        {
            Targets = 0,
            Models,
            ModelsOrigin,
            ModelFrequencies,
            Scattering,
            MaxCount,
            Seed,
            AvoidCollisions,
            CollisionSpacing,
            RandomTranslation,
            TranslationStep,
            RandomRotation,
            RotationStep,
            NormalAlighnment,
            RandomScale,
            ScaleStep,
            AreaModifiers,
            CamClipOn,
            CamClipExtendView,
            CamClipThreshold
        }

        /// <summary>
        /// Values follow the order of the option strings given to the model origin picker, so 0
        /// selects the first listed option, BottomCenter. Both lists must stay aligned.
        /// </summary>
        public enum OriginMode
        {
            BottomCenter  = 0,
            VolumeCenter  = 1,
            Origin        = 2
        };

        /// <summary>
        /// The context menu offers only Full, BoundingBoxes and Points, so None can arrive only
        /// through Read as a stored integer.
        /// </summary>
        public enum PreviewTypes
        {
            None,
            Full,
            BoundingBoxes,
            Points
        };

        /// <summary>
        /// Built once and shared by every instance of this component. SolveInstance hands the same
        /// scattering object to each goo that lacks a Scattering input, so changing that object
        /// affects all of them.
        /// </summary>
        static readonly VRayMaterialSimpleGoo defaultMaterial = MakeDefaultMaterial();
        static readonly VRayScatteringGoo     defaultScattering = MakeDefaultScattering();

        /// <summary>
        /// RegisterInputParams passes this picker to AddParameter as the ModelsOrigin input, so it
        /// must exist before parameters are registered.
        /// </summary>
        private VRayOptionPicker<GH_Integer> modelOriginPicker;
        /// <summary>
        /// Preview count multiplier, starting at 1; the PreviewMultiplier setter only accepts
        /// values in 0..1.
        /// </summary>
        private float                        previewMult          = 1;
        private PreviewTypes                 previewType          = PreviewTypes.BoundingBoxes;

        public VRayScatterComponent() 
            : base("Scatter", "Scatter", "498FC00B-D88E-4D2E-9E35-AF680D8434DA", Resource.Scatter, GH_Exposure.primary)
        {
        }

        /// <summary>
        /// Grasshopper's base PostConstructor registers the parameters, so the picker is built
        /// first; otherwise RegisterInputParams would receive a null picker.
        /// </summary>
        protected override void PostConstructor()
        { 
            // Goo with no owner, read only for its default modelsOrigin, so the picker starts at
            // the value a new goo holds.
            VRayScatterGoo tempScatterGoo = new VRayScatterGoo(null, 0);

            modelOriginPicker = new VRayOptionPicker<GH_Integer>(
                new string[] {
                    Resource.Scatter_Option_Origin_BottomCenter,
                    Resource.Scatter_Option_Origin_VolumeCenter,
                    Resource.Scatter_Option_Origin_Origin
                },

                tempScatterGoo.modelsOrigin
            );

            base.PostConstructor();
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Throwaway goo whose field values serve as parameter defaults, so an unconnected
            // input equals what the new goo in SolveInstance already holds.
            VRayScatterGoo tempScatterGoo = new VRayScatterGoo(null, 0);

            pManager.AddGenericParameter(Resource.Scatter_Targets_Name,
                                         Resource.Scatter_Targets_Nickname,
                                         Resource.Scatter_Targets_Description,
                                         GH_ParamAccess.list);

            pManager.AddGenericParameter(Resource.Scatter_Models_Name,
                                         Resource.Scatter_Models_Nickname,
                                         Resource.Scatter_Models_Description,
                                         GH_ParamAccess.list);
            
            // The picker's selected option arrives as an integer that SolveInstance reads into
            // modelsOrigin.
            pManager.AddParameter(modelOriginPicker,
                                  Resource.Scatter_ModelOrigin_Name,
                                  Resource.Scatter_ModelOrigin_Nickname,
                                  Resource.Scatter_ModelOrigin_Description,
                                  GH_ParamAccess.item);
            
            pManager.AddNumberParameter(Resource.Scatter_ModelWeights_Name,
                                        Resource.Scatter_ModelWeights_Nickname,
                                        Resource.Scatter_ModelWeights_Description,
                                        GH_ParamAccess.list);

            // Registered without a default; SolveInstance substitutes DefaultScattering when
            // nothing arrives here.
            pManager.AddGenericParameter(Resource.Scatter_Scattering_Name,
                                         Resource.Scatter_Scattering_Nickname,
                                         Resource.Scatter_Scattering_Description,
                                         GH_ParamAccess.item);

            pManager.AddIntegerParameter(Resource.Scatter_InstanceCountLimit_Name,
                                         Resource.Scatter_InstanceCountLimit_Nickname,
                                         Resource.Scatter_InstanceCountLimit_Description,
                                         GH_ParamAccess.item,
                                         tempScatterGoo.instanceCountLimit);

            pManager.AddIntegerParameter(Resource.Scatter_Seed_Name,
                                         Resource.Scatter_Seed_Nickname,
                                         Resource.Scatter_Seed_Description,
                                         GH_ParamAccess.item,
                                         tempScatterGoo.seed);

            pManager.AddBooleanParameter(Resource.Scatter_AvoidCollisions_Name,
                                         Resource.Scatter_AvoidCollisions_Nickname,
                                         Resource.Scatter_AvoidCollisions_Description,
                                         GH_ParamAccess.item,
                                         tempScatterGoo.avoidCollisions);

            pManager.AddNumberParameter(Resource.Scatter_CollisionsSpaicing_Name,
                                        Resource.Scatter_CollisionsSpaicing_Nickname,
                                        Resource.Scatter_CollisionsSpaicing_Description,
                                        GH_ParamAccess.item,
                                        tempScatterGoo.avoidCollisionsSpacing);

            // Three-axis interval input built by AddInterval3DParameter, seeded with the goo's own
            // default.
            AddInterval3DParameter(pManager,
                                   Resource.Scatter_RandomTranslation_Name,
                                   Resource.Scatter_RandomTranslation_Nickname,
                                   Resource.Scatter_RandomTranslation_Description,
                                   GH_ParamAccess.item,
                                   tempScatterGoo.randomTranslation);

            pManager.AddNumberParameter(Resource.Scatter_TranslationStep_Name,
                                        Resource.Scatter_TranslationStep_Nickname,
                                        Resource.Scatter_TranslationStep_Description,
                                        GH_ParamAccess.item,
                                        tempScatterGoo.translationStep);
            
            AddInterval3DParameter(pManager,
                                   Resource.Scatter_RandomRotation_Name,
                                   Resource.Scatter_RandomRotation_Nickname,
                                   Resource.Scatter_RandomRotation_Description,
                                   GH_ParamAccess.item,
                                   tempScatterGoo.randomRotation);

            pManager.AddNumberParameter(Resource.Scatter_RotationStep_Name,
                                        Resource.Scatter_RotationStep_Nickname,
                                        Resource.Scatter_RotationStep_Description,
                                        GH_ParamAccess.item,
                                        tempScatterGoo.rotationStep);

            pManager.AddNumberParameter(Resource.Scatter_NormalAlignment_Name,
                                        Resource.Scatter_NormalAlignment_Nickname,
                                        Resource.Scatter_NormalAlignment_Description,
                                        GH_ParamAccess.item,
                                        tempScatterGoo.normalAlignment);

            AddInterval3DParameter(pManager,
                                   Resource.Scatter_RandomScale_Name,
                                   Resource.Scatter_RandomScale_Nickname,
                                   Resource.Scatter_RandomScale_Description,
                                   GH_ParamAccess.item,
                                   tempScatterGoo.randomScale);

            pManager.AddNumberParameter(Resource.Scatter_ScaleStep_Name,
                                        Resource.Scatter_ScaleStep_Nickname,
                                        Resource.Scatter_ScaleStep_Description,
                                        GH_ParamAccess.item,
                                        tempScatterGoo.scaleStep);

            pManager.AddGenericParameter(Resource.Scatter_AreaModifiers_Name,
                                         Resource.Scatter_AreaModifiers_Nickname,
                                         Resource.Scatter_AreaModifiers_Description,
                                         GH_ParamAccess.list);

            pManager.AddBooleanParameter(Resource.Scatter_CamClipOn_Name,
                                         Resource.Scatter_CamClipOn_Nickname,
                                         Resource.Scatter_CamClipOn_Description,
                                         GH_ParamAccess.item,
                                         tempScatterGoo.camClipOn);
         
            pManager.AddNumberParameter(Resource.Scatter_CamClipExtendView_Name,
                                        Resource.Scatter_CamClipExtendView_Nickname,
                                        Resource.Scatter_CamClipExtendView_Description,
                                        GH_ParamAccess.item,
                                        tempScatterGoo.camClipExtendView);

            // Unlike its neighbours, this input has no default value, so when it is unconnected
            // camClipThreshold keeps whatever the new goo set.
            pManager.AddIntervalParameter(Resource.Scatter_CamClipThreashold_Name,
                                          Resource.Scatter_CamClipThreashold_Nickname,
                                          Resource.Scatter_CamClipThreashold_Description,
                                          GH_ParamAccess.item);

            // The base inputs are added after CamClipThreshold, so their indices come after the
            // Inputs enum and never overlap it.
            base.RegisterInputParams(pManager);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Single output at index 0, which SolveInstance fills with the assembled goo.
            pManager.AddGenericParameter(Resource.Scatter_VGeometry_Name,
                                         Resource.Scatter_VGeometry_Nickname,
                                         Resource.Scatter_VGeometry_Description,
                                         GH_ParamAccess.item);
        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);

            // Submenu that groups the preview type choices, the count multiplier box and the
            // adaptive toggle. The last argument of each item checks the current choice.
            ToolStripMenuItem item = GH_Component.Menu_AppendItem(menu, Resource.Menu_Preview);


            // Each click assigns PreviewType, whose setter expires the preview only when the
            // choice actually changes.
            GH_Component.Menu_AppendItem(item.DropDown, Resource.Menu_Preview_Full, delegate { PreviewType = PreviewTypes.Full; }, true, PreviewType == PreviewTypes.Full);
            GH_Component.Menu_AppendItem(item.DropDown, Resource.Menu_Preview_BBoxes, delegate { PreviewType = PreviewTypes.BoundingBoxes; }, true, PreviewType == PreviewTypes.BoundingBoxes);
            GH_Component.Menu_AppendItem(item.DropDown, Resource.Menu_Preview_Points, delegate { PreviewType = PreviewTypes.Points; }, true, PreviewType == PreviewTypes.Points);
            GH_Component.Menu_AppendSeparator(item.DropDown);
            ToolStripMenuItem previewCount = GH_DocumentObject.Menu_AppendItem(item.DropDown, Resource.Scatter_Menu_CountMult);
            // Text box seeded with the current multiplier. OnPreviewMultChanged only recolours the
            // text while typing, and OnPreviewMultKeyDown applies the value on Return.
            GH_DocumentObject.Menu_AppendTextItem(previewCount.DropDown, PreviewMultiplier.ToString(), OnPreviewMultKeyDown, OnPreviewMultChanged, true);
            GH_Component.Menu_AppendItem(item.DropDown, Resource.Scatter_Menu_Preview_Adaptive, OnAdaptiveCount, true, AdaptiveCount);
        }

        protected override bool ShallExpirePreview()
        {
            return true;
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // A new goo for each iteration, tied to this component and the iteration index. Its
            // fields start at the same defaults the inputs were registered with.
            VRayScatterGoo scatterGoo = new VRayScatterGoo(this, DA.Iteration);

            // GetData and GetDataList leave the destination untouched when an input yields
            // nothing, so an unconnected optional input keeps the goo's default.
            DA.GetDataList((int)Inputs.Targets, scatterGoo.targets);

            DA.GetDataList((int)Inputs.Models, scatterGoo.models);
            DA.GetData    ((int)Inputs.ModelsOrigin, ref scatterGoo.modelsOrigin);
            DA.GetDataList((int)Inputs.ModelFrequencies, scatterGoo.modelFrequencies);
            DA.GetData    ((int)Inputs.Scattering, ref scatterGoo.scattering);
            DA.GetData    ((int)Inputs.MaxCount, ref scatterGoo.instanceCountLimit);
            DA.GetData    ((int)Inputs.Seed, ref scatterGoo.seed);
            DA.GetData    ((int)Inputs.AvoidCollisions, ref scatterGoo.avoidCollisions);

            DA.GetData    ((int)Inputs.CollisionSpacing,        ref scatterGoo.avoidCollisionsSpacing);
            DA.GetData    ((int)Inputs.RandomTranslation,       ref scatterGoo.randomTranslation);
            DA.GetData    ((int)Inputs.TranslationStep,         ref scatterGoo.translationStep);
            DA.GetData    ((int)Inputs.RandomRotation,          ref scatterGoo.randomRotation);
            DA.GetData    ((int)Inputs.RotationStep,            ref scatterGoo.rotationStep);
            DA.GetData    ((int)Inputs.NormalAlighnment,        ref scatterGoo.normalAlignment);
            DA.GetData    ((int)Inputs.RandomScale,             ref scatterGoo.randomScale);
            DA.GetData    ((int)Inputs.ScaleStep,               ref scatterGoo.scaleStep);

            DA.GetDataList((int)Inputs.AreaModifiers,           scatterGoo.areaModifiers);

            DA.GetData    ((int)Inputs.CamClipOn,               ref scatterGoo.camClipOn);
            DA.GetData    ((int)Inputs.CamClipExtendView,       ref scatterGoo.camClipExtendView);
            DA.GetData    ((int)Inputs.CamClipThreshold,        ref scatterGoo.camClipThreshold);

            // An unconnected Scattering input leaves null here. The shared default fills it, so
            // the output always carries a scattering.
            if (scatterGoo.scattering == null) {
                scatterGoo.scattering = DefaultScattering;
            }

            DA.SetData(0, scatterGoo);

            UpdateHashMatrix(scatterGoo);
        }
        
        
        /// <summary>
        /// Used only by the static initializer; the resulting material has no owning component and
        /// iteration 0.
        /// </summary>
        private static VRayMaterialSimpleGoo MakeDefaultMaterial()
        {
            VRayMaterialSimpleGoo material = new VRayMaterialSimpleGoo(null, 0);
            
            material.UseAsDefault(true);

            return material;
        }

        /// <summary>
        /// Returns a surface scattering goo with that class's defaults, such as 1000 instances, and
        /// no owning component. It backs DefaultScattering.
        /// </summary>
        private static VRayScatteringGoo MakeDefaultScattering()
        {
            VRayScatteringSurfaceGoo scattering = new VRayScatteringSurfaceGoo(null);

            scattering.UseAsDefault(true);

            return scattering;
        }

        /// <summary>
        /// Saves the three preview settings under keys that Read must use unchanged, and returns
        /// true whatever base.Write reports.
        /// </summary>
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            base.Write(writer);
            
            writer.SetSingle("PreviewMult", PreviewMultiplier);
            writer.SetBoolean("AdaptiveCount", AdaptiveCount);
            writer.SetInt32("PreviewType", (int)PreviewType);

            return true;
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            base.Read(reader);

            // Goes through the setter, so a stored multiplier outside 0..1 is dropped and the
            // current value stays, which is 1 on a new component.
            PreviewMultiplier   = reader.GetSingle("PreviewMult");
            // Assigns the auto property directly, so unlike the menu toggle this does not expire
            // the preview.
            AdaptiveCount       = reader.GetBoolean("AdaptiveCount");
            PreviewType         = (PreviewTypes)reader.GetInt32("PreviewType");

            return true;
        }

        /// <summary>
        /// Changing the type expires the preview so the canvas redraws in the new style. Assigning
        /// the current value does nothing.
        /// </summary>
        public PreviewTypes PreviewType
        {
            get => previewType;
            set
            {
                if (previewType != value)
                {
                    previewType = value;
                    ExpirePreview(true);
                }
            }
        }

        /// <summary>
        /// Accepts only values that differ from the current one and pass ValidatePreviewMult, such
        /// as 0.5. Values like 1.5 or NaN are ignored without notice, and the old value stays.
        /// </summary>
        public float PreviewMultiplier
        {
            get => previewMult;
            set
            {
                if (previewMult != value && ValidatePreviewMult(value))
                {
                    previewMult = value;
                    ExpirePreview(true);
                }
            }
        }

        /// <summary>
        /// Plain flag with no change handling of its own; OnAdaptiveCount expires the preview after
        /// flipping it.
        /// </summary>
        public bool AdaptiveCount
        {
            get;
            set;
        }

        private void OnPreviewMultKeyDown(GH_MenuTextBox sender, KeyEventArgs e)
        {
            // Parses with the current culture. Text that fails to parse, or a number outside 0..1
            // that the setter rejects, leaves the multiplier as it was.
            if (e.KeyCode == Keys.Return && float.TryParse(sender.Text, out float num))
            {
                PreviewMultiplier = num;
            }
        }

        private void OnAdaptiveCount(object sender, EventArgs ea)
        {
            AdaptiveCount = !AdaptiveCount;
            ExpirePreview(true);
        }

        /// <summary>
        /// Gives live feedback only: red for text that is not a number in 0..1, the normal window
        /// text colour otherwise. Nothing is applied until Return.
        /// </summary>
        private void OnPreviewMultChanged(GH_MenuTextBox sender, string newText)
        {
            if (!float.TryParse(newText, out float num) || !ValidatePreviewMult(num))
            {
                sender.TextBoxItem.ForeColor = System.Drawing.Color.Red;
            }
            else
            {
                sender.TextBoxItem.ForeColor = System.Drawing.SystemColors.WindowText;
            }
        }

        /// <summary>
        /// True exactly when clamping to 0..1 leaves the value unchanged. For example, 0.25 passes;
        /// 1.5 clamps to 1.0 and fails; -0.1 clamps to 0.0 and fails. NaN also fails, because
        /// Math.Max returns NaN and NaN never equals itself.
        /// </summary>
        private bool ValidatePreviewMult(float previewMult)
        {
            return Math.Min(Math.Max(0.0, previewMult), 1.0) == previewMult;
        }

        /// <summary>
        /// Static accessors for the shared instances; DefaultScattering is what SolveInstance
        /// substitutes for a missing Scattering input.
        /// </summary>
        public static VRayMaterialSimpleGoo DefaultMaterial => defaultMaterial;
        public static VRayScatteringGoo     DefaultScattering => defaultScattering;
    }
}
