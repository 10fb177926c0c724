/*
 * Gathers the static helpers that the Grasshopper components share around the V-Ray AppSDK: export
 * and proxy settings, lookup of the SDK, install, data and cloud-client folders, file resolution,
 * conversion of geometry, transforms and colours, material library export, hashing and exposure
 * math. Most members are stateless conversions. The stateful ones are the lazily cached path
 * properties, the plug-in presence flag and a single hidden renderer that material export reuses.
 * The path helpers build on each other: InstallPath is derived from AppSDKPath, and
 * ResolveInputFileName passes the install's material library to LocateFile. Static initialisation
 * of the class also tries to load V-Ray through InfoRenderEngine.
 */
using Newtonsoft.Json;
using Rhino.Display;
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using Rhino.PlugIns;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using VRay;
using VRay.Plugins;
using VRay.VRMat;
using Instancer = VRay.Plugins.Instancer;
using Math = System.Math;
using Path = System.IO.Path;

namespace VRayForGrasshopper
{
    using Color = System.Drawing.Color;
    using Color4f = Rhino.Display.Color4f;
    using Transform = Rhino.Geometry.Transform;

    public static partial class VRayGlobal
    {
        /// <summary>
        /// Evaluated once during static initialisation and tests only bit 0 of the integer value.
        /// So "1" or "3" turn dev mode on, while "2", an unset variable or non-numeric text leave
        /// it off. Dev mode switches off compression and hex encoding in ExportSettings.
        /// </summary>
        public static readonly bool VRAY_DEV = int.TryParse(Environment.GetEnvironmentVariable("VRAY_DEV"), out int devCode) && (devCode & 0b01) == 0b01;

        public enum ExportTypes
        {
            None,
            VRScene,
            VRMesh
        }

        /// <summary>
        /// Chooses the export kind from the extension alone, compared case-insensitively, so
        /// "Scene.VRSCENE" gives VRScene. Null, empty or any other extension gives None.
        /// </summary>
        public static ExportTypes ExportType(string path)
        {
            if (!string.IsNullOrEmpty(path))
            {
                switch (Path.GetExtension(path).ToLower())
                {
                    case ".vrscene":
                        return ExportTypes.VRScene;
                    case ".vrmesh":
                        return ExportTypes.VRMesh;
                }
            }
            return ExportTypes.None;
        }

        public enum LightUnits
        {
            Default,
            LuminousPower,
            Luminance,
            RadiantPower,
            Radiance
        }

        /// <summary>
        /// The order must match LightUnits, because the enum's integer value can index this list. A
        /// new array is built on every access.
        /// </summary>
        internal static string[] LightUnitsList => new[]
        {
            Resource.Light_Units_Option_Default,
            Resource.Light_Units_Option_Luminous_Power,
            Resource.Light_Units_Option_Luminance,
            Resource.Light_Units_Option_Radiant_Power,
            Resource.Light_Units_Option_Radiance
        };

        /// <summary>
        /// Reads the renderer's version details once V-Ray is loaded. If loading fails, every
        /// property stays null or zero.
        /// </summary>
        public class InfoRenderEngine
        {
            public string Host { get; } = "Grasshopper";
            public int HostVersion { get; } = 8;

            public string Version { get; private set; }
            public int VersionCode { get; private set; }
            public string Build { get; private set; }
            public string BuildDate { get; private set; }

            public InfoRenderEngine()
            {
                if (!VRayInterface.EnsureVRayLoaded()) return;

                // The pattern expects a dotted three-part version, a build token, a bracketed
                // section and a trailing build date. Group 1 is the whole version and groups 2 to
                // 4 are its numeric parts.
                var m = System.Text.RegularExpressions.Regex.Match(Globals.GetVRayVersionDetails(), @"^((\d?)\.(\d+).(\d+))\s([a-z0-9]*)\s\[.*\]\s(.*)$");
                Version = m.Groups[1].Value;
                // Packs major into bits 16 and up, minor into bits 8 to 15 and patch into the low
                // byte. Codes therefore compare in version order as long as minor and patch stay
                // below 256.
                VersionCode = (int.Parse(m.Groups[2].Value) << 16) | (int.Parse(m.Groups[3].Value) << 8) | int.Parse(m.Groups[4].Value);
                Build = m.Groups[5].Value;
                BuildDate = m.Groups[6].Value;
            }
        }

        /// <summary>
        /// Created during static initialisation of VRayGlobal, so loading V-Ray is attempted before
        /// the class's static fields are first used.
        /// </summary>
        public static readonly InfoRenderEngine infoRenderEngine = new InfoRenderEngine();

        public static readonly VRay.Color Black = new VRay.Color(0f, 0f, 0f);

        /// <summary>
        /// Dev mode writes uncompressed files with plain-text arrays and transforms. v2 switches on
        /// the vrdata and vrfiles export flags together.
        /// </summary>
        public static ExportSettings ExportSettings(bool v2 = false) => new ExportSettings {
            HostAppString = $"Exported by V-Ray 7.20.02 for Grasshopper {Grasshopper.Versioning.Version.major} in Rhino 8 ",
            Compressed = !VRAY_DEV,
            HexArrays = !VRAY_DEV,
            HexTransforms = !VRAY_DEV,
            VrdataExport = v2,
            VrfilesExport =v2
        };

        /// <summary>
        /// Animation is enabled only when animStart is non-negative and animEnd is not before it.
        /// Otherwise, as with the -1 defaults or (10, 5), a static proxy is written with both
        /// frames set to 0.
        /// </summary>
        public static ProxyCreateParams CreateParams(string destination, int animStart = -1, int animEnd = -1)
        {
            bool IsAnimation = animStart >= 0 && animEnd >= animStart;
            return new ProxyCreateParams {
                Destination = destination, // file to export
                PreviewType = ProxyCreateParams.PreviewTypes.MeshManagedFaces, // we don't need the voxel data for the mesh
                MergeVoxels = 1,
                ElementsPerVoxel = Int32.MaxValue,
                AnimOn = IsAnimation ? 1 : 0,
                StartFrame = IsAnimation ? animStart : 0,
                EndFrame = IsAnimation ? animEnd : 0
            };
        }

        #region Scoped protection
        /// <summary>
        /// Applies a temporary value through a setter and writes the original back on Restore. T is
        /// a value type, so the saved original cannot be changed from outside.
        /// </summary>
        public class ScopedValueProtect<T> where T : struct, IEquatable<T>
        {
            readonly T originalValue;
            Action<T> setter;

            public ScopedValueProtect(T original, T newValue, Action<T> set)
            {
                setter = set;
                originalValue = original;
                // The setter runs only when the new value actually differs, so protecting a value
                // with itself changes nothing until Restore.
                if (set != null && !original.Equals(newValue))
                    setter(newValue);
            }

            public void Restore()
            {
                // Writes the original back even if the constructor never changed it, then drops
                // the setter so any later Restore call does nothing.
                setter?.Invoke(originalValue);
                setter = null;
            }
        }

        public static ScopedValueProtect<T> ScopedValue<T>(T originalValue, T newVal, Action<T> restoreAction) where T : struct, IEquatable<T> => new ScopedValueProtect<T>(originalValue, newVal, restoreAction);
        #endregion

        /// <summary>
        /// Checked once per session through the host's plug-in registry and cached in m_vfrLoaded.
        /// The result follows the installed flag; the loaded flag is not consulted.
        /// </summary>
        public static bool VfRLoaded
        {
            get
            {
                if (m_vfrLoaded < 0)
                {
                    PlugIn.PlugInExists(new Guid(0xe8cfe179, 0xb60c, 0x411a, 0x84, 0x16, 0x62, 0xa8, 0x93, 0x33, 0x45, 0x19), out bool installed, out bool loaded);
                    m_vfrLoaded = installed ? 1 : 0;
                }
                return m_vfrLoaded == 1;
            }
        }
        /// <summary>
        /// -1 means not yet checked, 1 means installed and 0 means absent.
        /// </summary>
        private static int m_vfrLoaded = -1;

        /// <summary>
        /// These caches stay null until a lookup succeeds. As a result, AppSDKPath and
        /// ChaosCloudAppPath repeat their search on every call while nothing is found.
        /// </summary>
        static string cachedAppSDKFolder = null;
        static string cachedInstallFolder = null;
        static string cachedAppDataFolder = null;
        static string cachedVCloudAppExe = null;
        public static string AppSDKPath
        {
            get
            {
                if (cachedAppSDKFolder == null)
                {
                    // First tries the SDK bin folder next to the folder of the plug-in with this
                    // id, the same id that VfRLoaded checks.
                    string vfrPath = PlugIn.PathFromId(new Guid(0xe8cfe179, 0xb60c, 0x411a, 0x84, 0x16, 0x62, 0xa8, 0x93, 0x33, 0x45, 0x19));
                    if (vfrPath != null)
                    {
                        string sdkPath = Path.Combine(Path.GetDirectoryName(vfrPath), "..", "vrayappsdk", "bin");
                        if (Directory.Exists(sdkPath))
                            return cachedAppSDKFolder = Path.GetFullPath(sdkPath);
                    }
                    // Fallback: walks every installed plug-in folder and takes the first one whose
                    // sibling vrayappsdk\bin exists. GetFullPath normalises the result so the ".."
                    // segment disappears.
                    foreach (var iPlugin in PlugIn.GetInstalledPlugInFolders())
                    {
                        string sdkPath = Path.Combine(iPlugin, "..", "vrayappsdk", "bin");
                        if (Directory.Exists(sdkPath))
                            return cachedAppSDKFolder = Path.GetFullPath(sdkPath);
                    }
                }
                return cachedAppSDKFolder;
            }
        }

        public static string InstallPath
        {
            get
            {
                if (cachedInstallFolder == null)
                {
                    string p = AppSDKPath;
                    // Two levels above the SDK bin folder is the folder that holds vrayappsdk. The
                    // value stays null while AppSDKPath is null.
                    if (p != null) cachedInstallFolder = Path.GetFullPath(Path.Combine(p, "..", ".."));
                }
                return cachedInstallFolder;
            }
        }

        public static string AppDataPath
        {
            get
            {
                // Only builds a path under the roaming application-data folder; the folder is
                // neither checked nor created.
                if (cachedAppDataFolder == null) cachedAppDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Chaos", "V-Ray for Rhinoceros");
                return cachedAppDataFolder;
            }
        }

        public static string ChaosCloudAppPath
        {
            get
            {
                if (cachedVCloudAppExe == null)
                {
                    // Candidate client settings files, searched in this order across local and
                    // roaming application data and two vendor folder names.
                    string[] cLocations = new[]
                    {
                        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Chaos", "vcloud", "client", "vcloud.json"),
                        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Chaos Group", "vcloud", "client", "vcloud.json"),
                        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Chaos", "vcloud", "client", "vcloud.json"),
                        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Chaos Group", "vcloud", "client", "vcloud.json")
                    };
                    foreach (var iCLocation in cLocations)
                    {
                        // A missing file, unreadable text or JSON that is not a flat string map
                        // throws, and the loop moves on to the next candidate.
                        try
                        {
                            var dc = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(iCLocation));
                            // The first file with an "executable" entry wins. TryGetValue sets the
                            // cache back to null on a miss, so the loop keeps searching.
                            if (dc != null && dc.TryGetValue("executable", out cachedVCloudAppExe))
                                break;
                        }
                        catch (Exception) { }
                    }
                }
                return cachedVCloudAppExe;
            }
        }

        /// <summary>
        /// The null-conditional chain returns null when there is no active document or view.
        /// </summary>
        public static RhinoViewport ActiveRhinoViewport => RhinoDoc.ActiveDoc?.Views.ActiveView?.ActiveViewport;

        /// <summary>
        /// With a document given, only that document is searched. Without one, an open canvas takes
        /// precedence and its document's answer is returned even if nothing is found; only when
        /// there is no canvas are all server documents scanned. A component of a different type
        /// yields default.
        /// </summary>
        public static T FindComponentInstance<T>(Guid instanceId, GH_Document doc = null) where T : IGH_Component
        {
            if (doc != null)
            {
                var component = doc.FindComponent(instanceId);
                if (component is T) return (T)component;
            } else
            {
                // Find in Active canvas (if present)
                GH_Canvas canvas = Instances.ActiveCanvas;
                if (canvas != null) return FindComponentInstance<T>(instanceId, canvas.Document);
                // Find in all loaded documents
                if (Instances.IsDocumentServer)
                    foreach (var iDoc in Instances.DocumentServer)
                    {
                        var component = iDoc.FindComponent(instanceId);
                        if (component is T) return (T)component;
                    }
            }
            return default;
        }

        /// <summary>
        /// True only for a renderer in an active state that is running one of the three real-time
        /// modes. Production renders and idle renderers return false.
        /// </summary>
        public static bool IsInteractive(this VRayRenderer renderer)
        {
            if (VRayRenderer.IsActiveState(renderer.GetState()))
            {
                switch (renderer.RenderMode)
                {
                    case RenderMode.RT_GPU_CUDA:
                    case RenderMode.RT_CPU:
                    case RenderMode.RT_GPU_OPTIX:
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Faces arrive as a flat list of triangle indices, three per face. A trailing partial
        /// triple is ignored because Count / 3 truncates, and null or empty inputs return null
        /// rather than an empty mesh.
        /// </summary>
        public static Mesh MakeMesh(IEnumerable<VRay.Vector> vertices, IList<int> faces)
        {
            if (vertices == null || faces == null || !vertices.Any() || !faces.Any())
                return null;
            var dmesh = new Mesh();
            dmesh.Vertices.AddVertices(vertices.Select(v => new Point3f(v.X, v.Y, v.Z)));
            dmesh.Faces.Count = faces.Count / 3;
            for (int i = 0; i + 2 < faces.Count; i += 3)
                dmesh.Faces.SetFace(i / 3, faces[i + 0], faces[i + 1], faces[i + 2]);
            // Removes degenerate triangles before normals are computed, so the final face count
            // can be lower than faces.Count / 3.
            dmesh.Faces.CullDegenerateFaces();
            dmesh.RebuildNormals();
            return dmesh;
        }

        public static BoundingBox ToRhino(this VRay.Proxy.Box box) => new BoundingBox(box.pmin.X, box.pmin.Y, box.pmin.Z, box.pmax.X, box.pmax.Y, box.pmax.Z);

        /// <summary>
        /// V-Ray stores each basis vector as Matrix[i], which becomes column i of the Rhino
        /// transform. Offset fills the translation column, and the bottom row is fixed at 0 0 0 1.
        /// </summary>
        public static Transform ToRhino(this VRay.Transform tr) => new Transform {
            M00 = tr.Matrix[0][0],
            M01 = tr.Matrix[1][0],
            M02 = tr.Matrix[2][0],
            M03 = tr.Offset[0],
            M10 = tr.Matrix[0][1],
            M11 = tr.Matrix[1][1],
            M12 = tr.Matrix[2][1],
            M13 = tr.Offset[1],
            M20 = tr.Matrix[0][2],
            M21 = tr.Matrix[1][2],
            M22 = tr.Matrix[2][2],
            M23 = tr.Offset[2],
            M30 = 0,
            M31 = 0,
            M32 = 0,
            M33 = 1
        };

        /// <summary>
        /// Local Z points from target back to position, so the frame looks down its negative Z
        /// toward the target, with its origin at position.
        /// </summary>
        public static VRay.Transform ToVRayTransform(Point3d position, Point3d target) => (position - target).ToTransform(position).ToVRay();

        /// <summary>
        /// Builds an orthonormal frame whose Z is the normalised direction and whose X is world Z
        /// crossed with it, falling back to world axes when either is zero. The direction itself,
        /// not a point, becomes the offset.
        /// </summary>
        public static VRay.Transform ToTransform(this VRay.Vector direction)
        {
            VRay.Vector zVector = direction.Normalize();
            if (zVector.GetLength() == 0)
                zVector = new VRay.Vector(0, 0, 1);
            VRay.Vector yy = new VRay.Vector(0, 0, 1);
            // When the direction is parallel to world Z, the cross product is zero and X falls
            // back to (1,0,0). For (0,0,5) this gives axes X (1,0,0), Y (0,1,0), Z (0,0,1) and
            // offset (0,0,5).
            VRay.Vector xVector = (yy ^ zVector).Normalize();
            if (xVector.GetLength() == 0)
                xVector = new VRay.Vector(1, 0, 0);
            // Z cross X completes a right-handed frame. The result is already unit length because
            // both inputs are perpendicular unit vectors.
            VRay.Vector yVector = zVector ^ xVector;
            return new VRay.Transform(new VRay.Matrix(xVector, yVector, zVector), direction);
        }

        /// <summary>
        /// As in the V-Ray overload, Z follows the direction and X is world Z crossed with it; here
        /// the translation comes from position. For direction (1,0,0), Z is (1,0,0), X is ZAxis × Z
        /// = (0,1,0) and Y is (0,0,1).
        /// </summary>
        public static Transform ToTransform(this Vector3d direction, Point3d position)
        {
            var zVector = direction;
            // Unitize fails on a zero vector, so a zero or invalid direction falls back to world
            // Z.
            if (!zVector.Unitize() || zVector.IsTiny() || !zVector.IsValid)
                zVector = Vector3d.ZAxis;
            // A direction parallel to world Z gives a tiny cross product, and world X is used
            // instead.
            var xVector = Vector3d.CrossProduct(Vector3d.ZAxis, zVector);
            if (xVector.IsTiny() || !xVector.IsValid)
                xVector = Vector3d.XAxis;
            xVector.Unitize();
            var yVector = Vector3d.CrossProduct(zVector, xVector);

            return new Transform
            {
                M00 = xVector[0],
                M10 = xVector[1],
                M20 = xVector[2],

                M01 = yVector[0],
                M11 = yVector[1],
                M21 = yVector[2],

                M02 = zVector[0],
                M12 = zVector[1],
                M22 = zVector[2],

                M03 = position.X,
                M13 = position.Y,
                M23 = position.Z,

                M30 = 0,
                M31 = 0,
                M32 = 0,
                M33 = 1
            };
        }

        /// <summary>
        /// Puts the plane's axes into the columns and its origin into the translation, so the
        /// transform maps coordinates given in the plane's frame to world coordinates.
        /// </summary>
        public static Transform ToTransform(this Plane plane) => new Transform
        {
            M00 = plane.XAxis[0],
            M10 = plane.XAxis[1],
            M20 = plane.XAxis[2],

            M01 = plane.YAxis[0],
            M11 = plane.YAxis[1],
            M21 = plane.YAxis[2],

            M02 = plane.ZAxis[0],
            M12 = plane.ZAxis[1],
            M22 = plane.ZAxis[2],

            M03 = plane.Origin[0],
            M13 = plane.Origin[1],
            M23 = plane.Origin[2],

            M30 = 0,
            M31 = 0,
            M32 = 0,
            M33 = 1
        };

        /// <summary>
        /// Uses the vector's tip as the position, so the frame sits at the point the vector reaches
        /// from the world origin.
        /// </summary>
        public static Transform ToTransform(this Vector3d direction) => direction.ToTransform(new Point3d(direction));

        /// <summary>
        /// Inverse of the ToRhino mapping above: columns become the V-Ray basis vectors, and the
        /// bottom row of the Rhino transform is dropped.
        /// </summary>
        public static VRay.Transform ToVRay(this Transform tr) => new VRay.Transform(new VRay.Matrix(new VRay.Vector(tr.M00, tr.M10, tr.M20), new VRay.Vector(tr.M01, tr.M11, tr.M21), new VRay.Vector(tr.M02, tr.M12, tr.M22)), new VRay.Vector(tr.M03, tr.M13, tr.M23));
        /// <summary>
        /// Scales all three axes by the same factor while leaving the origin unscaled. Values are
        /// narrowed from double to float.
        /// </summary>
        public static VRay.Transform ToVRay(this Plane plane, double scale = 1) => new VRay.Transform(new VRay.Matrix(plane.XAxis.ToVRay() * (float)scale, plane.YAxis.ToVRay() * (float)scale, plane.ZAxis.ToVRay() * (float)scale), plane.Origin.ToVRay());
        public static VRay.Vector ToVRay(this Vector3d vector) => new VRay.Vector((float)vector.X, (float)vector.Y, (float)vector.Z);
        public static VRay.Vector ToVRay(this Point3d vector) => new VRay.Vector((float)vector.X, (float)vector.Y, (float)vector.Z);

        /// <summary>
        /// Converts a display colour to V-Ray's linear space with the sRGB transfer curve, keeping
        /// alpha unchanged.
        /// </summary>
        public class VRayColor
        {
            readonly float[] rgba;

            public VRayColor(Color clr) : this(new Color4f(clr))
            { }

            public VRayColor(Color4f clr)
            {
                double[] cvals = {clr.R, clr.G, clr.B};
                for (int i = 0; i < cvals.Length; ++i)
                {
                    // Channels below 0.04045 use the linear segment, and those below 1 use the
                    // power curve, so 0.5 becomes about 0.214. Values of 1 or more pass through
                    // unchanged.
                    if (cvals[i] < 0.04045)
                        cvals[i] /= 12.92;
                    else if (cvals[i] < 1.0)
                        cvals[i] = Math.Pow((cvals[i] + 0.055) / 1.055, 2.4);
                }
                rgba = new[] {(float)cvals[0], (float)cvals[1], (float)cvals[2], clr.A};
            }

            /// <summary>
            /// Both conversions are built from the four stored channels, so a VRayColor can be
            /// passed wherever a V-Ray Color or AColor is expected.
            /// </summary>
            public static implicit operator VRay.Color(VRayColor gclr) => new VRay.Color(gclr.rgba);
            public static implicit operator AColor(VRayColor gclr) => new AColor(gclr.rgba);
        }

        public static VRayColor ToVRay(this Color clr) => new VRayColor(clr);
        public static VRayColor ToVRay(this Color4f clr) => new VRayColor(clr);

        /// <summary>
        /// A whole GH_Structure replaces the data branch for branch. Any other object is wrapped in
        /// a one-item array and set as the only value.
        /// </summary>
        public static void ClearAndSetPersistentData<T>(this GH_PersistentParam<T> pp, object data) where T:class, IGH_Goo
        {
            pp.PersistentData.Clear();
            if (data is GH_Structure<T> t)
                pp.SetPersistentData(t);
            else
                pp.SetPersistentData(new[] {data});
        }

        /// <summary>
        /// Channels are scaled by 255 and truncated, so 0.5 gives 127. Values outside 0..1 make
        /// FromArgb throw.
        /// </summary>
        public static Color FromFloatColor(float r, float g, float b, float a = 1) => Color.FromArgb((int)(a * 255), (int)(r * 255), (int)(g * 255), (int)(b * 255));
        /// <summary>
        /// Returns an opaque grey with all three channels equal.
        /// </summary>
        public static Color FromFloatColor(float v) => Color.FromArgb((int)(v * 255), (int)(v * 255), (int)(v * 255));

        /// <summary>
        /// One shared generator, so successive calls without an argument give different colours.
        /// Each channel lies in [0, 1).
        /// </summary>
        static readonly System.Random randomizer = new System.Random();
        public static VRay.Color RandomColor() => RandomColor(randomizer);
        public static VRay.Color RandomColor(Random randomizer) => new VRay.Color(randomizer.NextDouble(), randomizer.NextDouble(), randomizer.NextDouble());

        /// <summary>
        /// Searches known folders for a file and returns the first match with located set to true,
        /// or the input with located set to false. Null or empty input returns at once.
        /// </summary>
        public static string LocateFile(string fileName, out bool located, IEnumerable<string> customPaths = null)
        {
            located = false;
            if (String.IsNullOrEmpty(fileName))
                return fileName;
            // An existing rooted path is returned unchanged, with located left false. A missing
            // rooted path is searched again by its bare file name, and that bare name is what
            // comes back if the search also fails.
            if (Path.IsPathRooted(fileName))
            {
                if (!File.Exists(fileName))
                    return LocateFile(Path.GetFileName(fileName), out located, customPaths);
                return fileName;
            }

            // Lookup order: caller paths, Grasshopper assembly folders, this plug-in's assembly
            // folder and its parent, Grasshopper search paths, then the open document's folder
            // with two levels of subfolders.
            List<string> lookupPaths = new List<string>();
            if (customPaths != null)
                lookupPaths.AddRange(customPaths);
            foreach (var iFolder in Folders.AssemblyFolders)
                lookupPaths.Add(iFolder.Folder);
            // If finding the plug-in assembly throws, those two folders are simply left out of the
            // search.
            try
            {
                string assemblyPath = Instances.ComponentServer.FindAssembly(new VRayInfo().Id).Location;
                if (!String.IsNullOrEmpty(assemblyPath))
                {
                    string assemblyNodesDir = Path.GetDirectoryName(assemblyPath);
                    if (!string.IsNullOrEmpty(assemblyNodesDir))
                    {
                        lookupPaths.Add(assemblyNodesDir);
                        lookupPaths.Add(Path.GetDirectoryName(assemblyNodesDir));
                    }
                }
            }
            catch (Exception) { }
            lookupPaths.AddRange(ApplicationSettings.FileSettings.GetSearchPaths());
            if (Instances.ActiveCanvas != null)
            {
                var doc = Instances.ActiveCanvas.Document;
                var defDir = (doc != null && doc.IsFilePathDefined) ? doc.FilePath : null;
                if (!String.IsNullOrEmpty(defDir))
                    lookupPaths.AddRange(GetSubDirectories(Path.GetDirectoryName(doc.FilePath), 3));
            }
            foreach (var iPath in lookupPaths)
            {
                var workDir = iPath;
                var workFile = fileName;
                try
                {
                    // For names containing "..", the combined full path is split at the first
                    // character where it stops matching the lookup folder. For folder C:\a\b and
                    // name ..\c\x.png, the full path C:\a\c\x.png splits at index 5 into C:\a\ and
                    // c\x.png. If there is no such split, the folder is skipped.
                    if (fileName.Contains(".."))
                    {
                        var pDirFull = Path.GetFullPath(Path.Combine(iPath, fileName));
                        int minLen = Math.Min(pDirFull.Length, iPath.Length);
                        int i = 0;
                        for (i = 0; i < minLen; i++)
                            if (iPath[i] != pDirFull[i])
                                break;
                        if (i > 0 && i < minLen)
                        {
                            workDir = pDirFull.Substring(0, i);
                            workFile = pDirFull.Substring(i);
                        }
                        else continue;
                    }
                    // The name is used as a search pattern, so wildcards match and the first file
                    // GetFiles returns is taken. Any failure for this folder just moves on to the
                    // next one.
                    var res = Directory.GetFiles(workDir, workFile);
                    if (res.Length > 0)
                    {
                        located = true;
                        return res[0];
                    }
                }
                catch (Exception) { }
            }
            return fileName;
        }

        /// <summary>
        /// Resolves missing file to full path using known locations
        /// </summary>
        public static bool ResolveInputFileName(ref string fileName, IGH_ActiveObject warningLog = null)
        {
            // Returns false for a null or empty name without touching it.
            if (string.IsNullOrEmpty(fileName))
                return false;
            var paths = new HashSet<string>();
            // The install's material library tree, three levels deep, is searched before every
            // other folder LocateFile knows.
            paths.UnionWith(GetSubDirectories(InstallPath == null ? null : Path.Combine(InstallPath, "library", "Materials"), 3));
            string beforeFixup = fileName;
            // fileName is overwritten with whatever LocateFile returns, even when nothing was
            // found.
            fileName = LocateFile(beforeFixup, out bool fileFound, paths);
            // When a log is given, a remark on the calling component shows the original and the
            // resolved name.
            if (fileFound && warningLog != null)
                warningLog.AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, string.Format(Resource.Generic_Remark_FileResolvedTo, beforeFixup, fileName));
            return fileFound;
        }

        /// <summary>
        /// Lazily yields dir first and then its subfolders depth first, where depth counts levels
        /// including dir. Depth 3 gives dir, its children and its grandchildren. A missing folder
        /// or a depth below 1 yields nothing.
        /// </summary>
        static IEnumerable<string> GetSubDirectories(string dir, int depth)
        {
            if (depth >= 1 && !string.IsNullOrEmpty(dir))
            {
                if (!Directory.Exists(dir))
                    yield break;
                yield return dir;
                foreach (string subDir in Directory.GetDirectories(dir))
                    foreach (var iF in GetSubDirectories(subDir, depth - 1))
                        yield return iF;
            }
        }

        /// <summary>
        /// The first entry of Instances and the first three values of each later entry are skipped.
        /// Of the rest, only Node values with GeomStaticMesh geometry that is not yet dynamic are
        /// changed.
        /// </summary>
        internal static void MakeInstancerRefsDynamic(Instancer instancer)
        {
            if (instancer == null) return;
            foreach (var objectList in instancer.Instances.Skip(1))
                foreach (var objectEntry in objectList.Skip(3))
                    if (objectEntry is Node node && node.Geometry is GeomStaticMesh mesh && mesh.DynamicGeometry == 0)
                        mesh.DynamicGeometry = 1;
        }

        #region OTHER STUFF
        /// <summary>
        /// Rotates value left by 2 bits, or by 3 bits when the counter is a multiple of 31, then
        /// advances the counter. The first call, with counter 0, rotates by 3.
        /// </summary>
        internal static int hy(int value, ref int counter) =>
            ShiftAndWrap(value, 2 + Convert.ToInt32(counter++ % 31 == 0));

        /// <summary>
        /// Bounds a circle of the base radius centred on the base point, then grows the box to
        /// include the apex.
        /// </summary>
        public static BoundingBox BoundingBox(this Cone c)
        {
            var result = new Circle(c.BasePoint, c.Radius).BoundingBox;
            result.Union(c.ApexPoint);
            return result;
        }

        /// <summary>
        /// BoundingBox is a struct, so the input is left untouched. The transformed result is again
        /// axis-aligned.
        /// </summary>
        public static BoundingBox Transformed(this BoundingBox bb, Transform transform)
        {
            var transformed = bb;
            transformed.Transform(transform);
            return transformed;
        }

        /// <summary>
        /// Transforms a Box instead, so the orientation is kept and rotations don't enlarge it the
        /// way Transformed does.
        /// </summary>
        public static Box TransformedBox(this BoundingBox bb, Transform transform)
        {
            var transformed = new Box(bb);
            transformed.Transform(transform);
            return transformed;
        }

        /// <summary>
        /// Compares X and Y separately with the default tolerance of 1e-6.
        /// </summary>
        public static bool Near(this Point2d point, Point2d otherPoint)
            => Near(point.X, otherPoint.X) && Near(point.Y, otherPoint.Y);

        /// <summary>
        /// The comparison is strictly less than the tolerance, so a difference of exactly 1e-6 does
        /// not count as near.
        /// </summary>
        public static bool Near(this double value, double limit = 0, double tollerance = 1e-6)
            => Math.Abs(value - limit) < tollerance;

        public static bool NearZero(this double value, double tollerance = 1e-6)
            => (Math.Abs(value - 0) < tollerance);

        /// <summary>
        /// True only when value lies strictly below limit and within tolerance: 0.9999995 is
        /// near-left of 1, while 1.0 and 1.0000005 are not.
        /// </summary>
        public static bool NearLeft(this double value, double limit = 0, double tollerance = 1e-6)
            => (value < limit) && (Math.Abs(value - limit) < tollerance);  // Abs for safety
        
        /// <summary>
        /// Mirror of NearLeft: value must be strictly above limit and within tolerance.
        /// </summary>
        public static bool NearRight(this double value, double limit = 1, double tollerance = 1e-6)
            => (value > limit) && (Math.Abs(value - limit) < tollerance);

        /// <summary>
        /// Writes each material to its own library file through the shared hidden renderer and
        /// returns how many files were saved. With several materials, "wood.vrmat" becomes
        /// "wood_1.vrmat", "wood_2.vrmat" and so on, and each material takes its file's base name.
        /// A single material keeps the given name.
        /// </summary>
        public static int SaveAsVRMat(VRayMaterialGoo[] mtlNodes, string fileName)
        {
            if (mtlNodes.Length == 0)
                return 0;

            // A null renderer means V-Ray could not be created, so nothing is exported.
            var renderer = GetVolatileRenderer();
            if (renderer == null)
                return 0;

            string dirName = Path.GetDirectoryName(fileName);
            string nameBase = Path.GetFileNameWithoutExtension(fileName);
            string ext = Path.GetExtension(fileName);

            int fileNum = 0;
            int exported = 0;

            foreach (VRayMaterialGoo vrMtl in mtlNodes)
            {
                // Each material gets an empty scene, so its plugins are not mixed with the
                // previous material's.
                renderer.ClearScene();

                string outName = fileName;
                string mtlName = nameBase;
                if (mtlNodes.Length > 1)
                {
                    mtlName = $"{nameBase}_{++fileNum}";
                    outName = Path.Combine(dirName, mtlName + ext);
                }

                var registrator = new PluginRegister();
                vrMtl.AddToRenderer(renderer, registrator);

                var rte = renderer.GetInstanceOf<RTEngine>();
                // Every plugin except the render engine belongs to the material, so all of them
                // are written to the file.
                var plugList = renderer.GetPlugins().Except(new Plugin[]{rte}).ToArray();
                var mtlPlug = renderer.GetInstanceOf<MtlSingleBRDF>();
                mtlPlug.SetName(mtlName);
                // Names get a leading slash first, so the material becomes "/wood" and a child
                // "/bitmap" before the hierarchy step nests them.
                foreach (Plugin p in plugList)
                {
                    var name = p.GetName();
                    if (!name.StartsWith("/"))
                        p.SetName("/" + name);
                }
                // Must run after the slash prefixing, because children are renamed by appending
                // their names to their parent's.
                PutIntoHierarchy(mtlPlug);

                using (var mtl = new StructuredVRMat())
                {
                    foreach (Plugin iP in plugList)
                    {
                        PluginMeta meta = iP.GetMeta();
                        var cats = meta.GetCategories().GetAll();
                        string sType = iP.Gettype();
                        string sGrp;
                        // The group label comes from the first matching category, checked in the
                        // order material, BRDF, texture, bitmap and UV generator. Any other plugin
                        // gets an empty group.
                        if (cats.Contains(PluginCategory.MATERIAL))
                            sGrp = "material";
                        else if (cats.Contains(PluginCategory.BRDF))
                            sGrp = "BRDF";
                        else if (cats.Contains(PluginCategory.TEXTURE))
                            sGrp = "texture";
                        else if (cats.Contains(PluginCategory.BITMAP))
                            sGrp = "bitmap";
                        else if (cats.Contains(PluginCategory.UVWGEN))
                            sGrp = "uvw";
                        else
                            sGrp = "";
                        int iPl = mtl.AddPlugin(iP.GetName(), sType, sGrp);
                        foreach (string cPn in meta.PropertyNames)
                        {
                            object pVal = iP.GetValue(cPn);
                            // Unset values are left out of the file.
                            if (pVal == null)
                                continue;
                            var propType = meta.GetPropertyMeta(cPn).Type;
                            switch (propType)
                            {
                                // These list types are not written.
                                case VRayParameterType.TypeList: continue;
                                case VRayParameterType.TypeDoubleList: continue;
                                case VRayParameterType.TypeAColorList: continue;
                                case VRayParameterType.TypeMatrixList: continue;
                                case VRayParameterType.TypeTransformList: continue;
                                // Plugin-valued parameters can also hold plain values, so the
                                // written type follows the runtime value rather than the declared
                                // type.
                                case VRayParameterType.TypePlugin:
                                case VRayParameterType.TypeTexture:
                                case VRayParameterType.TypePluginList:
                                {
                                    string sName;
                                    if (pVal is AColor)
                                        sName = "acolor";
                                    else if (pVal is VRay.Color)
                                        sName = "color";
                                    else if (pVal is float)
                                        sName = "float";
                                    else if (pVal is int)
                                        sName = "integer";
                                    else
                                        sName = "plugin";
                                    
                                    mtl.SetValue(mtl.AddParameter(iPl, cPn, sName), pVal);
                                    // Texture parameters also get a flagged companion parameter
                                    // next to the main one: "_tex" for a plugin value or "_color"
                                    // for a colour.
                                    if (propType == VRayParameterType.TypeTexture)
                                    {
                                        if (pVal is Plugin)
                                            mtl.SetValue(mtl.AddParameter(iPl, cPn + "_tex", "plugin", true), pVal);
                                        else if (pVal is VRay.Color)
                                            mtl.SetValue(mtl.AddParameter(iPl, cPn + "_color", "color", true), pVal);
                                    }
                                    break;
                                }
                                case VRayParameterType.TypeBool:
                                case VRayParameterType.TypeBoolList:
                                    mtl.SetValue(mtl.AddParameter(iPl, cPn, "bool"), pVal);
                                    break;
                                case VRayParameterType.TypeInt:
                                case VRayParameterType.TypeIntList:
                                    mtl.SetValue(mtl.AddParameter(iPl, cPn, "integer"), pVal);
                                    break;
                                case VRayParameterType.TypeString:
                                case VRayParameterType.TypeStringList:
                                    mtl.SetValue(mtl.AddParameter(iPl, cPn, "string"), pVal);
                                    break;
                                case VRayParameterType.TypeColor:
                                case VRayParameterType.TypeAColor:
                                case VRayParameterType.TypeColorList:
                                    mtl.SetValue(mtl.AddParameter(iPl, cPn, "color"), pVal);
                                    break;
                                case VRayParameterType.TypeFloat:
                                case VRayParameterType.TypeDouble:
                                case VRayParameterType.TypeFloatList:
                                    mtl.SetValue(mtl.AddParameter(iPl, cPn, "float"), pVal);
                                    break;
                                case VRayParameterType.TypeVector:
                                case VRayParameterType.TypeVectorList:
                                    mtl.SetValue(mtl.AddParameter(iPl, cPn, "vector"), pVal);
                                    break;
                                case VRayParameterType.TypeMatrix:
                                    mtl.SetValue(mtl.AddParameter(iPl, cPn, "matrix"), pVal);
                                    break;
                                case VRayParameterType.TypeTransform:
                                    mtl.SetValue(mtl.AddParameter(iPl, cPn, "transform"), pVal);
                                    break;
                                // A float texture slot holds either a constant float or a plugin,
                                // and is typed by which of the two it holds.
                                case VRayParameterType.TypeTextureFloat:
                                    mtl.SetValue(mtl.AddParameter(iPl, cPn, pVal is float ? "float" : "plugin"), pVal);
                                    break;
                                default: continue;
                            }
                        }
                    }
                    // Only files that Save reports as written are counted, so a failed file lowers
                    // the result without stopping the loop.
                    if (mtl.Save(outName))
                        ++exported;
                }
            }
            return exported;
        }

        /// <summary>
        /// Recursively prefixes each child plugin's name with its parent's, so "/bitmap" under
        /// "/wood" becomes "/wood/bitmap", and that plugin's own children then nest under the new
        /// name.
        /// </summary>
        static void PutIntoHierarchy(Plugin plugin)
        {
            Util.PluginLink[] plugins = Util.GetChildPlugins(plugin, false);
            if (plugins == null)
                return;

            foreach(var chPlugin in plugins.Select(c => c.ToPlugin.Plugin))
            {
                chPlugin.SetName(plugin.GetName() + chPlugin.GetName());
                PutIntoHierarchy(chPlugin);
            }
        }

        /// <summary>
        /// A single hidden renderer, shared by every caller and kept for the whole session.
        /// </summary>
        private static VRayRenderer m_VolatileRenderer = null;
        public static VRayRenderer GetVolatileRenderer()
        {
            if (m_VolatileRenderer == null)
            {
                // Set before the renderer is constructed so that it applies to it.
                Globals.SetEnvVar("VRAY_VFB2_ENABLED", "1");
                try
                {
                    m_VolatileRenderer = new VRayRenderer(new RendererOptions
                    {
                        AllowInvalidCharactersInPluginNames = true,
                        IsFrameBufferEnabled = false,
                        IsFrameBufferShown = false,
                        NoRenderLicensePreCheck = true,
                    });
                } 
                catch (Exception)
                {
                    // A construction failure leaves the field null, so the next call tries again.
                    return null;
                }
                // Production mode without auto-commit or interactive rendering, because this
                // renderer only holds scenes for export.
                m_VolatileRenderer.AutoCommit = false;
                m_VolatileRenderer.KeepInteractiveRunning = false;
                m_VolatileRenderer.RenderMode = RenderMode.PROD_CPU;
                // Disposed when the host closes, and the field is reset so that nothing uses a
                // disposed renderer.
                RhinoApp.Closing += (sender, e) =>
                {
                    m_VolatileRenderer?.Dispose();
                    m_VolatileRenderer = null;
                };
            }
            // Every call empties the shared scene, so a caller must finish with its plugins before
            // anything else asks for the renderer.
            m_VolatileRenderer.ClearScene();
            return m_VolatileRenderer;
        }

        /// <summary>
        /// Combines values into an order-sensitive hash: each value rotates the running hash
        /// through hy and then XORs in its own hash. For (a, b) the result is rot3(rot3(0) ^ ha) ^
        /// hb. Nulls are skipped without rotating, so (null, x) hashes the same as (x).
        /// </summary>
        public static int GetHashCodeFromObjects(params object[] objs)
        {
            int res = 0;
            foreach (object o in objs)
                if (o != null)
                {
                    int cIndex = 0;
                    // Lists are hashed element by element, each element recursively, with a
                    // counter that is local to that list.
                    if (o is System.Collections.IList enumerable)
                    {
                        int someIndex = 0;
                        foreach (var el in enumerable)
                            res = hy(res, ref someIndex) ^ GetHashCodeFromObjects(el);
                    } else
                    {
                        int localHash;
                        // Geometry and colour structs are split into their numeric parts and
                        // hashed recursively, so the result comes from the component values rather
                        // than the struct's own GetHashCode.
                        if (o is IHashable hashedObject)
                            localHash = hashedObject.Hash;
                        else if (o is Plane plane)
                            localHash = GetHashCodeFromObjects(plane.Origin.X, plane.Origin.Y, plane.Origin.Z,
                                              plane.XAxis.X, plane.XAxis.Y, plane.XAxis.Z,
                                              plane.YAxis.X, plane.YAxis.Y, plane.YAxis.Z,
                                              plane.ZAxis.X, plane.ZAxis.Z, plane.ZAxis.Z);
                        else if (o is Point3d p3)
                            localHash = GetHashCodeFromObjects(p3.X, p3.Y, p3.Z);
                        else if (o is Vector3d v3)
                            localHash = GetHashCodeFromObjects(v3.X, v3.Y, v3.Z);
                        else if (o is Color4f c4f)
                            localHash = GetHashCodeFromObjects(c4f.R, c4f.G, c4f.B, c4f.A);
                        else if (o is Transform tr)
                            localHash = GetHashCodeFromObjects(tr.M00, tr.M01, tr.M02, tr.M03,
                                              tr.M10, tr.M11, tr.M12, tr.M13,
                                              tr.M20, tr.M21, tr.M22, tr.M23,
                                              tr.M30, tr.M31, tr.M32, tr.M33);
                        else if (o is Interval iv)
                            localHash = GetHashCodeFromObjects(iv.T0, iv.T1);
                        else if (o is UVInterval ui)
                            localHash = GetHashCodeFromObjects(ui.U, ui.V);
                        else if (o is UVWInterval uvw)
                            localHash = GetHashCodeFromObjects(uvw.U, uvw.V, uvw.W);
                        else if (o is System.Drawing.Color dc)
                            localHash = GetHashCodeFromObjects(dc.R, dc.G, dc.B, dc.A);
                        else
                            localHash = o.GetHashCode();

                        // cIndex is always 0 at this point, so every non-list value rotates the
                        // running hash by 3 bits.
                        res = hy(res, ref cIndex) ^ localHash;
                    }
                }
            return res;
        }

        /// <summary>
        /// Rotates left rather than shifting: bits pushed out at the top come back in at the
        /// bottom, so 0x40000001 rotated by 2 gives 0x00000005. positions is masked to 0–31. A
        /// value of 0 returns the input unchanged, because C# masks the shift count of 32 down to
        /// 0.
        /// </summary>
        public static int ShiftAndWrap(int value, int positions = 2)
        {
            positions &= 0x1F;
            // Reinterprets the bits as unsigned so the right shift fills with zeros instead of
            // copying the sign bit.
            uint number = BitConverter.ToUInt32(BitConverter.GetBytes(value), 0);
            uint wrapped = number >> (32 - positions);
            return BitConverter.ToInt32(BitConverter.GetBytes((number << positions) | wrapped), 0);
        }

        /// <summary>
        /// Returns the unit vector pointing from B to A. Coincident points return the zero vector
        /// instead of dividing by zero.
        /// </summary>
        public static Vector3d UnitVector(ref Point3d A, ref Point3d B)
        {
            double dx = A.X - B.X;
            double dy = A.Y - B.Y;
            double dz = A.Z - B.Z;
            double m = dx * dx + dy * dy + dz * dz;
            if (m == 0.0)
                return Vector3d.Zero;
            double d = Math.Sqrt(m);
            return new Vector3d(dx / d, dy / d, dz / d);
        }

        /// <summary>
        /// Angle of the vector from the positive X axis, in the range [0, 2π).
        /// </summary>
        public static double Angle(this Vector2d V) => Atan2(V.Y, V.X);

        /// <summary>
        /// float.Parse follows the current culture. Null, malformed or out-of-range text returns
        /// false with result set to 0.
        /// </summary>
        public static bool ParseFloat(string input, out float result)
        {
            try
            {
                result = float.Parse(input);
                return true;
            }
            catch (Exception) { }
            result = 0;
            return false;
        }

        /// <summary>
        /// Math.Atan2 returns values in (-π, π], so a single addition of 2π brings negative angles
        /// into [0, 2π). For example, (dy, dx) = (-1, 0) gives 3π/2.
        /// </summary>
        public static double Atan2(double dy, double dx)
        {
            double angle = Math.Atan2(dy, dx);
            while (angle < 0)
                angle += 2 * Math.PI;
            return angle;
        }

        public static Font StandardFont => GH_FontServer.StandardAdjusted;

        /// <summary>
        /// EV = log2(100 · F² · SS / ISO). With ISO 100, F 8 and SS 125 this is log2(8000), about
        /// 12.97.
        /// </summary>
        internal static double GetEV(double ISO, double F, double SS)
        {
            return Math.Log(100, 2) + Math.Log(F * F * SS / ISO, 2);
        }

        /// <summary>
        /// Inverse of GetEV: ISO = 100 · F² · SS / 2^EV, so EV 12.97 with F 8 and SS 125 returns
        /// about 100.
        /// </summary>
        internal static double GetISO(double EV, double F, double SS)
        {
            return 100 * F * F * SS * Math.Pow(2, -EV);
        }

        /// <summary>
        /// Two exponential pieces joined at defocus 0.1. Below the join, the value falls from 1000
        /// at 0 to e^4.0254, about 56, at 0.1. That is the same value the upper piece starts from,
        /// so the curve is continuous.
        /// </summary>
        internal static double GetFNumber(double defocus)
        {
            if (defocus > 0.1)
                return Math.Exp(4.025351690735149 - 9.58946875191471 * (defocus - 0.1));
            return Math.Exp(Math.Log(1000) - 28.82403588246988 * defocus);
        }

        /// <summary>
        /// Builds a new tree with the same paths and branch lengths, converting each item in order.
        /// Empty branches are kept as empty branches.
        /// </summary>
        internal static GH_Structure<Q> DuplicateCast2<T, Q>(this GH_Structure<T> source, GH_Structure<T>.ConversionDelegate<T, Q> conversion)
            where T : IGH_Goo
            where Q : IGH_Goo
        {
            var cast = new GH_Structure<Q>();
            foreach (var pathT in source.Paths)
            {
                var subList = new Q[source[pathT].Count];
                for (int i = 0; i < subList.Length; ++i)
                {
                    subList[i] = conversion(source[pathT, i]);
                }
                cast.AppendRange(subList, new GH_Path(pathT));
            }
            return cast;
        }

        /// <summary>
        /// Copies every input parameter value from src to dst. Output parameters and unspecified
        /// runtime types are skipped.
        /// </summary>
        internal static void CopyPluginParameters<T>(T src, T dst) where T : Plugin
        {
            foreach (var pName in src.GetMeta().PropertyNames)
            {
                var pType = src.GetPropertyRuntimeMeta(pName).RuntimeType;
                switch (pType)
                {
                    case VRayParameterType.TypeOutputPlugin:
                    case VRayParameterType.TypeOutputTexture:
                    case VRayParameterType.TypeOutputTextureFloat:
                    case VRayParameterType.TypeOutputTextureInt:
                    case VRayParameterType.TypeOutputTextureVector:
                    case VRayParameterType.TypeOutputTextureMatrix:
                    case VRayParameterType.TypeUnspecified: continue;
                    default: dst.SetValue(pName, src.GetValue(pName));  break;
                }
            }
        }

        /// <summary>
        /// Lazily filters proxy nodes by the LOD tag in their user attributes. Nothing is yielded
        /// when goo is null or its package cannot be found.
        /// </summary>
        internal static IEnumerable<Node> FilterOutLODNodes(IEnumerable<Node> nodes, VRayProxyCosmosGoo goo)
        {
            if (goo == null) yield break;
            var package = CosmosInterface.GetPackage(goo.packId, query: true);
            if (package == null) yield break;

            // Every LOD of the package except the first, as strings. Nodes tagged with any of
            // these are dropped.
            HashSet<string> allowed = package.LODs.Skip(1).Select(l => l.ToString()).ToHashSet();
            // Nodes with no attributes, or with attributes but no "LOD=" tag, always pass.
            foreach (var node in nodes)
            {
                var userAttrs = node.UserAttributes;
                if (string.IsNullOrEmpty(userAttrs)) yield return node;
                else
                {
                    var lodPos = userAttrs.IndexOf("LOD=");
                    if (lodPos == -1) yield return node; // No LOD
                    else
                    {
                        var semiPos = lodPos >= 0 ? userAttrs.IndexOf(";", lodPos) : -1;
                        if (lodPos != -1 && semiPos != -1)
                        {
                            // The value runs from just after "LOD=" to the next semicolon, so
                            // "LOD=2;" yields "2". A tag with no following semicolon drops the
                            // node.
                            string li = userAttrs.Substring(lodPos + 4, semiPos - lodPos - 4);
                            if(!allowed.Contains(li)) yield return node;  // LOD value found but not in allowed
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shell execution opens the target with its default handler, so a web address opens in the
        /// browser and a file opens in its associated program.
        /// </summary>
        public static void ShellExecite(string url) {
            var process = new System.Diagnostics.ProcessStartInfo(url) { UseShellExecute = true };
            System.Diagnostics.Process.Start(process);
        }
        #endregion
    }
}
