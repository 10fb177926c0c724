/*
 * Loads an exported scene file as a placeable proxy and keeps a per-file cache of its bounding box
 * and an optional display mesh. SolveInstance reads the inputs into a VRayProxySceneGoo and makes
 * sure the resolved file has a cache entry. AfterSolveInstance drops entries that no output still
 * refers to. The PreviewType and PreviewFaceCount setters re-read every cached file whenever the
 * mesh detail they imply changes. Only PreviewType is saved with the document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using VRay;

namespace VRayForGrasshopper
{
    public class VRayProxySceneComponent : VRayComponent
    {
        /// <summary>
        /// Each value is the index of an input in the order RegisterInputParams adds them, and
        /// SolveInstance reads data by these indices, so the two must be changed together.
        /// </summary>
        public enum Inputs
        {
            File = 0,
            Lights = 1,
            Plane = 2,
            Scale = 3,
            Visible = 4
        }

        /// <summary>
        /// Saved as an int by Write and restored by Read, so reordering these members changes the
        /// meaning of stored documents.
        /// </summary>
        public enum PreviewTypes
        {
            PreviewFaces,
            AllFaces,
            BoundingBox,
            Point
        }

        public VRayProxySceneComponent()
            : base("ProxyScene", "Geometry", "9C7DE27F-1EFC-410E-8AAA-A1E7EC27CE2B", Resource.VRScene, GH_Exposure.secondary)
        {
        }

        /// <summary>
        /// Keyed by the resolved file name. It holds only files referenced by the last solution,
        /// and all entries are rebuilt together when the preview detail changes.
        /// </summary>
        private Dictionary<string, FileCache> sceneFileCache;
        private VRayDefaultFilePicker filePicker;
        private PreviewTypes previewType = PreviewTypes.PreviewFaces;
        private int previewFaceCount = 10000;

        #region Overrides

        /// <summary>
        /// Grasshopper's base PostConstructor registers the parameters, and RegisterInputParams
        /// needs filePicker, so both fields must be created before the base call.
        /// </summary>
        protected override void PostConstructor()
        {
            filePicker = new VRayDefaultFilePicker(FilePickerType.Open, Resource.FileTypeFilter_VRScene, false);
            sceneFileCache = new Dictionary<string, FileCache>();

            base.PostConstructor();
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // This goo has no owner and is used only as the source of the default input values,
            // keeping them the same as an unset output.
            var defaultParam = new VRayProxySceneGoo(null, 0);

            pManager.AddParameter(filePicker, Resource.ProxyScene_File_Name, Resource.ProxyScene_File_Nickname, Resource.ProxyScene_File_Description, GH_ParamAccess.item);
            pManager.AddBooleanParameter(Resource.ProxyScene_Lights_Name, Resource.ProxyScene_Lights_Nickname, Resource.ProxyScene_Lights_Description, GH_ParamAccess.item, defaultParam.lights);
            pManager.AddPlaneParameter(Resource.ProxyScene_Plane_Name, Resource.ProxyScene_Plane_Nickname, Resource.ProxyScene_Plane_Description, GH_ParamAccess.item, defaultParam.plane);
            pManager.AddNumberParameter(Resource.ProxyScene_Scale_Name, Resource.ProxyScene_Scale_Nickname, Resource.ProxyScene_Scale_Description, GH_ParamAccess.item, defaultParam.scale);
            pManager.AddBooleanParameter(Resource.VRayGeometry_Visible_Name, Resource.VRayGeometry_Visible_Nickname, Resource.VRayGeometry_Visible_Description, GH_ParamAccess.item, defaultParam.visible);

            base.RegisterInputParams(pManager);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(Resource.Proxy_VGeometry_Name, Resource.Proxy_VGeometry_Nickname, Resource.Proxy_VGeometry_Description, GH_ParamAccess.item);
        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            // Colours the text red while it is not a valid integer; the value is committed only on
            // Return.
            void ValidateFaceCount(Grasshopper.GUI.GH_MenuTextBox sender, string newText)
            {
                sender.TextBoxItem.ForeColor = Int32.TryParse(newText, out var i) ? System.Drawing.SystemColors.ControlText : System.Drawing.Color.Red;
            }

            base.AppendAdditionalMenuItems(menu);

            // Enabled only when the file input has no wired sources, because GetRhinoScene writes
            // the result into the persistent data.
            Menu_AppendItem(menu, Resource.ProxyScene_Menu_GetFromRhino, (o, e) => GetRhinoScene(), (Params.Input[0].SourceCount == 0));

            var previewMenu = Menu_AppendItem(menu, Resource.Menu_Preview);
            Menu_AppendItem(previewMenu.DropDown, Resource.ProxyScene_Menu_Preview_PreviewFaces, (o, e) => { PreviewType = PreviewTypes.PreviewFaces; }, true, PreviewType == PreviewTypes.PreviewFaces);
            // The face count box is editable only in PreviewFaces mode, the only mode that uses
            // the count.
            Menu_AppendTextItem(previewMenu.DropDown, previewFaceCount.ToString(), (sender, e) =>
            {
                if (e.KeyCode == Keys.Return)
                {
                    // A parsed value below 1 is clamped to 1 by the property setter.
                    if (Int32.TryParse(sender.Text, out int newValue))
                        PreviewFaceCount = newValue;
                }
            }, ValidateFaceCount, PreviewType == PreviewTypes.PreviewFaces, 150, true);
            Menu_AppendItem(previewMenu.DropDown, Resource.ProxyScene_Menu_Preview_AllFaces, (o, e) => { PreviewType = PreviewTypes.AllFaces; }, true, PreviewType == PreviewTypes.AllFaces);
            Menu_AppendItem(previewMenu.DropDown, Resource.Menu_Preview_BBox, (o, e) => { PreviewType = PreviewTypes.BoundingBox; }, true, PreviewType == PreviewTypes.BoundingBox);
            Menu_AppendItem(previewMenu.DropDown, Resource.Menu_Preview_Point, (o, e) => { PreviewType = PreviewTypes.Point; }, true, PreviewType == PreviewTypes.Point);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var output = new VRayProxySceneGoo(this, DA.Iteration);

            // An input with no data leaves the field at the default set by the goo constructor.
            DA.GetData((int)Inputs.File, ref output.file);
            DA.GetData((int)Inputs.Lights, ref output.lights);
            DA.GetData((int)Inputs.Plane, ref output.plane);
            DA.GetData((int)Inputs.Scale, ref output.scale);
            DA.GetData((int)Inputs.Visible, ref output.visible);

            // The name is resolved before it is used as the cache key, so the key matches the file
            // value that AfterSolveInstance later collects.
            VRayGlobal.ResolveInputFileName(ref output.file, this);

            UpdateSceneFile(output.file);

            DA.SetData(0, output);
            UpdateHashMatrix(output);
        }

        /// <summary>
        /// Example: the cache holds a.vrscene and b.vrscene, but the outputs now reference only
        /// a.vrscene, so the b.vrscene entry is removed.
        /// </summary>
        protected override void AfterSolveInstance()
        {
            var files = new List<string>();

            // collect all loaded files
            foreach (var goo in Params.Output[0].VolatileData.AllData(false))
            {
                if (goo.CastTo(out VRayProxySceneGoo proxySceneGoo) && proxySceneGoo != null)
                {
                    files.Add(proxySceneGoo.file);
                }
            }

            // remove unused files from cache
            foreach (var file in sceneFileCache.Keys.Except(files).ToArray())
                sceneFileCache.Remove(file);

            base.AfterSolveInstance();
        }

        /// <summary>
        /// Lights and Visible do not change the displayed geometry, so they do not expire the
        /// preview.
        /// </summary>
        protected override bool ShallExpirePreview()
        {
            return ChangedInputs.HasAny((int)Inputs.File, (int)Inputs.Plane, (int)Inputs.Scale);
        }

        #endregion

        #region proprties

        public PreviewTypes PreviewType
        {
            get => previewType;
            set
            {
                if (previewType == value)
                    return;

                previewType = value;

                // preview vertices data changed
                // must rebuild mesh cache
                if (value == PreviewTypes.PreviewFaces || value == PreviewTypes.AllFaces)
                {
                    foreach (var k in sceneFileCache.Keys.ToArray())
                    {
                        sceneFileCache[k] = ReadSceneFile(k);
                    }
                }

                ExpirePreview(true);
            }
        }

        public int PreviewFaceCount
        {
            get => previewFaceCount;
            set
            {
                // Example: 0 or -5 becomes 1.
                value = Math.Max(1, value);
                if (previewFaceCount == value)
                    return;

                previewFaceCount = value;

                // preview vertices data changed
                // must rebuild mesh cache
                if (previewType == PreviewTypes.PreviewFaces)
                {
                    foreach (var k in sceneFileCache.Keys.ToArray())
                    {
                        sceneFileCache[k] = ReadSceneFile(k);
                    }
                    ExpirePreview(true);
                }
            }
        }

        #endregion

        #region methods
        /// <summary>
        /// Empty, with a null mesh and an empty box, is what callers get for files that are unknown
        /// or could not be read.
        /// </summary>
        public struct FileCache
        {
            public static FileCache Empty { get; } = new FileCache(null, BoundingBox.Empty);

            public FileCache(Mesh mesh, BoundingBox bb)
            {
                PreviewMesh = mesh;
                BoundingBox = bb;
            }

            public BoundingBox BoundingBox { get; private set; }
            public Mesh PreviewMesh { get; private set; }
        }

        public FileCache GetSceneFile(string fileName)
        {
            // Returns Empty for a file that was never loaded or has already been evicted.
            if (!sceneFileCache.TryGetValue(fileName, out var settings))
                return FileCache.Empty;
            return settings;
        }

        /// <summary>
        /// Reads the vrscene file
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns>Bounding box and preview mesh of the loaded scene objects, or an empty cache</returns>
        private FileCache ReadSceneFile(string fileName)
        {
            // In PreviewFaces mode the reader builds a reduced mesh driven by previewFaceCount and
            // the 1 to 64 face limits; in the other modes it reads full geometry.
            var settings = new VRay.ScenePreview.Settings();
            if (PreviewType == PreviewTypes.PreviewFaces)
            {
                settings.usePreview = true;
                settings.previewFacesCount = previewFaceCount;
                settings.maxPreviewFaces = 64;
                settings.minPreviewFaces = 1;
            }
            else
            {
                settings.usePreview = false;
            }

            VRay.ScenePreview scene;
            try
            {
                scene = new VRay.ScenePreview(fileName, settings);
            }
            catch (Exception)
            {
                // A file that cannot be read becomes a warning and an Empty entry, so one bad file
                // does not stop the solution.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, String.Format(Resource.Generic_Error_CantReadFile, fileName));

                return FileCache.Empty;
            }

            var bb = BoundingBox.Empty;
            var meshes = new List<Mesh>();
            foreach (var sceneObject in scene.GetObjects(VRay.ScenePreview.ObjectType.Mesh))
            {
                // The world bounding box is accumulated for every mesh object in every mode, so
                // the box and point previews always have one to use.
                bb.Union(sceneObject.GetWorldBoundingBox().ToRhino());

                if (PreviewType == PreviewTypes.AllFaces || PreviewType == PreviewTypes.PreviewFaces)
                {
                    var vertices = sceneObject.GetMeshVertices();
                    var faces = sceneObject.GetMeshFaces();

                    // An object that lacks vertices or faces adds only to the bounding box.
                    if (vertices != null && faces != null)
                    {
                        var m = VRayGlobal.MakeMesh(vertices, faces);
                        // Each mesh is moved into world space with its own transform before it is
                        // merged, so the combined mesh matches the bounding box.
                        m.Transform(sceneObject.GetTransform().ToRhino());
                        meshes.Add(m);
                    }
                }
            }

            // Stays null when no object produced a mesh, including in BoundingBox and Point modes.
            Mesh mesh = null;
            if (meshes.Any())
            {
                mesh = new Mesh();
                mesh.Append(meshes);
                mesh.RebuildNormals();
            }

            return new FileCache(mesh, bb);
        }

        private void UpdateSceneFile(string fileName)
        {
            if (String.IsNullOrEmpty(fileName))
                return;

            // An existing entry is reused as it is, so a file is read once for as long as it stays
            // in the cache.
            if (!sceneFileCache.TryGetValue(fileName, out var settings))
                settings = ReadSceneFile(fileName);
            sceneFileCache[fileName] = settings;
        }

        private void GetRhinoScene()
        {
            // A random temporary name with the .vrscene extension, so each export writes to a new
            // file.
            string filename = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.ChangeExtension(System.IO.Path.GetRandomFileName(), ".vrscene"));

            // The export counts as failed if the script reports failure or if no file exists
            // afterwards.
            if (!RhinoApp.RunScript("-_vrayExportVRScene \"" + filename + "\"", true) || !System.IO.File.Exists(filename))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Could not export a vrscene");
                return;
            }

            // only update the persistent store if the input has no sources
            var input = Params.Input[(int)Inputs.File] as GH_PersistentParam<VRayPathString>;
            // When the input is wired the exported file is not used, but the solution is still
            // expired.
            if (input.SourceCount == 0)
            {
                input.VolatileData.Clear();
                VRayGlobal.ClearAndSetPersistentData(input, filename);
            }


            ExpireSolution(true);
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            base.Write(writer);
            // Read restores this under the same key.
            writer.SetInt32("PreviewType", (int)PreviewType);
            return true;
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            base.Read(reader);
            // Goes through the setter, so a change of mode may re-read cached files and expire the
            // preview.
            PreviewType = (PreviewTypes)reader.GetInt32("PreviewType");
            return true;
        }
        #endregion
    }
}
