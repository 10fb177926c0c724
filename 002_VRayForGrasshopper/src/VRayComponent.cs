/*
 * Forms the shared base for the renderer's canvas components: every input is made optional, the
 * name, nickname and description come from resource strings, and each solution records which
 * inputs and which iterations changed. BeforeSolveInstance clears the change sets and opens one
 * hash list per input. Subclasses append hashes through UpdateHashMatrix while solving.
 * AfterSolveInstance folds those lists into per-input and per-iteration fingerprints, diffs them
 * against the previous solution's, resizes the per-iteration preview cache and plugin name arrays
 * to RunCount, and may expire the preview, which refills that cache from the output goos. A
 * context menu can place toggles, swatches or file pickers beside unconnected inputs, and
 * subclasses can offer material export to a .vrmat file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;

using Rhino.Geometry;
using Rhino.Runtime;

using static VRayForGrasshopper.CosmosInterface;

using VRay.Plugins;
using System.Drawing;


namespace VRayForGrasshopper
{    
    /// <summary>
    /// Change tracking depends on the solve hooks running in order: BeforeSolveInstance, then
    /// per-iteration solving that feeds UpdateHashMatrix, then AfterSolveInstance.
    /// </summary>
    public abstract class VRayComponent : GH_Component
    {              
        #region Constructors and management of changed states

        protected VRayComponent(
            string resource,
            string category,
            string guid,
            System.Drawing.Bitmap icon = null,
            GH_Exposure exposure = GH_Exposure.primary
            ) :
            base(
                Resource.ResourceManager.GetString(resource + "_Name"),
                Resource.ResourceManager.GetString(resource + "_Nickname"),
                Resource.ResourceManager.GetString(resource + "_Description"),
                "V-Ray",
                category
            )
        {
            // new Guid throws FormatException for a malformed string, so a bad identifier fails
            // when the component is constructed; the value must stay fixed for saved documents to
            // find the component again.
            classGuid = new Guid(guid);
            this.icon = icon;
            this.exposure = exposure;
            // Both start empty; AfterSolveInstance resizes the preview objects and plugin names to
            // RunCount.
            previewData = new PreviewData();
            principalPluginNames = new string[0];
        }

        // The form the camera components call: name is the resource key, nickname the sub-category.
        protected VRayComponent(string name, string nickname, string guid, GH_Exposure exposure, System.Drawing.Bitmap iconImage) : this(name, nickname, guid, iconImage, exposure) { }

        public override bool IsBakeCapable
        {
            get { return false; }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager) {
            // Only parameters already added to the manager when this runs are made optional, so a
            // derived override has to register its inputs before calling the base method.
            int count = pManager.ParamCount;
            for (int i = 0; i < count; i++) {
                pManager[i].Optional = true;
            }
        }

        /// <summary>
        /// Registers no outputs; derived components add their own.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) { }

        private readonly Guid     classGuid;
        private readonly Bitmap   icon;
        private readonly GH_Exposure exposure;

        public override GH_Exposure Exposure
        {
            get { return exposure; }
        }

        public override Guid ComponentGuid
        {
            get { return classGuid; }
        }

        #endregion

        #region Scene hash data states

        /// <summary>
        /// Parameters changed during previous solving
        /// </summary>
        public RecordedChanges ChangedInputs { get; private set; }
        /// <summary>
        /// Holds iteration numbers, not output indices: AfterSolveInstance diffs one fingerprint
        /// per iteration, so an entry means that iteration's combined input hashes changed.
        /// </summary>
        public RecordedChanges ChangedOutputs { get; private set; }

        /// <summary>
        /// Force specified parameter(s) to update an interation(s) (debug only)
        /// </summary>
        public int[] ForcedChangeInputs { get; set; }

        /// <summary>
        /// Scene hash cache supporting mechanism
        /// </summary>
        /// <remarks>
        /// Order of values within an each of the vectors is design to match component iterations.
        /// It is needed to avoid ambiguity due to map-like iterations (e.g. set of animated iterations).
        /// </remarks>

        protected List<int>[] hashMatrix;
        /// <summary>
        /// One fingerprint per input across all iterations, kept between solutions for the next
        /// comparison; it is null before the first solve, which makes every input count as changed
        /// then.
        /// </summary>
        private   int[] inputHashes;
        /// <summary>
        /// One fingerprint per iteration across all inputs, likewise kept between solutions.
        /// </summary>
        private   int[] outputHashes;

        /// <summary>
        /// The matrix is sized from Params.Input.Count, so calling this at the start of every solve
        /// keeps it in step with inputs added or removed since the last one.
        /// </summary>
        public void ClearRecordedChanges() {
            ChangedInputs = new RecordedChanges();
            ChangedOutputs = new RecordedChanges();
            
            int nInputs = Params.Input.Count;
            hashMatrix = new List<int>[nInputs];
            for (int idx = 0; idx < nInputs; ++idx) {
                hashMatrix[idx] = new List<int>();
            }
        }

        protected override void BeforeSolveInstance()
        {  
            // Must run before any iteration calls UpdateHashMatrix, which indexes into the lists
            // created here.
            ClearRecordedChanges();
             
            base.BeforeSolveInstance();
        }

        protected override void AfterSolveInstance()
        {
            int nInputs     = Params.Input.Count;
            int nIterations = RunCount;

            // Fetching current states of hash vectors
            int[] inHashes  = inputHashes;
            // The fields are overwritten just below, and these saved references are what the diff
            // compares against.
            int[] outHashes = outputHashes;

            // Resize and clean up hash vectors to match potentially changed number of instance iterations
            inputHashes     = new int[nInputs];
            // Fresh zeroed accumulators: each input folds into one value and each iteration into
            // one value, so a solve with a different iteration count still diffs by position.
            outputHashes    = new int[nIterations];

            // The matrix is null once an earlier AfterSolveInstance consumed it with no
            // BeforeSolveInstance since; the method then stops here with zeroed fingerprints.
            if (hashMatrix == null) {
                return;
            }

            // Each hash feeds two accumulators, its input's and its iteration's; the shift
            // argument is 2, or 3 on iterations 0, 31, 62 and so on. With two inputs and two
            // iterations, input 0 folds h00 then h01, input 1 folds h10 then h11, while iteration
            // 0 folds h00 then h10 and iteration 1 folds h01 then h11.
            for (int index = 0; index < nInputs; ++index) {
                int iteration = 0;
                foreach (int hash in hashMatrix[index]) {
                    // Shift and wrap-around if needed to account for potential collisions (most likely with primitive objects or values) - updated since 7.10.0
                    inputHashes[index] = VRayGlobal.ShiftAndWrap(inputHashes[index], 2 + Convert.ToInt32(iteration % 31 == 0)) ^ hash;
                    // Indexed by position in the list, so each input's list must hold at most
                    // RunCount entries.
                    outputHashes[iteration] = VRayGlobal.ShiftAndWrap(outputHashes[iteration], 2 + Convert.ToInt32(iteration % 31 == 0)) ^ hash;
                    iteration++;
                }
            }

            // Released so that only a new BeforeSolveInstance provides the next matrix.
            hashMatrix = null;

            // With no previous arrays, as on the first solve, Diff marks every index as changed.
            ChangedInputs.Diff(inHashes, inputHashes);
            ChangedOutputs.Diff(outHashes, outputHashes);

            if (ForcedChangeInputs != null) {
                // Forced indices are added on top of the real differences and keep being applied
                // on every solve until the property is reset.
                ChangedInputs.UnionWith(ForcedChangeInputs);
            }

            // Refresh pre-cache data used for faster preview expiration
            if (previewData.Objects.Length != RunCount)
            {
                // Array.Resize keeps existing entries up to the new length and null-fills new
                // slots; it must happen before ExpirePreview below writes by iteration.
                Array.Resize(ref previewData.Objects, RunCount);
            }

            // Resize principal plugin names
            if (principalPluginNames.Length != RunCount)
            {
                // Same sizing for plugin names, which SetPrincipalPluginName and the goos'
                // PrincipalPluginName index by iteration.
                Array.Resize(ref principalPluginNames, RunCount);
            }

            base.AfterSolveInstance();

            // expire to avoid late redundant previews
            if (ShallExpirePreview()) {
                // Runs only in derived components that override ShallExpirePreview to return true.
                ExpirePreview(true);
            }
        }

        #endregion

        #region Preview management code

        /// <summary>
        /// Updates a concise cache to redraw only affected parts of the scene
        /// </summary>
        public override void ExpirePreview(bool redraw)
        {
            // Headless Bail-out Check 
            if (Instances.RunningHeadless) { return; }

            // Only the first output that yields any VRayGoo is scanned. Iterations at or beyond
            // RunCount are skipped because the cache holds exactly RunCount slots after a solve,
            // and a goo that does not override UpdatePreviewCache stores null for its iteration.
            if (redraw) {
                bool changed = false;
                // NOTE: always the first output should be the "definition" one
                foreach (IGH_Param output in Params.Output) {
                    foreach (IGH_Goo goo in output.VolatileData.AllData(true)) {
                        VRayGoo vrayGoo;                       
                        if (goo.CastTo(out vrayGoo) && vrayGoo.m_iteration < RunCount) {
                            previewData.Objects[vrayGoo.m_iteration] = vrayGoo.UpdatePreviewCache();
                            changed = true;
                        }
                    }

                    if (changed) {
                        break;
                    }
                }
            }

            base.ExpirePreview(redraw);
        }

        protected void SetMessage (string message = "", params object[] args) {
            // String.Format runs only when arguments are given, so a message containing braces is
            // shown as is when called without arguments; the refresh is skipped when no canvas is
            // active.
            Message = args.Length > 0 ? String.Format(message, args) : message;
            Instances.ActiveCanvas?.Refresh();
        }
        
        /// <summary>
        /// Returning false keeps AfterSolveInstance from expiring the preview; derived components
        /// opt in.
        /// </summary>
        protected virtual bool ShallExpirePreview() {
            return false;
        }

        public PreviewCache GetPreviewCache(int iteration) {
            // Valid only for iterations below the RunCount of the last solve; a slot stays null
            // until ExpirePreview fills it.
            return previewData.Objects[iteration];
        }
      
        #endregion

        #region Controls extraction

        /// <summary>
        /// The default becomes the parameter's persistent data, which the input uses whenever
        /// nothing is connected to it.
        /// </summary>
        protected static void AddAColorTexParameter(GH_InputParamManager manager, string name, string nickname, string description, GH_ParamAccess access, VRayAColorTexFileNameGoo @default) {
            VRayAColorTexFileNameParam param = new VRayAColorTexFileNameParam();
            param.SetPersistentData(@default);

            manager.AddParameter(param, name, nickname, description, access);
        }

        /// <summary>
        /// Wraps the default ID in a CosmosIDGoo before storing it as persistent data.
        /// </summary>
        protected static void AddCosmosIDParameter(GH_InputParamManager manager, string name, string nickname, string description, GH_ParamAccess access, ID @default) {
            CosmosIDParam param = new CosmosIDParam();
            param.SetPersistentData(new CosmosIDGoo(@default));

            manager.AddParameter(param, name, nickname, description, access);
        }

        /// <summary>
        /// Same pattern for a UVW interval default, wrapped in VRayUtilInterval3DGoo.
        /// </summary>
        protected static void AddInterval3DParameter(GH_InputParamManager manager, string name, string nickname, string description, GH_ParamAccess access, UVWInterval @default) {
            VRayUtilInterval3DParam param = new VRayUtilInterval3DParam();
            param.SetPersistentData(new VRayUtilInterval3DGoo(@default));

            manager.AddParameter(param, name, nickname, description, access);
        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu) {
            base.AppendAdditionalMenuItems(menu);
            
            // The menu item is enabled only if at least one unconnected input is of a kind that
            // can receive a control; otherwise it is shown disabled.
            bool hasInput = false;
            foreach (IGH_Param param in Params.Input) {
                if (param.SourceCount == 0) {
                    if (param is IExtractable || param is IExtractableEx || param is Param_Boolean || param is Param_Colour) {
                        hasInput = true;
                        break;
                    }
                }
            }

            Menu_AppendItem(menu, Resource.Component_Menu_ShowControls, OnShowControls, Resource.Controls, hasInput, false);
        }

        /// <summary>
        /// Inputs that already have a source are left untouched, so repeated clicks add controls
        /// only to inputs that are still free. Extractable parameters build their own control; the
        /// others get a toggle, a colour swatch or a file picker chosen by parameter type.
        /// </summary>
        private void OnShowControls(object sender, EventArgs e) {
            foreach (IGH_Param param in Params.Input) {
                if (param.SourceCount == 0) {
                    if (param is IExtractable) {
                        (param as IExtractable).ExtractParameter();
                    }
                    else {
                        // Brute-force search ...
                        IGH_Param gizmo = null;
                        if (param is Param_Boolean) {
                            Param_Boolean boolParam = param as Param_Boolean;
                            GH_Structure<GH_Boolean> value = null;
                            // Persistent data, the value set on the parameter itself, wins over
                            // volatile data; only the first item seeds the toggle, and an input
                            // holding neither gets no control.
                            if (boolParam.PersistentDataCount > 0) {
                                value = boolParam.PersistentData;
                            }
                            else if (boolParam.VolatileDataCount > 0) {
                                // The as cast yields null if the volatile data is not a boolean
                                // structure, which also leaves the input without a control.
                                value = boolParam.VolatileData as GH_Structure<GH_Boolean>;
                            }

                            if (value != null) {
                                gizmo = new GH_BooleanToggle {
                                    Value = value.get_DataItem(0).QC_Bool()
                                };
                            }
                        }
                        else if (param is Param_Colour) {
                            Param_Colour clrParam = param as Param_Colour;
                            GH_Structure<GH_Colour> value = null;
                            if (clrParam.PersistentDataCount > 0) {
                                value = clrParam.PersistentData;
                            }
                            else if (clrParam.VolatileDataCount > 0) {
                                value = clrParam.VolatileData as GH_Structure<GH_Colour>;
                            }

                            if (value != null) {
                                gizmo = new GH_ColourSwatch {
                                    SwatchColour = value.get_DataItem(0).QC_Col()
                                };
                            }
                        }
                        else if (param is VRayDefaultFilePicker) {
                            // File pickers receive the input parameter itself in their constructor
                            // instead of a seeded value.
                            gizmo = new VRayDefaultFilePicker(param as VRayDefaultFilePicker);
                        }
                        else if (param is VRayFilePicker<VRayPathString>) {
                            gizmo = new VRayFilePicker<VRayPathString>(param as VRayFilePicker<VRayPathString>);
                        }

                        if (gizmo != null) {
                            // Link
                            gizmo.Recipients.Add(param);
                            // The link is made in both directions, recipient on the control and
                            // source on the input, before the control joins the document.
                            param.Sources.Add(gizmo);
                            
                            // Index int.MaxValue places the control last in the document's object
                            // list. The move puts the control's right edge 50 units left of the
                            // input's pivot at the same height: a pivot at X 400 with a 120-wide
                            // control gives X 230.
                            if (OnPingDocument().AddObject(gizmo, true, int.MaxValue)) {
                                // Move
                                gizmo.Attributes.Pivot = new System.Drawing.PointF(
                                    param.Attributes.Pivot.X - gizmo.Attributes.Bounds.Width - 50,
                                    param.Attributes.Pivot.Y
                                );

                                // Update
                                gizmo.Attributes.ExpireLayout();
                                // Layout and display of both objects are expired so the new
                                // control and its wire are redrawn.
                                gizmo.OnDisplayExpired(true);
                                param.OnDisplayExpired(true);
                            }                            
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Menu handler for derived components that exports every material in the first output's
        /// data to the chosen file. Cancelling the dialog does nothing, and an empty first output
        /// is reported as an error on the component.
        /// </summary>
        protected void OnSaveAsVRMat(object sender, EventArgs ea) {
            using SaveFileDialog fileDialog = new SaveFileDialog {
                AddExtension = true,
                Filter = Resource.FileTypeFilter_VRMat,
                DefaultExt = ".vrmat",
                Title = String.Format(Resource.Component_Message_ExportingMaterials, RunCount),
            };

            if (fileDialog.ShowDialog() != DialogResult.OK) { return; }

            int volatileCount = Params.Output[0].VolatileDataCount;
            if (volatileCount == 0) {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, Resource.Compoment_Error_NoVolatileData);               
                return;
            }

            SetMessage(Resource.Generic_Message_Exporting);

            // Items are cast to VRayMaterialGoo and null entries are dropped, so the first output
            // must carry only materials.
            var components    = Params.Output[0].VolatileData.AllData(true).Cast<VRayMaterialGoo>().Where(n => n != null);
            var material      = components.ToArray();
            int exportedCount = VRayGlobal.SaveAsVRMat(material, fileDialog.FileName);
            
            SetMessage("");

            // Reports failures out of the total: 5 materials with 3 exported gives 2 and 5. The
            // component message was already cleared, so only the error remains.
            if (exportedCount < material.Length) {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, String.Format(Resource.Component_Error_VRMatExportFailed, material.Length - exportedCount, material.Length));
                OnDisplayExpired(true);
            }
        }

        #endregion

        
        #region Hashing support

        /// <summary>
        /// Appends one hash per source, the nth source going to the nth input's list, so
        /// EnumParamHashSources must yield sources in input order. Call it once per iteration, in
        /// iteration order, between BeforeSolveInstance and AfterSolveInstance.
        /// </summary>
        protected virtual void UpdateHashMatrix(VRayGoo goo) {
            int index = 0;
            foreach (object source in goo.EnumParamHashSources) {
                hashMatrix[index].Add(VRayGlobal.GetHashCodeFromObjects(source));
                ++index;
            }
        }

        #endregion

        #region Principal plugin management

        public void SetPrincipalPluginName(int iteration, string pluginName)
        {
            // The iteration must be below the RunCount of the last solve;
            // VRayGoo.PrincipalPluginName checks this and otherwise keeps the name in its own
            // field.
            principalPluginNames[iteration] = pluginName;
        }

        public string GetPrincipalPluginName(int iteration)
        {
            return principalPluginNames[iteration];
        }

        #endregion     

        #region Attributes overrides

        public override BoundingBox ClippingBox {
            get {
                // The viewport clipping box comes from the preview data, not from the output
                // geometry.
                return previewData.BoundingBox;
            }
        }

        protected override Bitmap Icon {
            get { return icon; }
        }

        protected PreviewData    previewData;
        /// <summary>
        /// Shared with derived components; both arrays are resized in AfterSolveInstance and read
        /// by iteration.
        /// </summary>
        protected string[]       principalPluginNames;

        #endregion
    }

    public class PreviewCache {
        /// <summary>
        /// Starts as BoundingBox.Empty until something fills it.
        /// </summary>
        public BoundingBox boundingBox = BoundingBox.Empty;
    }

    /// <summary>
    /// Set of changed indices, inputs or iterations depending on which tracker holds it.
    /// </summary>
    public class RecordedChanges : HashSet<int> {
        public bool HasAny(params IConvertible[] numbers) {
            // True if any given index is in the set, and false when no arguments are given. The
            // (int) cast unboxes each value, so a boxed long or double throws
            // InvalidCastException.
            return Array.Exists(numbers, (IConvertible n) => this.Contains((int)n));
        }

        public void Diff<T>(IEnumerable<T> source, IEnumerable<T> target) {
            Clear();

            // Expands the index set
            if (source == null) {
                // With no previous sequence, every target position counts as changed: a target of
                // four values gives {0, 1, 2, 3}.
                UnionWith(Enumerable.Range(0, target.Count()));
                return;
            }

            IEnumerator left  = source.GetEnumerator();
            IEnumerator right = target.GetEnumerator();
            int offset = 0;
            bool increment = true;
            // Walks the new sequence; once the old one runs out, increment stays false and every
            // remaining position is marked. Old [5, 7, 9] against new [5, 8, 9, 4] gives {1, 3}.
            // Old values past the new length are ignored, and Equals compares the boxed values by
            // value.
            while (right.MoveNext()) {
                if (increment) { increment = left.MoveNext(); }
                if (!increment || !left.Current.Equals(right.Current)) {
                    this.Add(offset);
                }
                ++offset;
            }
        }
    }
}
