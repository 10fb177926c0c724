// Stand-in for the game engine's entity packages (Unity.Entities/Transforms/Rendering/Collections/Jobs/Burst/Profiling): an in-memory EntityManager.
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;

namespace Unity.Collections
{
    /// <summary>
    /// Keeps each entity as a dictionary from component type to boxed value, and answers queries by
    /// scanning every entity. NativeArray and NativeSlice are views on managed arrays. Allocator
    /// lacks TempJob and Persistent, and the allocators passed in are ignored.
    /// </summary>
    public enum Allocator { Invalid, None, Temp }

    // a view on a managed array (shared by the copies of the struct)
    public struct NativeArray<T> : IDisposable where T : struct
    {
        internal T[] array;
        internal NativeArray(T[] shared) { array = shared; }
        public T this[int i] { get => array[i]; set => array[i] = value; }
        /// <summary>
        /// Dispose does nothing, so the array stays usable afterwards; the engine frees the memory
        /// and, with safety checks on, fails on later use. No Length property is given.
        /// </summary>
        public void Dispose() { }
    }

    public struct NativeSlice<T> where T : struct
    {
        readonly T[] array;
        readonly int start;
        public int Length { get; }
        public NativeSlice(NativeArray<T> array, int start, int length) { this.array = array.array; this.start = start; Length = length; }
        public T this[int i] { get => array[start + i]; set => array[start + i] = value; }
    }
}

// Namespaces the files import without using a name of them; a type makes each exist in the assembly.
namespace Unity.Collections.LowLevel.Unsafe { internal static class Namespace { } }
namespace Unity.Jobs { internal static class Namespace { } }
namespace Unity.Burst { internal static class Namespace { } }
namespace Unity.Profiling { internal static class Namespace { } }

namespace Unity.Entities
{
    public interface IComponentData { }
    public interface ISharedComponentData { }
    public struct Prefab : IComponentData { }
    public struct Disabled : IComponentData { }

    public struct Entity : IEquatable<Entity>
    {
        public int Index, Version;
        public bool Equals(Entity o) => Index == o.Index && Version == o.Version;
        public override bool Equals(object o) => o is Entity e && Equals(e);
        public override int GetHashCode() => Index * 397 ^ Version;
        public static bool operator ==(Entity a, Entity b) => a.Equals(b);
        public static bool operator !=(Entity a, Entity b) => !a.Equals(b);
        public override string ToString() => $"Entity({Index}:{Version})";
    }

    public struct ComponentType
    {
        public Type Type;
        public static implicit operator ComponentType(Type t) => new ComponentType { Type = t };
    }

    public struct EntityArchetype { internal ComponentType[] types; }

    public enum EntityQueryOptions { Default = 0, IncludePrefab = 1, IncludeDisabled = 2 }
    public class EntityQueryDesc
    {
        public ComponentType[] All = new ComponentType[0], Any = new ComponentType[0], None = new ComponentType[0];
        public EntityQueryOptions Options;
    }

    public class EntityQuery : IDisposable
    {
        internal EntityManager manager;
        internal EntityQueryDesc desc;
        internal List<object> filters = new List<object>();
        public void SetSharedComponentFilter<T>(T value) where T : struct, ISharedComponentData { filters.Clear(); filters.Add(value); }
        public int CalculateEntityCount() => Matches().Count();
        internal IEnumerable<Entity> Matches() => manager.entities.Where(p => Match(p.Value)).Select(p => p.Key).ToList();
        bool Match(Dictionary<Type, object> c)
        {
            bool Has(ComponentType t) => c.ContainsKey(t.Type);
            if (!desc.Options.HasFlag(EntityQueryOptions.IncludePrefab) && c.ContainsKey(typeof(Prefab))) return false;
            if (!desc.Options.HasFlag(EntityQueryOptions.IncludeDisabled) && c.ContainsKey(typeof(Disabled))) return false;
            return desc.All.All(Has) && (desc.Any.Length == 0 || desc.Any.Any(Has)) && !desc.None.Any(Has)
                && filters.All(f => c.TryGetValue(f.GetType(), out var v) && Equals(v, f));
        }
        public void Dispose() { }
    }

    public class EntityManager
    {
        internal readonly Dictionary<Entity, Dictionary<Type, object>> entities = new Dictionary<Entity, Dictionary<Type, object>>();
        int next = 1;
        Dictionary<Type, object> C(Entity e) => entities.TryGetValue(e, out var c) ? c : throw new ArgumentException(e + " does not exist");

        public EntityArchetype CreateArchetype(params ComponentType[] types) => new EntityArchetype { types = types.ToArray() };
        public Entity CreateEntity(params ComponentType[] types)
        {
            // Indices only grow and Version stays 1, whereas the engine reuses freed indices with
            // a raised version.
            var e = new Entity { Index = next++, Version = 1 };
            entities[e] = types.ToDictionary(t => t.Type, t => Activator.CreateInstance(t.Type));
            return e;
        }
        public Entity CreateEntity(EntityArchetype archetype) => CreateEntity(archetype.types ?? new ComponentType[0]);
        public void DestroyEntity(Entity e) => entities.Remove(e);
        public void DestroyEntity(EntityQuery q) { foreach (var e in q.Matches()) entities.Remove(e); }

        public bool HasComponent<T>(Entity e) => C(e).ContainsKey(typeof(T));
        public void AddComponentData<T>(Entity e, T data) where T : IComponentData => C(e)[typeof(T)] = data;
        public void SetComponentData<T>(Entity e, T data) where T : IComponentData
        {
            var c = C(e);
            if (!c.ContainsKey(typeof(T))) throw new ArgumentException($"{e} has no {typeof(T).Name}");
            c[typeof(T)] = data;
        }
        public T GetComponentData<T>(Entity e) where T : IComponentData => C(e).TryGetValue(typeof(T), out var v) ? (T)v : throw new ArgumentException($"{e} has no {typeof(T).Name}");
        public void AddSharedComponentData<T>(Entity e, T data) where T : struct, ISharedComponentData => C(e)[typeof(T)] = data;
        public void SetSharedComponentData<T>(Entity e, T data) where T : struct, ISharedComponentData => SetComponentDataAny(e, data);
        /// <summary>
        /// A missing shared component gives default here; the engine throws.
        /// </summary>
        public T GetSharedComponentData<T>(Entity e) where T : struct, ISharedComponentData => C(e).TryGetValue(typeof(T), out var v) ? (T)v : default;
        void SetComponentDataAny(Entity e, object data) { var c = C(e); if (!c.ContainsKey(data.GetType())) throw new ArgumentException($"{e} has no {data.GetType().Name}"); c[data.GetType()] = data; }
        public void SetEnabled(Entity e, bool enabled) { if (enabled) C(e).Remove(typeof(Disabled)); else C(e)[typeof(Disabled)] = new Disabled(); }

        public Entity Instantiate(Entity src)
        {
            var e = CreateEntity();
            foreach (var p in C(src)) if (p.Key != typeof(Prefab)) entities[e][p.Key] = p.Value;
            return e;
        }
        public NativeArray<Entity> Instantiate(Entity src, int count, Allocator allocator)
        {
            var a = new Entity[count];
            for (int i = 0; i < count; i++) a[i] = Instantiate(src);
            return new NativeArray<Entity>(a);
        }
        public EntityQuery CreateEntityQuery(EntityQueryDesc desc) => new EntityQuery { manager = this, desc = desc };
        public EntityQuery CreateEntityQuery(params ComponentType[] types) => CreateEntityQuery(new EntityQueryDesc { All = types });
    }

    public class World
    {
        static World defaultWorld;
        /// <summary>
        /// The world is made on first read; in the engine this stays null until a default world is
        /// set up.
        /// </summary>
        public static World DefaultGameObjectInjectionWorld { get => defaultWorld ?? (defaultWorld = new World("Default World")); set => defaultWorld = value; }
        // the rendering's bounds step of each frame: a mesh entity's world box from its local box and its LocalToWorld
        internal static void UpdateBounds()
        {
            foreach (var c in defaultWorld?.EntityManager.entities.Values ?? Enumerable.Empty<Dictionary<Type, object>>())
                if (c.ContainsKey(typeof(Unity.Rendering.WorldRenderBounds)) && c.TryGetValue(typeof(Unity.Rendering.RenderBounds), out var b) && c.TryGetValue(typeof(Unity.Transforms.LocalToWorld), out var l))
                {
                    var m = ((Unity.Transforms.LocalToWorld)l).Value;
                    var box = ((Unity.Rendering.RenderBounds)b).Value;
                    var e = math.abs(m.c0.xyz) * box.Extents.x + math.abs(m.c1.xyz) * box.Extents.y + math.abs(m.c2.xyz) * box.Extents.z;
                    c[typeof(Unity.Rendering.WorldRenderBounds)] = new Unity.Rendering.WorldRenderBounds { Value = new AABB { Center = math.mul(m, new float4(box.Center, 1)).xyz, Extents = e } };
                }
        }
        public string Name { get; }
        public EntityManager EntityManager { get; } = new EntityManager();
        public World(string name) { Name = name; }
    }

    public class BlobAssetStore : IDisposable { public void Dispose() { } }
    public class GameObjectConversionSettings
    {
        public World DestinationWorld;
        /// <summary>
        /// The blob asset store is ignored.
        /// </summary>
        public static GameObjectConversionSettings FromWorld(World world, BlobAssetStore store) => new GameObjectConversionSettings { DestinationWorld = world };
    }
}

namespace Unity.Transforms
{
    using Unity.Entities;
    public struct LocalToWorld : IComponentData
    {
        public float4x4 Value;
    }
    public struct LocalToParent : IComponentData { public float4x4 Value; }
    public struct Parent : IComponentData { public Entity Value; }
    public struct WorldToLocal_Tag : IComponentData { }
}

namespace Unity.Rendering
{
    using Unity.Entities;
    using UnityEngine.Rendering;
    public struct RenderMesh : ISharedComponentData, IEquatable<RenderMesh>
    {
        public Mesh mesh;
        public Material material;
        public int subMesh;
        public int layer;
        public ShadowCastingMode castShadows;
        public bool receiveShadows;
        public bool needMotionVectorPass;
        public uint layerMask;
        public bool Equals(RenderMesh o) => mesh == o.mesh && material == o.material && subMesh == o.subMesh && layer == o.layer && castShadows == o.castShadows && receiveShadows == o.receiveShadows && needMotionVectorPass == o.needMotionVectorPass && layerMask == o.layerMask;
        public override bool Equals(object o) => o is RenderMesh r && Equals(r);
        public override int GetHashCode() => (mesh?.GetHashCode() ?? 0) ^ (material?.GetHashCode() ?? 0) ^ subMesh;
    }
    public struct RenderBounds : IComponentData { public AABB Value; }
    public struct WorldRenderBounds : IComponentData { public AABB Value; }
    public struct MeshLODGroupComponent : IComponentData
    {
        public float4 LODDistances0;
        public float3 LocalReferencePoint;
    }
    public struct MeshLODComponent : IComponentData { public Entity Group; public int LODMask; }
    public struct PerInstanceCullingTag : IComponentData { }
    public struct BlendProbeTag : IComponentData { }
    public struct BuiltinMaterialPropertyUnity_MatrixPreviousM : IComponentData { }
    public struct BuiltinMaterialPropertyUnity_MotionVectorsParams : IComponentData { public float4 Value; }
    public struct BuiltinMaterialPropertyUnity_RenderingLayer : IComponentData { public uint4 Value; }
    public struct BuiltinMaterialPropertyUnity_WorldTransformParams : IComponentData { public float4 Value; }
}

namespace UnityEngine.SceneManagement { internal static class Namespace { } }
namespace UnityEngine.Assertions { internal static class Namespace { } }
