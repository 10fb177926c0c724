// Stand-in for the scene reading of the viewer's native scene library: turns the plain scene text into records.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using VRScene;
using Action = colibri.Action;

namespace selratia
{
    /// <summary>
    /// Turns parsed scene plugins into a queue of create records, each a closure that hands one
    /// prebuilt object to an IPluginChangeHandler. The constructor indexes plugins by name, queues
    /// the scene settings and then each RenderView's camera and optional animation, adds a null to
    /// close that first poll, and then queues the rest with GeomStaticMesh plugins ahead of the
    /// others; types outside the handled cases and material list add nothing. Parameter lookups
    /// ignore underscores and case, take the last matching entry and read a keyframed value's first
    /// key. Mesh, bitmap and instance arrays are pinned and their GCHandles go into the caller's
    /// list, so the pointers in the records stay valid while those handles stay allocated.
    /// </summary>
    internal class SceneReader
    {
        readonly Dictionary<string, ScenePlugin> byName = new Dictionary<string, ScenePlugin>();
        readonly List<GCHandle> pins;
        readonly string dir;
        /// <summary>The records in the order they are handed over; a null ends a poll.</summary>
        public readonly List<Func<IPluginChangeHandler, PluginChangeResult>> Records = new List<Func<IPluginChangeHandler, PluginChangeResult>>();

        static readonly string[] MaterialTypes = { "MtlSingleBRDF", "BRDFVRayMtl", "BRDFDiffuse", "BRDFLight", "MtlMulti", "MtlVRayBlend", "MtlWrapper" };
        static readonly string[] MeshTypes = { "GeomStaticMesh" };

        public SceneReader(List<ScenePlugin> plugins, string path, List<GCHandle> pins)
        {
            this.pins = pins;
            dir = Path.GetDirectoryName(Path.GetFullPath(path));
            foreach (var p in plugins)
                byName[p.Name] = p;
            var settings = Settings(plugins);
            Add(h => h.Handle(Action.Create, settings));
            foreach (var p in plugins.Where(p => p.Type == "RenderView"))
                Read(p, settings);
            Add(null); // the settings and cameras come in a poll of their own: they place and scale all that follows
            foreach (var p in plugins.Where(p => p.Type != "RenderView").OrderBy(p => MeshTypes.Contains(p.Type) ? 0 : 1)) // the library hands meshes over before the nodes that use them
                Read(p, settings);
        }

        void Add(Func<IPluginChangeHandler, PluginChangeResult> record) => Records.Add(record);

        void Read(ScenePlugin p, SceneSettings settings)
        {
            switch (p.Type)
            {
                case "GeomStaticMesh": var g = Mesh(p); Add(h => h.Handle(Action.Create, g)); break;
                case "Node": var n = Node(p); Add(h => h.Handle(Action.Create, n)); break;
                case "RenderView":
                    var c = Camera(p);
                    Add(h => h.Handle(Action.Create, c));
                    if (CameraAnimation(p) is colibri.Animation anim) Add(h => h.Handle(Action.Create, anim));
                    break;
                case "Instancer": var inst = Instancer(p); Add(h => h.Handle(Action.Create, inst)); break;
                case "VRayClipper": // a clipping plane: the plugin's transform
                    var clip = new ColibriNode { name = p.Name, clipper = 1, worldMatrix = Transform(p), active = I(p, "enabled", 1) };
                    Add(h => h.Handle(Action.Create, clip));
                    break;
                case "Decal":
                    var decal = new ColibriDecal { name = p.Name, baseMaterial = Ref(p, "base_material")?.Name ?? Str(p, "base_material"), decalMaterialName = Ref(p, "decal_material")?.Name ?? Str(p, "decal_material"),
                        mask = Tex(p, "mask", "mask", 1), width = F(p, "width", 1), height = F(p, "height", 1), length = F(p, "length", 1), worldMatrix = Transform(p), isEnabled = I(p, "enabled", 1) };
                    Add(h => h.Handle(Action.Create, decal));
                    break;
                case "CustomExporterData":
                    var d = new CustomExporterData { name = Str(p, "name") ?? p.Name, data = Str(p, "data") };
                    Add(h => h.Handle(Action.Create, d));
                    break;
                case "LightOmni":
                case "LightSphere":
                    var o = new OmniLight { name = p.Name, transform = Transform(p), color = Color(p, "color", 1), intensity = F(p, "intensity", 1),
                        units = I(p, "units", 0), enabled = I(p, "enabled", 1), castShadows = I(p, "shadows", 1), invisible = I(p, "invisible", 0),
                        shpereRadius = p.Type == "LightSphere" ? F(p, "radius", 1) : 0 };
                    Add(h => h.Handle(Action.Create, o));
                    break;
                case "LightRectangle":
                    var r = new RectAreaLight { name = p.Name, transform = Transform(p), color = Color(p, "color", 1), intensity = F(p, "intensity", 1),
                        units = I(p, "units", 0), enabled = I(p, "enabled", 1), castShadows = I(p, "shadows", 1), invisible = I(p, "invisible", 0),
                        width = F(p, "u_size", 1), height = F(p, "v_size", 1), isDisc = I(p, "is_disc", 0) };
                    Add(h => h.Handle(Action.Create, r));
                    break;
                case "LightSpot":
                    float cone = F(p, "cone_angle", (float)(Math.PI / 4)), penumbra = F(p, "penumbra_angle", 0);
                    var s = new SpotLight { name = p.Name, transform = Transform(p), color = Color(p, "color", 1), intensity = F(p, "intensity", 1),
                        units = I(p, "units", 0), enabled = I(p, "enabled", 1), castShadows = I(p, "shadows", 1), angle = cone, penumbraAngle = penumbra,
                        fullSpotAngle = cone + Math.Abs(penumbra), aspect = 1, shape = SpotLightShape.SpotCircleCone };
                    Add(h => h.Handle(Action.Create, s));
                    break;
                case "LightDirect":
                case "MayaLightDirect":
                    var dl = new DirectLight { name = p.Name, transform = Transform(p), color = Color(p, "color", 1), intensity = F(p, "intensity", 1),
                        units = I(p, "units", 0), enabled = I(p, "enabled", 1), castShadows = I(p, "shadows", 1), shadowRadius = F(p, "shadowRadius", 0) };
                    Add(h => h.Handle(Action.Create, dl));
                    break;
                case "LightIES":
                    var file = Str(p, "ies_file");
                    var path = file == null ? null : Path.Combine(dir, file);
                    var ies = new IESLight { name = p.Name, transform = Transform(p), color = Color(p, "color", 1), intensity = F(p, "power", F(p, "intensity", 1)),
                        units = I(p, "units", 0), enabled = I(p, "enabled", 1), castShadows = I(p, "shadows", 1), iesFileName = file,
                        iesFileData = path != null && File.Exists(path) ? File.ReadAllText(path) : null };
                    Add(h => h.Handle(Action.Create, ies));
                    break;
                default:
                    if (MaterialTypes.Contains(p.Type))
                    {
                        var m = Material(p);
                        Add(h => h.Handle(Action.Create, m));
                    }
                    break;
            }
        }

        // --- parameters ---

        static string Norm(string key) => key.Replace("_", "").ToLowerInvariant();
        static string Raw(ScenePlugin p, string key) => p?.Params.LastOrDefault(kv => Norm(kv.Key) == Norm(key)).Value;
        /// <summary>A parameter's value; of a keyframed one, the first key's value.</summary>
        static SceneValue V(ScenePlugin p, string key)
        {
            var v = Raw(p, key) is string t ? SceneValue.Parse(t) : null;
            return v != null && v.Call == "interpolate" && v.Args.Count > 0 && v.Args[0].Args.Count > 1 ? v.Args[0].Args[1] : v;
        }
        static double[] Nums(ScenePlugin p, string key) => V(p, key)?.Numbers().ToArray() ?? new double[0];
        static float F(ScenePlugin p, string key, float def) { var n = Nums(p, key); return n.Length > 0 ? (float)n[0] : def; }
        static int I(ScenePlugin p, string key, int def) => (int)F(p, key, def);
        static string Str(ScenePlugin p, string key) { var v = V(p, key); return v == null || v.IsCall ? null : v.Atom; }

        static Vec3 Color(ScenePlugin p, string key, float def)
        {
            var n = Nums(p, key);
            return n.Length >= 3 ? new Vec3((float)n[0], (float)n[1], (float)n[2]) : n.Length == 1 ? new Vec3((float)n[0], (float)n[0], (float)n[0]) : new Vec3(def, def, def);
        }

        /// <summary>A Transform(Matrix(x axis, y axis, z axis), offset) as a Mat4, identity where unset.</summary>
        internal static Mat4 ToMat4(double[] n)
        {
            if (n.Length < 12)
                return Mat4.Identity;
            return new Mat4 { m00 = (float)n[0], m10 = (float)n[1], m20 = (float)n[2], m01 = (float)n[3], m11 = (float)n[4], m21 = (float)n[5],
                m02 = (float)n[6], m12 = (float)n[7], m22 = (float)n[8], m03 = (float)n[9], m13 = (float)n[10], m23 = (float)n[11], m33 = 1 };
        }

        static Mat4 Transform(ScenePlugin p) => ToMat4(Nums(p, "transform"));

        /// <summary>The plugin a parameter names (without an ::output suffix; quoted where the name holds a space), null for numbers and calls.</summary>
        ScenePlugin Ref(ScenePlugin p, string key)
        {
            var v = V(p, key);
            if (v == null || v.IsCall)
                return null;
            byName.TryGetValue(v.Atom.Split(new[] { "::" }, StringSplitOptions.None)[0], out var target);
            return target;
        }

        IntPtr Pin(Array data)
        {
            var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            pins.Add(handle);
            return handle.AddrOfPinnedObject();
        }

        // --- records ---

        ColibriGeometry Mesh(ScenePlugin p)
        {
            var verts = Nums(p, "vertices");
            var faces = Nums(p, "faces").Select(d => (int)d).ToArray();
            var normals = Nums(p, "normals");
            var faceNormals = Nums(p, "faceNormals").Select(d => (int)d).ToArray();
            var ids = Nums(p, "face_mtlIDs").Select(d => (int)d).ToArray();
            double[] uvs = null;
            int[] uvFaces = null;
            var channels = V(p, "map_channels");
            if (channels != null && channels.Args.Count > 0 && channels.Args[0].Args.Count >= 3)
            {
                uvs = channels.Args[0].Args[1].Numbers().ToArray();
                uvFaces = channels.Args[0].Args[2].Numbers().Select(d => (int)d).ToArray();
            }
            // One vertex per face corner, so that positions, normals and uvs indexed apart share one index.
            int corners = faces.Length, tris = corners / 3;
            var pos = new float[corners * 3];
            var nrm = normals.Length > 0 && (faceNormals.Length == corners || normals.Length == verts.Length) ? new float[corners * 3] : null;
            var uv = uvs != null ? new float[corners * 3] : null;
            for (int c = 0; c < corners; c++)
                for (int k = 0; k < 3; k++)
                {
                    pos[c * 3 + k] = (float)verts[faces[c] * 3 + k];
                    if (nrm != null)
                        nrm[c * 3 + k] = (float)normals[(faceNormals.Length == corners ? faceNormals[c] : faces[c]) * 3 + k];
                    if (uv != null)
                        uv[c * 3 + k] = (float)uvs[(uvFaces.Length == corners ? uvFaces[c] : faces[c]) * 3 + k];
                }
            var submeshIds = ids.Length == tris ? ids.Distinct().OrderBy(i => i).ToArray() : new[] { 0 };
            var submeshes = submeshIds.Select(id =>
            {
                var tri = Enumerable.Range(0, tris).Where(t => ids.Length != tris || ids[t] == id).SelectMany(t => new[] { t * 3, t * 3 + 1, t * 3 + 2 }).ToArray();
                return new SubmeshTriangles { numTriangles = tri.Length / 3, triangles = Pin(tri) };
            }).ToArray();
            return new ColibriGeometry { name = p.Name, numVertices = corners, vertices = Pin(pos), normals = nrm != null ? Pin(nrm) : IntPtr.Zero,
                uvs = uv != null ? Pin(uv) : IntPtr.Zero, numSubmeshes = submeshes.Length, submeshes = submeshes };
        }

        /// <summary>A Node; on a GeomPlane an infinite plane, on a GeomDisplacedMesh its mesh with the displacement. No material gives an empty name.</summary>
        ColibriNode Node(ScenePlugin p)
        {
            var geometry = Ref(p, "geometry");
            var disp = geometry?.Type == "GeomDisplacedMesh" ? geometry : null;
            var uvScale = Nums(p, "uv_scale");
            return new ColibriNode { name = p.Name, geometry = disp != null ? Ref(disp, "mesh")?.Name : geometry?.Name ?? Str(p, "geometry"), material = Ref(p, "material")?.Name ?? Str(p, "material") ?? "",
                worldMatrix = Transform(p), active = I(p, "visible", 1), isInfinitePlane = geometry?.Type == "GeomPlane" ? 1 : 0, parent = Ref(p, "parent")?.Name ?? Str(p, "parent"),
                lodName = Str(p, "lod_name"), lodLevel = I(p, "lod_level", 0), lodType = (ColibriNode.LodType)I(p, "lod_type", 0),
                uvScale = uvScale.Length >= 4 ? new Vec4((float)uvScale[0], (float)uvScale[1], (float)uvScale[2], (float)uvScale[3]) : default,
                displacement = disp == null ? default : new ColibriNode.Displacement { name = disp.Name, map = Tex(disp, "displacement_tex_color", "displacement", 0),
                    amount = F(disp, "displacement_amount", 1), maxSubdivisions = I(disp, "max_subdivs", 256) },
                furData = Ref(p, "fur") is ScenePlugin fur ? new ColibriNode.Fur { mesh = Mesh(fur), assetName = Str(p, "fur_asset"), length = F(p, "fur_length", 1), worldMatrix = Transform(p) } : default };
        }

        /// <summary>instances=List(List(node, Transform(...)), ...): each node's instances take one run of the transforms.</summary>
        unsafe Instancer Instancer(ScenePlugin p)
        {
            var items = (V(p, "instances")?.Args ?? new List<SceneValue>()).Where(a => a.Args.Count >= 2).GroupBy(a => a.Args[0].Atom).ToArray();
            var transforms = items.SelectMany(g => g.Select(a => ToMat4(a.Args[1].Numbers().ToArray()))).ToArray();
            int start = 0;
            var nodes = items.Select(g => { var d = new InstanceData { nodeName = g.Key, start = start, numInstances = g.Count() }; start += d.numInstances; return d; }).ToArray();
            return new Instancer { name = p.Name, visible = I(p, "visible", 1), numNodes = nodes.Length, nodes = nodes, tranforms = (Mat4*)Pin(transforms) };
        }

        ColibriMaterial Material(ScenePlugin p)
        {
            if (p.Type == "MtlWrapper" && Ref(p, "base_material") is ScenePlugin wrapped) // the material it wraps, under the wrapper's name
            {
                var w = Material(wrapped);
                w.name = p.Name;
                return w;
            }
            var m = new ColibriMaterial { name = p.Name };
            if (p.Type == "MtlMulti")
            {
                var names = (V(p, "mtls_list")?.Args ?? new List<SceneValue>()).Select(a => a.Atom).ToArray();
                m.type = MaterialType.Multi;
                m.numSubmats = names.Length;
                m.submaterials = names.Select(n => new ColibriMaterial.Submaterial { name = n, mask = Tex(null, null, "mask", 1) }).ToArray();
            }
            else if (p.Type == "MtlVRayBlend")
            {
                var names = new[] { Ref(p, "base_material")?.Name }.Concat((V(p, "coat_materials")?.Args ?? new List<SceneValue>()).Select(a => a.Atom)).ToArray();
                m.type = MaterialType.Layered;
                m.numSubmats = names.Length;
                m.submaterials = names.Select(n => new ColibriMaterial.Submaterial { name = n, mask = Tex(null, null, "mask", 1) }).ToArray();
            }
            var brdf = p.Type == "MtlSingleBRDF" ? Ref(p, "brdf") : p;
            if (brdf?.Type == "BRDFLight")
                m.type = MaterialType.BRDFLight;
            m.diffuse = Tex(brdf, brdf?.Type == "BRDFLight" ? "color" : brdf?.Type == "BRDFDiffuse" ? "color" : "diffuse", "diffuse", 0.5f);
            m.selfIllumination = Raw(brdf, "self_illumination") != null ? Tex(brdf, "self_illumination", "self_illumination", 0) : new ColibriTexture { slotName = "self_illumination" };
            m.reflect = Tex(brdf, "reflect", "reflect", 0);
            m.reflectGlossiness = Tex(brdf, "reflect_glossiness", "reflect_glossiness", 1);
            m.ior = Tex(brdf, "fresnel_ior", "ior", 1.6f);
            m.metalness = Tex(brdf, "metalness", "metalness", 0);
            m.coat = Tex(brdf, "coat_amount", "coat", 0);
            m.opacity = Tex(brdf, "opacity", "opacity", 1);
            m.refract = Tex(brdf, "refract", "refract", 0);
            m.refractGlossiness = Tex(brdf, "refract_glossiness", "refract_glossiness", 1);
            m.fog = Tex(brdf, "fog_color", "fog", 1);
            m.translucency = Tex(brdf, "translucency_color", "translucency", 0);
            m.bump = new ColibriTexture { slotName = "bump" };
            m.fogMult = F(brdf, "fog_mult", 1);
            if (I(brdf, "fresnel", 0) != 0)
                m.flags |= MaterialFlags.Fresnel;
            if (m.opacity.type == ColibriTexture.Type.Bitmap)
                m.transparencyType = ColibriMaterial.Transparency.OpacityBitmap;
            else if (m.refract.color.x + m.refract.color.y + m.refract.color.z > 0)
                m.transparencyType = ColibriMaterial.Transparency.Refraction;
            return m;
        }

        /// <summary>A slot: a texture plugin (bitmap or sky), a colour or a number, else the default grey level.</summary>
        ColibriTexture Tex(ScenePlugin p, string key, string slot, float def)
        {
            var t = new ColibriTexture { slotName = slot, type = ColibriTexture.Type.Color, uvMatrix = Mat4.Identity, postCcGamma = 1, preCcGamma = 1, gain = new Vec3(1, 1, 1),
                proceduralParams = Mat4.Identity, randomizerVarianceParams = Mat4.Identity, color = new Vec4(def, def, def, 1) };
            var target = key == null ? null : Ref(p, key);
            if (target == null)
            {
                var c = Color(p, key ?? "", def);
                var n = key == null ? new double[0] : Nums(p, key);
                t.color = new Vec4(c.x, c.y, c.z, n.Length >= 4 ? (float)n[3] : 1);
                return t;
            }
            t.Name = target.Name;
            if (target.Type == "TexSky")
                t.type = ColibriTexture.Type.TexSky;
            else if (target.Type == "TexBitmap")
            {
                t.type = ColibriTexture.Type.Bitmap;
                var buffer = Ref(target, "bitmap");
                var file = Str(buffer ?? target, "file");
                t.bitmap = Bitmap(file == null ? null : Path.Combine(dir, file));
            }
            else
                t.color = new Vec4(def, def, def, 1);
            return t;
        }

        /// <summary>An image file as 8-bit RGBA rows, bottom row first; no data where the file cannot be read.</summary>
        ColibriBitmap Bitmap(string file)
        {
            var result = new ColibriBitmap { fileName = file, type = ColibriBitmap.ColorType.RGBA };
            if (file == null || !File.Exists(file))
                return result;
            try
            {
                using (var image = new Bitmap(file))
                {
                    int w = image.Width, h = image.Height;
                    var data = image.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                    var bgra = new byte[w * h * 4];
                    for (int y = 0; y < h; y++)
                        Marshal.Copy(data.Scan0 + (h - 1 - y) * data.Stride, bgra, y * w * 4, w * 4);
                    image.UnlockBits(data);
                    for (int i = 0; i < bgra.Length; i += 4)
                        (bgra[i], bgra[i + 2]) = (bgra[i + 2], bgra[i]);
                    result.width = (uint)w;
                    result.height = (uint)h;
                    result.data = Pin(bgra);
                }
            }
            catch (Exception) { }
            return result;
        }

        /// <summary>A keyframed camera transform (key times are frames) as one sample a frame from frame 0 to the last key, linear between keys.</summary>
        static colibri.Animation? CameraAnimation(ScenePlugin view)
        {
            var v = Raw(view, "transform") is string t ? SceneValue.Parse(t) : null;
            if (v?.Call != "interpolate" || v.Args.Count < 2)
                return null;
            var keys = v.Args.Select(k => (f: k.Args[0].Number, m: ToMat4(k.Args[1].Numbers().ToArray()))).ToArray();
            var data = Enumerable.Range(0, (int)keys.Last().f + 1).Select(f =>
            {
                int i = Math.Max(0, Array.FindLastIndex(keys, k => k.f <= f));
                return i == keys.Length - 1 ? keys[i].m : Mat4.Lerp(keys[i].m, keys[i + 1].m, (float)Math.Max(0, (f - keys[i].f) / (keys[i + 1].f - keys[i].f)));
            }).ToArray();
            return new colibri.Animation { name = view.Name + "::transform", propertyName = "transform", pluginType = colibri.Animation.PluginType.Camera, totalFrames = data.Length, matData = data };
        }

        selratia.Camera Camera(ScenePlugin view)
        {
            var units = byName.Values.FirstOrDefault(p => p.Type == "SettingsUnitsInfo");
            var physical = byName.Values.FirstOrDefault(p => p.Type == "CameraPhysical");
            var up = Nums(units, "scene_upDir");
            return new selratia.Camera { name = view.Name, transform = Transform(view), fovH = F(view, "fov", (float)(Math.PI / 4)),
                orthographic = I(view, "orthographic", 0), orthographicWidth = F(view, "orthographicWidth", 1), zoom = F(physical, "zoom_factor", 1),
                focusDistance = F(physical, "focus_distance", 1), metersScale = F(units, "meters_scale", 1), photometricScale = F(units, "photometric_scale", 0.002094395f),
                upAxis = up.Length >= 3 ? new Vec3((float)up[0], (float)up[1], (float)up[2]) : new Vec3(0, 0, 1) };
        }

        SceneSettings Settings(List<ScenePlugin> plugins)
        {
            ScenePlugin Of(string type) => plugins.FirstOrDefault(p => p.Type == type);
            var output = Of("SettingsOutput");
            var env = Of("SettingsEnvironment");
            var sun = Of("SunLight");
            var physical = Of("CameraPhysical");
            var s = new SceneSettings { outputSize = new IVec2 { x = I(output, "img_width", 640), y = I(output, "img_height", 480) },
                gamma = F(Of("SettingsColorMapping"), "gamma", 1), colorMappingExposure = new Vec3(1, 1, 1) };
            s.environment.background = EnvTex(env, "bg");
            s.environment.indirect = EnvTex(env, "gi");
            if (sun != null)
            {
                var m = Transform(sun);
                s.sun = new SceneSettings.Sun { enabled = I(sun, "enabled", 1), intensity = F(sun, "intensity_multiplier", 1), size = F(sun, "size_multiplier", 1),
                    dir = new Vec3(-m.m02, -m.m12, -m.m22) }; // the light travels along -z
            }
            if (physical != null)
                s.physicalCamera = new SceneSettings.PhysicalCamera { enabled = 1, exposureEnabled = I(physical, "exposure", 1), dofEnabled = I(physical, "use_dof", 0),
                    iso = F(physical, "ISO", 100), aperture = F(physical, "f_number", 8), speed = F(physical, "shutter_speed", 300), vignetting = F(physical, "vignetting", 1),
                    focusDistance = F(physical, "focus_distance", 200), whiteBalance = Color(physical, "white_balance", 1) };
            return s;
        }

        /// <summary>The environment's background (bg) or lighting (gi) slot: its texture, or its colour when one is set.</summary>
        ColibriTexture EnvTex(ScenePlugin env, string prefix)
        {
            var key = Ref(env, prefix + "_tex") != null ? prefix + "_tex" : prefix + "_color";
            var t = Tex(env, key, prefix, 0);
            if (Raw(env, key) == null)
                t.type = ColibriTexture.Type.Null;
            var mult = F(env, prefix + "_tex_mult", 1);
            t.gain = new Vec3(mult, mult, mult);
            return t;
        }
    }
}
