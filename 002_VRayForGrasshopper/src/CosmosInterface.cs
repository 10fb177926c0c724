/*
 * Wraps the asset-library calls of VRayInterface in static caches. Tag trees for models and
 * materials are built once, GetAvailablePackages maps their leaf tags to package names, and
 * BuildDropDown turns both into nested menus. Package details are fetched by id or name, then
 * parsed into a Package that groups resource files by kind and level of detail, reads a proxy
 * bounding box and extracts light values. Each Package is cached per id and revision, next to
 * two-way id/name maps that every lookup shares. A small event-args type carries lists of born and
 * died names.
 */
using Rhino.Geometry;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Forms;
using WinForms = System.Windows.Forms;
using VRay;
using VRay.VRMat;

namespace VRayForGrasshopper
{
    public static class CosmosInterface
    {
        /// <summary>
        /// Values are cast straight from the integer availability the library reports, so their
        /// order matters: 0 is Invalid and 4 is Downloading.
        /// </summary>
        public enum PackageAvailability { Invalid, Purchase, Download, Import, Downloading };

        /// <summary>
        /// A package guid plus revision; GetPackage treats revision 0 as the newest cached
        /// revision. Equality and hashing compare both parts, so one package at two revisions gives
        /// two different IDs.
        /// </summary>
        public struct ID
        {
            public ID(Guid id, int rev = 0)
            {
                Id = id;
                Revision = rev;
            }
            /// <summary>
            /// Guid.Parse throws FormatException on a malformed string, so this overload needs a
            /// well-formed guid.
            /// </summary>
            public ID(string ids, int rev = 0) : this(Guid.Parse(ids), rev) { }

            public Guid Id { get; set; }
            public int Revision { get; set; }
            /// <summary>
            /// Only the guid decides validity; any revision, including 0, is accepted.
            /// </summary>
            public bool IsValid => Id != Guid.Empty;

            public override int GetHashCode() => VRayGlobal.GetHashCodeFromObjects(Id, Revision);
            public override bool Equals(object obj) => obj is CosmosInterface.ID id ? id.Id == Id && id.Revision == Revision : false;
        };

        public class Tag
        {
            public int id;
            public string label;

            /// <summary>
            /// Recomputed on every read. It walks the subtree depth first and collects the ids of
            /// tags without children, so a childless tag yields its own id, and the set keeps each
            /// id once. GetAvailablePackages matches package tags against this result.
            /// </summary>
            public IEnumerable<int> AllLeaves
            {
                get
                {
                    void GetLeavesRecursive(Tag tag, ICollection<int> dst)
                    {
                        if (tag.subTags.Any())
                            foreach (var subTag in tag.subTags)
                                GetLeavesRecursive(subTag, dst);
                        else
                            dst.Add(tag.id);
                    }

                    ICollection<int> result = new HashSet<int>();
                    GetLeavesRecursive(this, result);
                    return result;
                }
            }


            /// <summary>
            /// Children in ascending order of their enumerated sibling order, as linked by GetTree.
            /// </summary>
            public LinkedList<Tag> subTags = new LinkedList<Tag>();
        }

        public class Package
        {
            /// <summary>
            /// The low three bits hold the level of detail and the higher bits the content kind.
            /// The constructor splits a type value with mask 7, and only LOD values 1, 2 or 4 are
            /// picked up by FormTriplets, so a usable type has exactly one LOD bit.
            /// </summary>
            [Flags]
            public enum PackageFlag
            {
                None = 0,         // no special flags
                High = 1 << 0,   // high lod
                Med = 1 << 1,   // medium lod
                Low = 1 << 2,   // low lod

                Geometry = 1 << 3,   // geometry
                Material = 1 << 4,   // material
                Light = 1 << 5,   // light
                Settings = 1 << 6,   // settings
                Extras = 1 << 7,   // extras

                MaterialVariants = 1 << 8,   // material variants
                Luminaire = 1 << 9,   // luminaire

                Image = 1 << 16,  // render image
                Dependency = 1 << 17,  // dependency
            };

            public Package(ID id = default, int topRev = 0, int avail = 0,
                string name = null, string[] tokens = null, string[] files = null, int[] types = null)
            {
                // Lays the (lod, file index) pairs out in rows of NumExiatingLODs slots, one slot
                // per LOD in the order High, Med, Low, with -1 for a gap. The row count N is the
                // largest number of files any single LOD has. Example: pairs (High,0), (Low,3) and
                // (High,5) give N = 2 and [0, -1, 3, 5, -1, -1]. With no pairs N is 0 and the
                // result is empty.
                IEnumerable<int> FormTriplets(IEnumerable<KeyValuePair<int, int>> source)
                {
                    int N = existingLODs.Max(lod => source.Count(si => si.Key == lod));
                    int[] result = Enumerable.Repeat(-1, N * NumExiatingLODs).ToArray();
                    for (int ilod = 0; ilod < NumExiatingLODs; ilod++)
                    {
                        var ex = source.Where(si => si.Key == existingLODs[ilod]).Select(si => si.Value);
                        for (int fc = 0; fc < ex.Count(); fc++)
                            result[fc * NumExiatingLODs + ilod] = ex.ElementAt(fc);
                    }
                    return result;
                }

                Identity = id;
                Name = name;
                LatestRevision = topRev;
                Availability = (PackageAvailability)avail;

                // Missing or mismatched file arrays leave a package with identity, name, revision
                // and availability only. Files, LODs and lights keep their empty defaults, and
                // BoundingBox stays Unset.
                if (tokens == null || files == null || types == null)
                    return;
                if (tokens.Length != files.Length || tokens.Length != types.Length)
                    return;

                ResFiles = Array.AsReadOnly(files);

                List<KeyValuePair<int, int>> geomFiles = new List<KeyValuePair<int, int>>();
                List<KeyValuePair<int, int>> matFiles = new List<KeyValuePair<int, int>>();
                List<KeyValuePair<int, int>> lightFiles = new List<KeyValuePair<int, int>>();
                List<KeyValuePair<int, int>> luminaireFiles = new List<KeyValuePair<int, int>>();
                List<KeyValuePair<int, int>> varMatFiles = new List<KeyValuePair<int, int>>();
                for (int t = 0; t < types.Length; t++)
                {
                    // Only non-empty tokens reach the lookup used by GetResolvedFile; a repeated
                    // non-empty token makes Dictionary.Add throw.
                    if (!string.IsNullOrEmpty(tokens[t]))
                        ResFileLookUp.Add(tokens[t], files[t]);

                    // Example: a type of 10 (Geometry 8 plus Med 2) gives lod 2 and kind Geometry.
                    // Kinds not listed below, such as Image or Dependency, stay in ResFiles but
                    // join no group.
                    int lod = types[t] & 7;
                    switch ((PackageFlag)(types[t] & ~lod))
                    {
                        case PackageFlag.Geometry: geomFiles.Add(new KeyValuePair<int, int>(lod, t)); break;
                        case PackageFlag.Material: matFiles.Add(new KeyValuePair<int, int>(lod, t)); break;
                        case PackageFlag.Light: lightFiles.Add(new KeyValuePair<int, int>(lod, t)); break;
                        case PackageFlag.Luminaire: luminaireFiles.Add(new KeyValuePair<int, int>(lod, t)); break;
                        case PackageFlag.MaterialVariants: varMatFiles.Add(new KeyValuePair<int, int>(lod, t)); break;
                    }
                }

                int[] geom = FormTriplets(geomFiles).ToArray();
                if (geom.Any())
                {
                    // A LOD counts as present when the first row has a file for it, which holds
                    // for every LOD with at least one file; in the example above LODs is [0, 2].
                    // Because geom is non-empty, some slot of the first row is filled, so LODs[0]
                    // below exists.
                    LODs = Enumerable.Range(0, NumExiatingLODs).Where(i => geom[i] >= 0).ToList().AsReadOnly();
                    // Keeps the row layout of FormTriplets, mapping each index to its path and
                    // each gap to an empty string, so GeometryFiles[lod] is the first file for
                    // that LOD.
                    GeometryFiles = geom.Select(i => i >= 0 ? ResFiles[i] : "").ToList().AsReadOnly();

                    var firstLODFile = GeometryFiles[LODs[0]];
                    if (!string.IsNullOrEmpty(firstLODFile))
                    {
                        // Only the mesh bounding boxes of the proxy for the first present LOD are
                        // read. The result is the union of its voxel boxes and stays Empty when
                        // there are none.
                        VRay.Proxy.ReadData proxyData = VRay.Proxy.ReadFullData(new VRay.Proxy.ReadParams { file = firstLODFile }, new VRay.Proxy.ReadDataFlags { GeometryMeshesBBoxes = true });
                        if (proxyData != null)
                        {
                            BoundingBox box = BoundingBox.Empty;
                            foreach (var b in proxyData.geometryVoxelsBBoxes)
                                box.Union(VRayGlobal.ToRhino(b));

                            BoundingBox = box;
                        }
                    }
                }
                // Material rows come first, then material-variant rows, each row holding one path
                // per LOD or an empty string.
                int[] mats = FormTriplets(matFiles).Concat(FormTriplets(varMatFiles)).ToArray();
                MaterialFiles = mats.Select(i => i >= 0 ? ResFiles[i] : "").ToList().AsReadOnly();

                // Light rows come before luminaire rows; each row is one light file available in
                // up to three LODs.
                int[] lights = FormTriplets(lightFiles).Concat(FormTriplets(luminaireFiles)).ToArray();
                IEnumerable<string> lightFile = lights.Select(i => i >= 0 ? ResFiles[i] : "");

                var lightlayer = new List<PackageLight>();
                // Each row is read from its first non-empty slot, preferring High over Med over
                // Low. Every row built by FormTriplets has at least one filled slot, so First
                // finds one.
                for (int idx = 0; idx < lightFile.Count(); idx += NumExiatingLODs)
                {
                    string file = lightFile.Skip(idx).Take(NumExiatingLODs).First(f => !string.IsNullOrEmpty(f));
                    // An exception stops reading this file, but lights already added from it stay
                    // in the list, and the loop continues with the next row.
                    try
                    {
                        using (var sv = new StructuredVRMat(file))
                        {
                            foreach (var pluginId in sv.Plugins.Select(p => p.Id))
                            {
                                Meta meta = sv.GetMeta(pluginId);

                                // Only plugins whose type appears in lightParams become
                                // PackageLights; index 0 names the intensity parameter and index 1
                                // the color parameter.
                                if (lightParams.TryGetValue(meta.pluginType, out string[] pstrings))
                                {
                                    // The color falls back to black unless the value is a Color or
                                    // an AColor; for an AColor only its Color part is kept, so
                                    // alpha is dropped.
                                    Color color = Color.Black;
                                    var avalue = sv.GetValue(sv.GetParamId(pluginId, pstrings[1]));
                                    if (avalue is Color c)
                                        color = c;
                                    else if (avalue is AColor ac)
                                        color = ac.Color;

                                    // The enabled, intensity and transform values are cast
                                    // directly, so they must be stored as a bool, a float and a
                                    // VRay.Transform.
                                    lightlayer.Add(new PackageLight(file, meta.pluginName,
                                        (bool)sv.GetValue(sv.GetParamId(pluginId, "enabled")),
                                        (float)(pstrings[0] != null ? sv.GetValue(sv.GetParamId(pluginId, pstrings[0])) : 1f),
                                        (VRay.Transform)sv.GetValue(sv.GetParamId(pluginId, "transform")),
                                        color,
                                        pstrings[0], // intensity param
                                        pstrings[1]  // color param
                                        ));
                                }
                            }
                        }
                    }
                    catch (Exception e) { }
                }
                Lights = lightlayer.AsReadOnly();
            }

            /// <summary>
            /// Looks up the tokens given with the package info; returns false for an unknown token
            /// or one that was given empty.
            /// </summary>
            public bool GetResolvedFile(string token, out string file) => ResFileLookUp.TryGetValue(token, out file);

            public bool IsValid => Identity.IsValid && !string.IsNullOrEmpty(Name) && ResFileLookUp != null;
            public bool NeedsPurchase => Availability == PackageAvailability.Purchase;
            public bool NeedsDownload => Availability == PackageAvailability.Download;
            /// <summary>
            /// Compares the revision this package was fetched at with the newest revision the
            /// library reported for it.
            /// </summary>
            public bool NeedsUpdate => Identity.Revision < LatestRevision;

            public ID Identity { get; }
            public int LatestRevision { get; }
            public PackageAvailability Availability { get; }
            public BoundingBox BoundingBox { get; } = BoundingBox.Unset;
            public ReadOnlyCollection<string> ResFiles { get; } = Array.AsReadOnly(new string[0]);
            public ReadOnlyCollection<string> GeometryFiles { get; } = Array.AsReadOnly(new string[0]);
            public ReadOnlyCollection<string> MaterialFiles { get; } = Array.AsReadOnly(new string[0]);
            public ReadOnlyCollection<PackageLight> Lights { get; } = Array.AsReadOnly(new PackageLight[0]);

            public ReadOnlyCollection<int> LODs { get; } = Array.AsReadOnly(new int[0]);
            /// <summary>
            /// The number of LOD bits, High, Med and Low; it is the row width of every file list
            /// built by the constructor.
            /// </summary>
            public static int NumExiatingLODs => existingLODs.Length;

            private readonly Dictionary<string, string> ResFileLookUp = new Dictionary<string, string>();
            public string Name { get; }

            /// <summary>
            /// Maps a light plugin type to its intensity and color parameter names. SunLight uses
            /// other names, the IES lights use power, and LightAmbientMax has no intensity
            /// parameter.
            /// </summary>
            private static readonly Dictionary<string, string[]> lightParams = new Dictionary<string, string[]>
            {
                { "LightAmbient",    new[] { "intensity",            "color"       }},
                { "LightAmbientMax", new[] { null,                   "color"       }},
                { "LightDirect",     new[] { "intensity",            "color"       }},
                { "LightDirectMax",  new[] { "intensity",            "color"       }},
                { "LightDirectModo", new[] { "intensity",            "color"       }},
                { "LightDome",       new[] { "intensity",            "color"       }},
                { "LightIES",        new[] { "power",                "color"       }},
                { "LightIESMax",     new[] { "power",                "color"       }},
                { "LightMesh",       new[] { "intensity",            "color"       }},
                { "LightOmni",       new[] { "intensity",            "color"       }},
                { "LightOmniMax",    new[] { "intensity",            "color"       }},
                { "LightRectangle",  new[] { "intensity",            "color"       }},
                { "LightSphere",     new[] { "intensity",            "color"       }},
                { "LightSpot",       new[] { "intensity",            "color"       }},
                { "LightSpotMax",    new[] { "intensity",            "color"       }},
                { "LightLuminaire",  new[] { "intensity",            "color"       }},
                { "MayaLightDirect", new[] { "intensity",            "color"       }},
                { "SunLight",        new[] { "intensity_multiplier", "filter_color"}},
            };
            /// <summary>
            /// The LOD bit values in row order; FormTriplets compares keys against these exactly.
            /// </summary>
            private static readonly int[] existingLODs = { 1 << 0, 1 << 1, 1 << 2 };
        }

        /// <summary>
        /// One light plugin's values as read from a package file, together with the names of the
        /// parameters its intensity and color came from.
        /// </summary>
        public class PackageLight
        {
            public PackageLight(string file, string name, bool enabled, float intensity, VRay.Transform tr, Color clr,
                string iparam, string cparam)
            {
                File = file;
                Name = name;
                Enabled = enabled;
                Intensity = intensity;
                Transform = tr;
                Color = clr;
                IntensityParam = iparam;
                ColorParam = cparam;
            }

            public string File { get; }
            public string Name { get; }
            public bool Enabled { get; }
            public float Intensity { get; }
            public VRay.Transform Transform { get; }
            public Color Color { get; }
            public string IntensityParam { get; }
            public string ColorParam { get; }
        }

        /// <summary>
        /// These initializers run once, when the class is first used. Building Models and Materials
        /// enumerates the whole tag list twice, and either one is null if no tag has the matching
        /// label.
        /// </summary>
        public static string CurrentWorkingDirectory { get; } = VRayInterface.CosmosWorkingDirectory();
        public static Tag Models { get; } = GetTree("3D Models");
        public static Tag Materials { get; } = GetTree("Materials");

        /// <summary>
        /// Two-way id/name maps filled by every enumeration and query. When a name is reported
        /// again with a new id, NameToId points to the new id, while the old id keeps its entry in
        /// IdToName.
        /// </summary>
        private static readonly Dictionary<Guid, string> IdToName = new Dictionary<Guid, string>();
        private static readonly Dictionary<string, Guid> NameToId = new Dictionary<string, Guid>();
        /// <summary>
        /// Cached packages by guid, each with its revisions in ascending order, so the last entry
        /// is the newest.
        /// </summary>
        private static readonly Dictionary<Guid, SortedDictionary<int, Package>> packages = new Dictionary<Guid, SortedDictionary<int, Package>>();


        /// <summary>
        /// Builds the tree under the first tag whose label equals rootTag, or returns null. Tags
        /// arrive with id, parent id and sibling order, so children are first grouped per parent
        /// and only linked once all tags are known.
        /// </summary>
        private static Tag GetTree(string rootTag)
        {
            Tag root = null;
            Dictionary<int, SortedDictionary<int, Tag>> tags = new Dictionary<int, SortedDictionary<int, Tag>>();
            VRayInterface.CosmosEnumAllTags((id, parent, order, label) =>
            {
                var newTag = new Tag { label = label, id = id };
                if (root == null && label == rootTag)
                    root = newTag;

                if (tags.TryGetValue(parent, out SortedDictionary<int, Tag> newChildren))
                {
                    // A taken order slot moves the tag to the next free one: two siblings at order
                    // 2 end up at 2 and 3.
                    for (; newChildren.ContainsKey(order); order++) ;
                    newChildren.Add(order, newTag);
                }
                else
                    tags.Add(parent, new SortedDictionary<int, Tag> { { order, newTag } });
            });

            // Attaches each parent's children in ascending order and recurses into them; tags
            // outside the root's subtree are never linked.
            Tag CreateHierarchy(Tag parent)
            {
                if (tags.TryGetValue(parent.id, out SortedDictionary<int, Tag> subTags))
                    foreach (var idstag in subTags)
                        parent.subTags.AddLast(CreateHierarchy(idstag.Value));

                return parent;
            }

            if (root != null)
                CreateHierarchy(root);

            return root;
        }

        /// <summary>
        /// Adds a menu item for tag under owner and fills it recursively. The packages argument is
        /// the leaf map from GetAvailablePackages, not the package cache.
        /// </summary>
        public static void BuildDropDown(
            Tag tag,
            IDictionary<int, IEnumerable<string>> packages,
            ToolStrip owner,
            EventHandler handler = null)
        {
            // The item is added before its children are built. After recursing, child branches
            // whose drop-down ended up empty are removed, so branches with no packages anywhere
            // below them disappear. The item created at this level is kept, and only the caller's
            // level can prune it.
            var newItem = new ToolStripMenuItem(tag.label);
            // Add new item first
            owner.Items.Add(newItem);

            // Menu item branch
            if (tag.subTags.Count > 0)
            {
                // Recursive add child groups
                foreach (Tag child in tag.subTags)
                    BuildDropDown(child, packages, newItem.DropDown, handler);
                // Remove empty groups
                for (int i = newItem.DropDown.Items.Count - 1; i >= 0; i--)
                    if ((newItem.DropDown.Items[i] as ToolStripMenuItem).DropDown.Items.Count == 0)
                        newItem.DropDown.Items.RemoveAt(i);
            }
            // Menu item leaf
            else
            {
                // A leaf lists one entry per package name with the library icon, and all entries
                // share the same handler.
                if (packages.TryGetValue(tag.id, out var availables))
                    // Add available packages
                    foreach (var p in availables)
                        newItem.DropDown.Items.Add(p, Resource.Cosmos, handler);
            }
        }

        // Returns the package name, or the id as a string if the name is unknown
        public static string GetReprName(Guid id, bool query = true) => id == Guid.Empty ? null : GetName(id, query) ?? id.ToString();
        /// <summary>
        /// Checks the cache first. With query set, it asks the library, which records the pair on
        /// success, and the recursive call then finds the name cached. Returns null for an empty
        /// guid or an unknown id.
        /// </summary>
        public static string GetName(Guid id, bool query = true)
        {
            if (id == Guid.Empty)
                return null;

            if (IdToName.TryGetValue(id, out string value))
                return value;

            if (query)
                if (QueryPackage(new ID(id)) is Package package)
                    return GetName(package.Identity.Id);

            return null;
        }
        /// <summary>
        /// Follows the same pattern by name and returns Guid.Empty when the name is unknown or
        /// query is off. The name must not be null, because Dictionary lookups reject a null key.
        /// </summary>
        public static Guid GetId(string name, bool query = true)
        {
            if (NameToId.TryGetValue(name, out Guid value))
                return value;

            if (query)
                if (QueryPackage(name) is Package package)
                    return package.Identity.Id;

            return Guid.Empty;
        }
        /// <summary>
        /// Called for every package seen, so each map holds the most recently reported pairing.
        /// </summary>
        private static void SetIdNamePair(Guid id, string name)
        {
            IdToName[id] = name;
            NameToId[name] = id;
        }

        // Calls VRayInterface.CosmosEnumAllPackages and constructs a dictionary with id (leaf of the tag hierarchy) -> list of available packages
        public static Dictionary<int, IEnumerable<string>> GetAvailablePackages(Tag tag)
        {
            // Every enumerated package updates the id/name maps, even one outside tag. A package
            // is listed under only the first of its tags that is also a leaf of this subtree. When
            // nothing matches, FirstOrDefault yields 0, so packages without a matching leaf, or
            // matching only tag ids of 0 or below, are left out.
            var safeDict = new Dictionary<int, IEnumerable<string>>();
            IEnumerable<int> leaves = tag.AllLeaves;
            VRayInterface.CosmosEnumAllPackages((id, rev, name, size, tags) =>
            {
                SetIdNamePair(Guid.Parse(id), name);

                if (tags != null)
                {
                    int foundId = leaves.Intersect(tags).FirstOrDefault();
                    if (foundId > 0)
                    {
                        if (!safeDict.TryGetValue(foundId, out IEnumerable<string> list))
                        {
                            list = new List<string>();
                            safeDict.Add(foundId, list);
                        }

                        (list as ICollection<string>).Add(name);
                    }
                }
            });

            return safeDict;
        }

        /// <summary>
        /// Removes just one cached revision. An emptied revision map stays, so a later GetPackage
        /// with revision 0 falls through to a query.
        /// </summary>
        public static void DropPackage(ID packId)
        {
            if (packages.TryGetValue(packId.Id, out SortedDictionary<int, Package> revisions))
                revisions.Remove(packId.Revision);
        }
        /// <summary>
        /// Revision 0 returns the highest cached revision, and any other revision must be cached
        /// exactly. On a miss it queries the library if allowed, which also caches the result.
        /// </summary>
        public static Package GetPackage(ID packId, bool query = true)
        {
            if (!packId.IsValid)
                return null;

            if (packages.TryGetValue(packId.Id, out SortedDictionary<int, Package> revisions))
            {
                if (packId.Revision == 0 && revisions.Count > 0) // 0 revision stands for the latest
                {
                    var latest = revisions.Last();
                    return latest.Value;
                }
                else if (revisions.TryGetValue(packId.Revision, out var targetPackage))
                    return targetPackage;
            }

            return query ? QueryPackage(packId) : null;
        }
        /// <summary>
        /// An invalid ID returns false without contacting the library; otherwise the result is the
        /// library's success flag.
        /// </summary>
        public static bool DownloadPacakge(ID packId) => packId.IsValid && VRayInterface.CosmosDownloadPackage(packId.Id.ToString(), packId.Revision, null);

        /// <summary>
        /// The info callback builds package. Only on success is it recorded in the name maps and
        /// the cache, but whatever the callback built is returned either way.
        /// </summary>
        private static Package QueryPackage(ID packId)
        {
            if (!packId.IsValid)
                return null;

            Package package = null;
            bool succ = VRayInterface.CosmosGetPackageInfo(packId.Id.ToString(), packId.Revision, null,
                (id, rev, topRev, avail, name, cnt, tokens, files, types) =>
                {
                    package = new Package(new ID(id, rev), topRev, avail, name, tokens, files, types);
                });

            if (succ)
            {
                SetIdNamePair(package.Identity.Id, package.Name);
                SetPackage(package);
            }

            return package;
        }
        /// <summary>
        /// Looks a package up by name, passing no id and revision 0, then records and caches it
        /// like the id overload.
        /// </summary>
        private static Package QueryPackage(string name)
        {
            if (name == null)
                return null;

            Package package = null;
            bool succ = VRayInterface.CosmosGetPackageInfo(null, 0, name,
                (id, rev, topRev, avail, pname, cnt, tokens, files, types) =>
                {
                    package = new Package(new ID(id, rev), topRev, avail, pname, tokens, files, types);
                });

            if (succ)
            {
                SetIdNamePair(package.Identity.Id, package.Name);
                SetPackage(package);
            }

            return package;
        }

        /// <summary>
        /// First checks cached packages for an exact path in ResFiles. Only when a root is given
        /// does it enumerate every package under it and query each one, which can take many library
        /// calls.
        /// </summary>
        public static Package GetPackageFromReprFileName(string fileName, Tag root = null)
        {
            // 1. Firstly search in known packages
            foreach (var revseq in packages.Values)
                if (revseq.Values.FirstOrDefault(p => p.ResFiles.Contains(fileName)) is Package pack)
                    return pack;

            // 2. If not found search in all (could take a lot of time)
            if (root != null)
                foreach (var p in CosmosInterface.GetAvailablePackages(root).Values)
                    foreach (var pl in p)
                    {
                        // GetId resolves the name from the maps just filled by
                        // GetAvailablePackages, and revision 0 makes GetPackage return the newest
                        // cached or queried revision.
                        var package = CosmosInterface.GetPackage(new CosmosInterface.ID(CosmosInterface.GetId(pl)), true);
                        if (package != null && package.ResFiles.Contains(fileName))
                            return package;
                    }

            return null;
        }
        // Only sets when all the required information is there
        private static void SetPackage(Package package)
        {
            // Packages without a valid guid are not cached; a package at a revision already cached
            // replaces the old one.
            if (package == null || !package.Identity.IsValid)
                return;

            if (packages.TryGetValue(package.Identity.Id, out SortedDictionary<int, Package> revisions))
                revisions[package.Identity.Revision] = package;
            else
                packages[package.Identity.Id] = new SortedDictionary<int, Package> { { package.Identity.Revision, package } };
        }
    }

    /// <summary>
    /// Carries the names added and removed, each list also available joined by semicolons.
    /// </summary>
    class SwarmLifeChangedEventArgs : EventArgs
    {
        public SwarmLifeChangedEventArgs(
            IEnumerable<string> born,
            IEnumerable<string> died)
        {
            Born = born;
            Died = died;
        }

        public IEnumerable<string> Born { get; private set; }
        public IEnumerable<string> Died { get; private set; }

        /// <summary>
        /// An empty list joins to an empty string.
        /// </summary>
        public string AllBorn => string.Join(";", Born);
        public string AllDied => string.Join(";", Died);
    }
}
