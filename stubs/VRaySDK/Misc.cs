// Stand-in for the renderer SDK's smaller parts: settings enums, scatter reader, texture sampler, and the SDK namespaces only imported.
using System;
using System.Collections.Generic;
using System.Linq;
using VRay.Plugins;

namespace VRay.Plugins
{
    public enum SettingsImageSamplerType { Fixed = 0, Bucket = 1, Progressive = 3 }
    public enum SettingsGIType { IrradianceMap = 0, DMCMC = 2, LightCache = 3 }
    public enum SettingsColorMappingType { Linear = 0, VRay = 6 }
    public enum SettingsOptionsRTDrCacheLimitType { None = 0, Age = 1, Size = 2 }
    public enum VRayColorMode { Raw = 0, sRGB = 1, ACEScg = 2 }

    public static class GeomUtils
    {
        public class ScatterData { public List<int> topo = new List<int>(); public List<Transform> transforms = new List<Transform>(); }

        /// <summary>A plain scatter: instances of the root models (parent -1) in turn, placed on target mesh vertices picked by the seed;
        /// each instance lists its model's objects (the root's children, or the root alone) with the instance transform.</summary>
        public static ScatterData ReadScatterData(GeomScatter scatter)
        {
            var data = new ScatterData();
            var parents = scatter.ModelParents ?? new int[0];
            var roots = parents.Select((p, i) => (p, i)).Where(x => x.p == -1).Select(x => x.i).ToList();
            var points = (scatter.Targets ?? new object[0]).OfType<Node>().Where(n => n.Geometry is GeomStaticMesh)
                .SelectMany(n => ((GeomStaticMesh)n.Geometry).Vertices?.Select(v => n.Transform * v) ?? new Vector[0]).ToList();
            int count = scatter.InstanceCountLimit > 0 ? scatter.InstanceCountLimit : scatter.SurfaceRandomCount;
            var random = new Random(scatter.Seed);
            for (int k = 0; k < count && roots.Count > 0 && points.Count > 0; k++)
            {
                int root = roots[k % roots.Count]; var t = new Transform(Matrix.Identity, points[random.Next(points.Count)]);
                var objects = parents.Select((p, i) => (p, i)).Where(x => x.p == root).Select(x => x.i).DefaultIfEmpty(root);
                foreach (var o in objects) { data.topo.Add(o); data.transforms.Add(t); }
            }
            return data;
        }
    }
}

namespace VRay
{
    /// <summary>Samples a texture plugin: a plain texture's colour parameter, the same at every (u, v).</summary>
    public class UVTextureSampler : IDisposable
    {
        VRayRenderer renderer;
        public bool SetupRenderer(VRayRenderer r) { renderer = r; return true; }
        public bool ReleaseRenderer(out VRayRenderer r) { r = renderer; renderer = null; return r != null; }
        public bool Sample(IPluginRef texture, float u, float v, ref AColor result)
        {
            foreach (var value in texture?.Plugin.values.Values ?? Enumerable.Empty<object>())
                if (value is AColor a) { result = a; return true; }
                else if (value is Color c) { result = new AColor(c); return true; }
            return false;
        }
        public void Dispose() => renderer = null;
    }
}

namespace VRaySDK { internal static class Namespace { } }
namespace VRaySDK.Plugins { internal static class Namespace { } }
namespace VRayRhino { internal static class Namespace { } }
namespace VRayRT { internal static class Namespace { } }
namespace VRayService { internal static class Namespace { } }
namespace RemoteClient { internal static class Namespace { } }
namespace RhinoInside.Resources { internal static class Namespace { } }
namespace VRay.Proto { internal static class Namespace { } }
namespace VRay.Proxies { internal static class Namespace { } }
namespace VRay.Fields { internal static class Namespace { } }
