/*
 * Builds a proxy-mesh geometry object for each solve iteration from a file, plane, scale, material
 * list and visibility flag, and reports how many materials the loaded file uses. Mesh files are
 * read once and shared through a static, path-keyed cache of weak references, so every instance of
 * the component reuses a file that is still alive and reloads it only after collection.
 * BeforeSolveInstance clears the per-solve material counts, SolveInstance fills them, and
 * AfterSolveInstance prunes dead cache entries and sets the message. The chosen preview mode is a
 * component setting that is saved with the document and restored when it is loaded.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using VRayForGrasshopper.Properties;
using VRay;
using Grasshopper.GUI;

namespace VRayForGrasshopper
{
    public class VRayProxyMeshComponent : VRayComponent
    {
        /// <summary>
        /// Shared by every instance of this component and keyed by the resolved file path; the weak
        /// references let loaded files be collected once nothing else holds them.
        /// </summary>
        private static readonly DictionaryEx<WeakReference<MeshFileCache>> meshFileCache = new DictionaryEx<WeakReference<MeshFileCache>>();

        VRayDefaultFilePicker filePicker;

        public VRayProxyMeshComponent() : base("ProxyMesh", "Geometry", "72E6E7F2-F12D-465D-8E2B-16429695B64D", Resource.VRMesh, GH_Exposure.secondary)
        { }

        public enum Inputs
        {
            File,
            Plane,
            Scale,
            Material,
            Visible
        }

        protected override void PostConstructor()
        {
            filePicker = new VRayDefaultFilePicker(FilePickerType.Open, Resource.FileTypeFilter_VRMesh, false);
            base.PostConstructor();
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Built with no owner, only to supply default plane, scale and visibility values that
            // match the geometry object's constructor.
            VRayProxyMeshGoo defaultGoo = new VRayProxyMeshGoo(null, 0);
            // Registration order must follow the Inputs enum and the indices read in
            // SolveInstance.
            pManager.AddParameter(filePicker, Resource.ProxyMesh_File_Name, Resource.ProxyMesh_File_Nickname, Resource.ProxyMesh_File_Description, GH_ParamAccess.item);
            pManager.AddPlaneParameter(Resource.Proxy_Plane_Name, Resource.Proxy_Plane_Nickname, Resource.Proxy_Plane_Description, GH_ParamAccess.item, defaultGoo.plane);
            pManager.AddNumberParameter(Resource.Proxy_Scale_Name, Resource.Proxy_Scale_Nickname, Resource.Proxy_Scale_Description, GH_ParamAccess.item, defaultGoo.scale);
            pManager.AddGenericParameter(Resource.ProxyMesh_Materials_Name, Resource.ProxyMesh_Materials_Nickname, Resource.ProxyMesh_Materials_Description, GH_ParamAccess.list);
            pManager.AddBooleanParameter(Resource.VRayGeometry_Visible_Name, Resource.VRayGeometry_Visible_Nickname, Resource.VRayGeometry_Visible_Description, GH_ParamAccess.item, defaultGoo.visible);
            base.RegisterInputParams(pManager);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(Resource.Proxy_VGeometry_Name, Resource.Proxy_VGeometry_Nickname, Resource.Proxy_VGeometry_Description, GH_ParamAccess.item);
        }

        public enum PreviewTypes
        {
            ProxyPreview,
            WholeMesh,
            BoundingBox,
            Point
        }

        public override void AppendAdditionalMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            var previewMenu = GH_DocumentObject.Menu_AppendItem(menu, Resource.Menu_Preview);
            GH_DocumentObject.Menu_AppendItem(previewMenu.DropDown, Resource.ProxyMesh_Menu_Preview_ProxyPreview, (o, e) =>
            {
                PreviewType = PreviewTypes.ProxyPreview;
            }, enabled: true, (PreviewType == PreviewTypes.ProxyPreview));
            GH_DocumentObject.Menu_AppendItem(previewMenu.DropDown, Resource.ProxyMesh_Menu_Preview_WholeMesh, (o, e) =>
            {
                PreviewType = PreviewTypes.WholeMesh;
            }, enabled: true, PreviewType == PreviewTypes.WholeMesh);
            GH_DocumentObject.Menu_AppendItem(previewMenu.DropDown, Resource.Menu_Preview_BBox, (o, e) =>
            {
                PreviewType = PreviewTypes.BoundingBox;
            }, enabled: true, PreviewType == PreviewTypes.BoundingBox);
            GH_DocumentObject.Menu_AppendItem(previewMenu.DropDown, Resource.Menu_Preview_Point, (o, e) =>
            {
                PreviewType = PreviewTypes.Point;
            }, enabled: true, PreviewType == PreviewTypes.Point);
        }

        public PreviewTypes PreviewType
        {
            get
            {
                return previewType;
            }
            set
            {
                // Returns early on an unchanged value so the preview is not expired for nothing,
                // including when Read restores the value already set.
                if (previewType == value) return;
                previewType = value;
                ExpirePreview(true);
            }
        }

        private PreviewTypes previewType = PreviewTypes.ProxyPreview;

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            VRayProxyMeshGoo obj = new VRayProxyMeshGoo(this, DA.Iteration);

            DA.GetData(0, ref obj.file);
            DA.GetData(1, ref obj.plane);
            DA.GetData(2, ref obj.scale);
            DA.GetDataList(3, obj.materials);
            DA.GetData(4, ref obj.visible);
            // Resolves the file path before it is used as the cache key.
            VRayGlobal.ResolveInputFileName(ref obj.file, this);

            if (!string.IsNullOrEmpty(obj.file))
            {
                WeakReference<MeshFileCache> value;

                MeshFileCache file;
                // Reads the file again when there is no entry or when its cache has been
                // collected.
                if (!meshFileCache.TryGetValue(obj.file, out value) || !value.TryGetTarget(out file))
                {
                    file = ReadMeshFile(obj.file);

                    // A failed read is not cached, so the next solve tries the file again.
                    if (file != null)
                    {
                        meshFileCache[obj.file] = new WeakReference<MeshFileCache>(file);
                    }
                    else
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, string.Format(Resource.Generic_Error_CantReadFile, obj.file));
                    }
                }

                if (file != null)
                {
                    // Recorded only when the file loaded; an unreadable or empty path adds no
                    // count.
                    materialCounts.Add(file.FaceIds.Length);
                }
            }

            DA.SetData(0, obj);

            // Called for every iteration, even when the file failed to load.
            UpdateHashMatrix(obj);
        }

        private readonly List<int> materialCounts = new List<int>();

        protected override void BeforeSolveInstance()
        {
            // Cleared first, so the message reflects only the current solve.
            materialCounts.Clear();
            base.BeforeSolveInstance();
        }

        protected override void AfterSolveInstance()
        {
            // Dead keys are copied into a list first, because the dictionary cannot be changed
            // while it is being enumerated.
            foreach (string fileName in meshFileCache
                .Where(kvp => kvp.Value.TryGetTarget(out MeshFileCache kvalue) == false)
                .Select(kvp => kvp.Key)
                .ToList())
            {
                meshFileCache.Remove(fileName);
            }

            Message = "";
            // Shows a count only when every iteration reported the same value; counts of 3, 3, 3
            // give 3, counts of 3 and 5 leave the message blank, as does a solve with no loaded
            // file.
            if (materialCounts.Any() && materialCounts.TrueForAll(n => materialCounts[0] == n))
            {
                Message = string.Format(Resource.ProxyMesh_Message_MaterialCount, materialCounts[0]);
            }

            base.AfterSolveInstance();
        }

        /// <summary>
        /// Only file, plane and scale changes redraw the preview; materials and visibility do not
        /// change what is drawn.
        /// </summary>
        protected override bool ShallExpirePreview()
        {
            return ChangedInputs.HasAny(new IConvertible[]
            {
                Inputs.File,
                Inputs.Plane,
                Inputs.Scale
            });
        }

		/// <summary>
		/// Returns null when the file was never loaded or its cache has been collected, so callers
		/// must check the result.
		/// </summary>
		internal MeshFileCache GetMeshFile(string fileName)
        {
            if (meshFileCache.TryGetValue(fileName, out var value) && value.TryGetTarget(out var file))
            {
                return file;
            }
            return null;
        }

        static private MeshFileCache ReadMeshFile(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return null;
            }

            VRay.Proxy.ReadParams readParams = new VRay.Proxy.ReadParams
            {
                file = fileName,
            };
            // Requests material IDs, vertices and per-mesh bounding boxes in one read.
            VRay.Proxy.ReadData result = VRay.Proxy.ReadFullData(readParams, new VRay.Proxy.ReadDataFlags
            {
                MtlIDs = true,
                Vertices = true,
                GeometryMeshesBBoxes = true
            });
            if (result == null)
            {
                return null;
            }

            // Starts empty so the union of the boxes gives the overall bounds; with no boxes it
            // stays empty.
            BoundingBox bbox = BoundingBox.Empty;
            foreach (var b in result.geometryVoxelsBBoxes)
            {
                bbox.Union(VRayGlobal.ToRhino(b));
            }

            var visual = VRay.Proxy.ReadPreviewGeometry(readParams, 0);
            return new MeshFileCache(
                VRayGlobal.MakeMesh(result.vertices, result.vertexIndices),
                VRayGlobal.MakeMesh(visual.vertices, visual.indices), 
                bbox,
                new SortedSet<int>(new HashSet<int>(result.materialIDs))
                );
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            base.Write(writer);
            writer.SetInt32("PreviewType", (int)PreviewType);
            return true;
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            base.Read(reader);
            // Goes through the property, so a restored value that differs from the current one
            // also expires the preview.
            PreviewType = (PreviewTypes)reader.GetInt32("PreviewType");
            return true;
        }

        /// <summary>
        /// Produces a fixed number of colours from a seeded generator, so the same inputs always
        /// give the same sequence.
        /// </summary>
        internal IEnumerable<VRay.Color> GetStableRandomColors(int length, int r0 = 1, int r1 = 1)
        {
            int instanceHash = InstanceGuid.GetHashCode();
            int seed = 0;
            try
            {
                // With the defaults r0 = r1 = 1 this gives 1 - h + h = 1 for any instance hash h;
                // with r0 = 2 and r1 = 3 it gives 6 - h.
                seed += r0 * r1 - r1 * instanceHash + instanceHash * r0;
            }
            catch (OverflowException)
            {
                seed = (int)(VRayGlobal.RandomColor().GetIntensity() * 10000f);
            }
            Random r = new Random(seed);
            return Enumerable.Range(0, length).Select(i => VRayGlobal.RandomColor(r));
        }
    }
}
