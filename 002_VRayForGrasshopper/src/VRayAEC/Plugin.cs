/*
 * Wraps one node of a native scene as a lightweight pair of scene and id, with no native resource
 * of its own. It reads metadata (name, type, category, version) and parameter metadata through
 * native queries. It enumerates parameters with `Iterator` and reads or writes values through
 * `Value` objects bound to the same scene. It also forwards serialization, duplication, file and
 * handler operations to `Scene` or to native calls. It copies its settings onto a live renderer
 * plugin. An id of 0 marks an invalid wrapper, and most members assume a non-null scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace VRayAEC
{
    [DebuggerDisplay("{Name} {Type,nq} ({Id}, v{Version})")]
    internal class Plugin : IEnumerable<IntPtr>, IEquatable<Plugin>
    {
      public Plugin() { }
      /// <summary>
      /// Copies only the scene reference and id, so both wrappers refer to the same native node.
      /// </summary>
      public Plugin(Plugin plg) { scene = plg.scene; id = plg.id; }
      public Plugin(Value value) : this(value.Plugin) { }
      public Plugin(Scene scene, int id) { this.scene = scene; this.id = id; }

      /// <summary>
      /// Lets a wrapper be tested directly in conditions; a zero id counts as false.
      /// </summary>
      public static bool operator true(Plugin p) { return p.IsValid; }
      public static bool operator false(Plugin p) { return p.IsNotValid; }
      public static implicit operator int(Plugin p) { return p.Id; }

      public bool  IsValid    { get { return Id != 0; } }
      public bool  IsNotValid { get { return !IsValid; } }
      public int   Id         { get { return id; } }
      /// <summary>
      /// Each of `Name`, `Type` and `Category` runs its own native metadata lookup and returns null
      /// when that lookup fails. Reading several of them calls the native side several times;
      /// `NameTypeCategory` gets all three in one call.
      /// </summary>
      public string Name
      {
        get {
          string name, type, category;
          if(!NameTypeCategory(out name, out type, out category)) {
            return null;
          }
          return name;
        }
      }
      public string Type
      {
        get {
          string name, type, category;
          if(!NameTypeCategory(out name, out type, out category)) {
            return null;
          }
          return type;
        }
      }
      public string Category {
        get {
          string name, type, category;
          if(!NameTypeCategory(out name, out type, out category)) {
            return null;
          }
          return category;
        }
      }
      /// <summary>
      /// Returns 0 when the metadata lookup fails. The setter passes a one-element id array with
      /// count 1 to the batch version call.
      /// </summary>
      public int Version
      {
        get {
          string name, type, category;
          int version;
          if(!NativeMethods.VRayAEC_Scene_PluginMeta(scene.NativeHandle, id,
                                                     out name, out type,
                                                     out category,
                                                     out version)) {
            return 0;
          }
          return version;
        }
        set {
          NativeMethods.VRayAEC_Scene_SetVersion(scene.NativeHandle, value, 1, new[]{ id });
        }
      }
      /// <summary>
      /// Depends on `Name`, which is null when the metadata lookup fails.
      /// </summary>
      public bool IsAsset
      {
        get { return Scene.IsAsset(Name); }
      }

      public bool NameTypeCategory(out string name, out string type,
                                   out string category)
      {
        int version;
        return NativeMethods.VRayAEC_Scene_PluginMeta(scene.NativeHandle, id,
                                                      out name, out type,
                                                      out category,
                                                      out version);
      }

      public uint HashCode(int flags = 0)
      {
        return (uint)NativeMethods.VRayAEC_Scene_PluginHashCode(scene.NativeHandle, id, flags);
      }

      public bool IsOfType(string type)
      {
        return IsOfTypes(new[]{type});
      }

      public bool IsOfCategory(string category)
      {
        return IsOfCategories(new[]{category});
      }

      /// <summary>
      /// Returns false without any native call when the list is null or empty. Otherwise it
      /// compares the plugin's type to each entry with default string equality, which is exact and
      /// case-sensitive. The list is enumerated twice, by `Any` and by `Contains`.
      /// </summary>
      public bool IsOfTypes(IEnumerable<string> types)
      {
        string name, type, category;
        return types != null && types.Any() && NameTypeCategory(out name, out type, out category) &&
               types.Contains(type);
      }

      public bool IsOfCategories(IEnumerable<string> categories)
      {
        string name, type, category;
        return categories != null && categories.Any() && NameTypeCategory(out name, out type, out category) &&
               categories.Contains(category);
      }

      public int ParamId(string name)
      {
        return NativeMethods.VRayAEC_Scene_Param(scene.NativeHandle, id, name);
      }

      /// <summary>
      /// Whatever param id the native create call returns is wrapped in a `Value` bound to this
      /// plugin's scene. The flags choose custom, file or seed handling of the new param.
      /// </summary>
      public Value ParamOrCreate(string name, string type, bool custom,
                                 bool file = false, bool seed = false)
      {
        return new Value(scene, NativeMethods.VRayAEC_Scene_CreateParam(scene.NativeHandle, Id, name, type, custom, file, seed));
      }

      public bool DeleteParam(string paramName)
      {
        return DeleteParam(ParamId(paramName));
      }
      public bool DeleteParam(int paramId)
      {
        return NativeMethods.VRayAEC_Scene_DeleteParam(Scene.NativeHandle, paramId);
      }
      /// <summary>
      /// After this call the wrapper is cleared to a null scene and id 0, so `IsValid` turns false
      /// and members that dereference the scene throw `NullReferenceException`. Other copies of the
      /// wrapper keep the old id.
      /// </summary>
      public bool DeleteMe(bool family = true, bool refs = true)
      {
        bool res = Scene.DeletePlugin(id, family, refs);
        scene = null;
        id = 0;
        return res;
      }

      public bool Rename(string newName, bool renameFamily = true, bool renameRefs = true)
      {
        return NativeMethods.VRayAEC_Scene_RenamePlugin(scene.NativeHandle, id, newName, renameFamily, renameRefs);
      }

      /// <summary>
      /// For an invalid wrapper the graph gets a null scene.
      /// </summary>
      public PluginGraph Graph
      {
        get { return new PluginGraph(id != 0 ? scene : null, id); }
      }

      /// <summary>
      /// Flag bit 0x10000 drops regular params and 0x20000 drops user-data params; with both set
      /// nothing is yielded. With neither set, each id is yielded right after the iterator lookup,
      /// and the later check cannot yield it again. For example, with flags 0x20000 only params
      /// whose metadata says `isUserData` is false come out. The sequence is lazy, and the `using`
      /// releases the native iterator when enumeration ends or is abandoned.
      /// </summary>
      public IEnumerable<Int32> GetParams(int flags = 0)
      {
        var noParams   = (flags & 0x10000) != 0;
        var noUserData = (flags & 0x20000) != 0;
        if(noParams && noUserData) {
          yield break;
        }

        var sceneHandle = this.Scene.NativeHandle;
        using(IEnumerator<IntPtr> iter = GetEnumerator()) {
          while(iter.MoveNext()) {
            IntPtr itr = iter.Current;
            int paramId;
            if(!NativeMethods.VRayAEC_Iterator_ParamMeta(itr, out paramId)) {
              continue;
            }

            if(!noParams && !noUserData) {
              yield return paramId;
            }

            string name, type;
            bool isUserData, customTextureHandler;
            if(!NativeMethods.VRayAEC_Scene_ParamMeta(sceneHandle, paramId,
                                                      out name, out type,
                                                      out isUserData,
                                                      out customTextureHandler)) {
              continue;
            }

            if(noUserData && !isUserData || noParams && isUserData) {
              yield return paramId;
            }
          }
        }
      }

      /// <summary>
      /// 0x20000 excludes user data, so only regular params are listed.
      /// </summary>
      public IEnumerable<Int32> ParamIds
      {
        get { return GetParams(0x20000); }
      }

      public IEnumerable<Int32> UserDataParamIds
      {
        get { return GetParams(0x10000); }
      }

      public IEnumerable<Int32> AllParamIds
      {
        get { return GetParams(); }
      }

      /// <summary>
      /// Unlike `GetParams`, every entry here needs both metadata lookups even without filtering. A
      /// param whose scene metadata lookup fails can appear in `AllParamIds` but not in
      /// `AllParamNames`.
      /// </summary>
      public IEnumerable<string> GetParamNames(int flags = 0)
      {
        bool noParams   = (flags & 0x10000) != 0;
        bool noUserData = (flags & 0x20000) != 0;
        if(noParams && noUserData) {
          yield break;
        }

        var sceneHandle = this.Scene.NativeHandle;
        using(IEnumerator<IntPtr> iter = GetEnumerator()) {
          while(iter.MoveNext()) {
            var    itr = iter.Current;
            int    paramId;
            string paramName;
            bool   isUserData;
            string paramType;
            bool   customTextureHandler;
            if(NativeMethods.VRayAEC_Iterator_ParamMeta(itr, out paramId)) {
              if(NativeMethods.VRayAEC_Scene_ParamMeta(sceneHandle, paramId,
                                                       out paramName, out paramType,
                                                       out isUserData,
                                                       out customTextureHandler)) {
                if(!noParams && !noUserData || noUserData && !isUserData || noParams && isUserData) {
                  yield return paramName;
                }
              }
            }
          }
        }
      }

      /// <summary>
      /// 131072 is 0x20000 and 65536 is 0x10000, the same exclusion bits as in `GetParams`:
      /// `ParamNames` drops user data and `UserDataParamNames` drops regular params.
      /// </summary>
      public IEnumerable<string> ParamNames
      {
        get { return GetParamNames(131072); }
      }
      public IEnumerable<string> UserDataParamNames
      {
        get { return GetParamNames(65536); }
      }
      public IEnumerable<string> AllParamNames
      {
        get { return GetParamNames(); }
      }

      public Scene  Scene          { get { return scene; } }

      /// <summary>
      /// The name overloads resolve the id with a native lookup on every call. For repeated writes
      /// to one param, resolve the id once and use the int overloads.
      /// </summary>
      public bool   SetValue(string paramName, bool   value) { return SetValue(ParamId(paramName), value); }
      public bool   SetValue(string paramName, int    value) { return SetValue(ParamId(paramName), value); }
      public bool   SetValue(string paramName, float  value) { return SetValue(ParamId(paramName), value); }
      public bool   SetValue(string paramName, double value) { return SetValue(ParamId(paramName), value); }
      public bool   SetValue(string paramName, string value) { return SetValue(ParamId(paramName), value); }
      public bool   SetValue(string paramName, Value  value) { return SetValue(ParamId(paramName), value); }
      public bool   SetValue(string paramName, VRay.Color      value) { return SetValue(ParamId(paramName), value); }
      public bool   SetValue(string paramName, VRay.Vector     value) { return SetValue(ParamId(paramName), value); }
      public bool   SetValue(string paramName, VRay.AColor     value) { return SetValue(ParamId(paramName), value); }
      public bool   SetValue(string paramName, VRay.Matrix     value) { return SetValue(ParamId(paramName), value); }
      public bool   SetValue(string paramName, VRay.Transform  value) { return SetValue(ParamId(paramName), value); }

      public bool   SetValue(string paramName, IEnumerable<bool>   listValue) { return SetValue(ParamId(paramName), listValue); }
      public bool   SetValue(string paramName, IEnumerable<int>    listValue) { return SetValue(ParamId(paramName), listValue); }
      public bool   SetValue(string paramName, IEnumerable<float>  listValue) { return SetValue(ParamId(paramName), listValue); }
      public bool   SetValue(string paramName, IEnumerable<float>  listValue, int numCmp) { return SetValue(ParamId(paramName), listValue, numCmp); }
      public bool   SetValue(string paramName, IEnumerable<double> listValue) { return SetValue(ParamId(paramName), listValue); }
      public bool   SetValue(string paramName, IEnumerable<string> listValue) { return SetValue(ParamId(paramName), listValue); }
      public bool   SetValue(string paramName, IEnumerable<VRay.Color>      listValue) { return SetValue(ParamId(paramName), listValue); }
      public bool   SetValue(string paramName, IEnumerable<VRay.Vector>     listValue) { return SetValue(ParamId(paramName), listValue); }
      public bool   SetValue(string paramName, IEnumerable<VRay.AColor>     listValue) { return SetValue(ParamId(paramName), listValue); }
      public bool   SetValue(string paramName, IEnumerable<VRay.Matrix>     listValue) { return SetValue(ParamId(paramName), listValue); }
      public bool   SetValue(string paramName, IEnumerable<VRay.Transform>  listValue) { return SetValue(ParamId(paramName), listValue); }

      /// <summary>
      /// Each value is wrapped in a temporary `Value` and written with `SetTo` against this
      /// plugin's scene; the result is whatever `SetTo` reports.
      /// </summary>
      public bool   SetValue(int paramId, bool   value) { return new Value(value).SetTo(Scene, paramId); }
      public bool   SetValue(int paramId, int    value) { return new Value(value).SetTo(Scene, paramId); }
      public bool   SetValue(int paramId, float  value) { return new Value(value).SetTo(Scene, paramId); }
      public bool   SetValue(int paramId, double value) { return new Value(value).SetTo(Scene, paramId); }
      public bool   SetValue(int paramId, string value) { return new Value(value).SetTo(Scene, paramId); }
      /// <summary>
      /// An existing `Value` is written as given, without a new wrapper.
      /// </summary>
      public bool   SetValue(int paramId, Value  value) { return value.SetTo(Scene, paramId); }
      public bool   SetValue(int paramId, VRay.Color      value) { return new Value(value).SetTo(Scene, paramId); }
      public bool   SetValue(int paramId, VRay.Vector     value) { return new Value(value).SetTo(Scene, paramId); }
      public bool   SetValue(int paramId, VRay.AColor     value) { return new Value(value).SetTo(Scene, paramId); }
      public bool   SetValue(int paramId, VRay.Matrix     value) { return new Value(value).SetTo(Scene, paramId); }
      public bool   SetValue(int paramId, VRay.Transform  value) { return new Value(value).SetTo(Scene, paramId); }

      public bool   SetValue(int paramId, IEnumerable<bool>   listValue) { return new Value(listValue).SetTo(Scene, paramId); }
      public bool   SetValue(int paramId, IEnumerable<int>    listValue) { return new Value(listValue).SetTo(Scene, paramId); }
      public bool   SetValue(int paramId, IEnumerable<float>  listValue) { return new Value(listValue).SetTo(Scene, paramId); }
      public bool   SetValue(int paramId, IEnumerable<float>  listValue, int numCmp) { return new Value(listValue, numCmp).SetTo(Scene, paramId); }
      public bool   SetValue(int paramId, IEnumerable<double> listValue) { return new Value(listValue).SetTo(Scene, paramId); }
      public bool   SetValue(int paramId, IEnumerable<string> listValue) { return new Value(listValue).SetTo(Scene, paramId); }
      public bool   SetValue(int paramId, IEnumerable<VRay.Color>      listValue) { return new Value(listValue).SetTo(Scene, paramId); }
      public bool   SetValue(int paramId, IEnumerable<VRay.Vector>     listValue) { return new Value(listValue).SetTo(Scene, paramId); }
      public bool   SetValue(int paramId, IEnumerable<VRay.AColor>     listValue) { return new Value(listValue).SetTo(Scene, paramId); }
      public bool   SetValue(int paramId, IEnumerable<VRay.Matrix>     listValue) { return new Value(listValue).SetTo(Scene, paramId); }
      public bool   SetValue(int paramId, IEnumerable<VRay.Transform>  listValue) { return new Value(listValue).SetTo(Scene, paramId); }

      public bool   SetListValue(string paramName, IEnumerable<float> listValue, int numCmp)
      {
        return SetListValue(ParamId(paramName), listValue, numCmp);
      }

      /// <summary>
      /// The element count is `Count() / numCmp` in integer division, so 10 floats with `numCmp` 3
      /// give a count of 3. A `numCmp` of 0 throws `DivideByZeroException`. The sequence is
      /// enumerated once for `Count` and again by `Value`.
      /// </summary>
      public bool   SetListValue(int paramId, IEnumerable<float> listValue, int numCmp)
      {
        return new Value(listValue, numCmp, listValue.Count() / numCmp).SetTo(Scene, paramId);
      }

      /// <summary>
      /// The returned `Value` is bound to the scene and param id rather than holding a copy. The
      /// indexer setter writes through it with `Set`.
      /// </summary>
      public Value  Value(int paramId)             { return new Value(scene, paramId); }
      public Value  Value(string paramName)        { return Value(ParamId(paramName)); }
      public Value  this[int paramId]              { get { return Value(paramId); } set { Value(paramId).Set(value); } }
      public Value  this[string paramName]         { get { return this[ParamId(paramName)]; } set { this[ParamId(paramName)] = value; } }

      public bool   IsUserData(string paramName)   { return IsUserData(ParamId(paramName)); }
      /// <summary>
      /// False both when the param is not user data and when the metadata lookup fails.
      /// </summary>
      public bool   IsUserData(int paramId)
      {
        bool   customTextureHandler;
        string paramName, type;
        bool   isUserData;
        return NativeMethods.VRayAEC_Scene_ParamMeta(this.Scene.NativeHandle, paramId, out paramName,
                                           out type, out isUserData,
                                           out customTextureHandler) && isUserData;

      }
      public bool   IsFileHandler(string paramName){ return IsFileHandler(ParamId(paramName)); }
      /// <summary>
      /// True only when the metadata lookup succeeds and reports a custom texture handler.
      /// </summary>
      public bool   IsFileHandler(int paramId)
      {
        bool   customTextureHandler;
        string paramName, type;
        bool   isUserData;
        return NativeMethods.VRayAEC_Scene_ParamMeta(this.Scene.NativeHandle, paramId, out paramName,
                                           out type, out isUserData,
                                           out customTextureHandler) && customTextureHandler;
      }
      /// <summary>
      /// `ParamName` and `ParamType` return null when the metadata lookup fails.
      /// </summary>
      public string ParamName(int paramId)
      {
        string   type;
        bool     isUserData;
        string   paramName;
        bool     customTextureHandler;
        if(!NativeMethods.VRayAEC_Scene_ParamMeta(this.Scene.NativeHandle, paramId, out paramName,
                                                  out type, out isUserData,
                                                  out customTextureHandler)) {
          return null;
        }
        return paramName;
      }
      public string ParamType(string paramName)    { return ParamType(ParamId(paramName)); }
      public string ParamType(int paramId)
      {
        string   paramName;
        bool     isUserData;
        string   type;
        bool     customTextureHandler;
        if(!NativeMethods.VRayAEC_Scene_ParamMeta(this.Scene.NativeHandle, paramId, out paramName,
                                                  out type, out isUserData,
                                                  out customTextureHandler)) {
          return null;
        }
        return type;
      }

      /// <summary>
      /// Serializes only this node, with no graph walk.
      /// </summary>
      public string Serialize(IOFormat format, int flags = 0)
      {
        return Scene.Serialize(format, new[]{ id }, flags);
      }
      /// <summary>
      /// Walks the graph from this node with bit 262144 added to the walk flags, then exports the
      /// collected ids with the caller's flags unchanged. The UTF-8 text is read from the allocator
      /// before the `using` releases it; null means the export failed.
      /// </summary>
      public string Serialize(IOFormat format, GraphWalkingMode walkMode, int flags = 0)
      {
        var pluginIds = (Graph.Walk(walkMode, flags | 262144)).PluginIds.ToArray();
        using(StringAllocator str = new StringAllocator()) {
          return NativeMethods.VRayAEC_Scene_Export(Scene.NativeHandle,
                                                    pluginIds.Length,
                                                    pluginIds,
                                                    format,
                                                    flags,
                                                    str.AllocBytes,
                                                    IntPtr.Zero) ? str.Utf8 : null;
        }
      }


      /// <summary>
      /// The native callback gets a fresh `Scene` wrapper around the scene pointer it passes. A
      /// null `sceneMod` turns the callback into a no-op.
      /// </summary>
      public bool SaveVRMat(string filename, string filesDir, string category = null, string preview = null, SceneDelegate sceneMod = null)
      {
        return NativeMethods.VRayAEC_Scene_ExportVRMat(Scene.NativeHandle, Id, filename, filesDir,
                                                  category, preview, (s, _) => sceneMod?.Invoke(new Scene(s)), IntPtr.Zero);
      }

      public void DeleteLegacyParams()
      {
        Scene.DeleteLegacyParams(new[]{ Id });
      }

      public void DeleteDynamicUserData()
      {
        Scene.DeleteDynamicUserData(new[]{ Id });
      }

      /// <summary>
      /// The id from the native duplicate call is wrapped without checks, so test `IsValid` on the
      /// result.
      /// </summary>
      public Plugin Duplicate(string newName = null, bool includeRefs = true, bool familyOnly = true)
      {
        return new Plugin(Scene, NativeMethods.VRayAEC_Scene_DuplicateTree(Scene.NativeHandle, Id, newName, includeRefs, familyOnly));
      }

      /// <summary>
      /// `Seed` and the handler methods below pass a one-element id array with count 1 to the batch
      /// native calls.
      /// </summary>
      public void Seed(int flags = 0)
      {
        NativeMethods.VRayAEC_Scene_SeedPlugins(Scene.NativeHandle, 1, new[]{ Id }, flags);
      }

      public ValueTypes ValueType(string paramName)
      {
        return ValueType(ParamId(paramName));
      }
      public ValueTypes ValueType(int paramId)
      {
        return NativeMethods.VRayAEC_Scene_ValueType(Scene.NativeHandle, paramId);
      }

      public bool SetDefaults()
      {
        return NativeMethods.VRayAEC_Scene_SetPluginDefaults(Scene.NativeHandle, Id);
      }

      /// <summary>
      /// Uses the same export path as `Serialize`, with the debug format and flags 0, for this node
      /// alone.
      /// </summary>
      public string DebugDump()
      {
        using(StringAllocator str = new StringAllocator()) {
          return NativeMethods.VRayAEC_Scene_Export(Scene.NativeHandle,
                                                    1, new[]{ Id },
                                                    IOFormat.Debug,
                                                    0,
                                                    str.AllocBytes,
                                                    IntPtr.Zero) ? str.Utf8 : null;
        }
      }

      public void ResolveRelativePaths()
      {
        NativeMethods.VRayAEC_Scene_ResolveRelativePaths(Scene.NativeHandle, 1, new[] { Id });
      }

      public void GenHandlers()
      {
        NativeMethods.VRayAEC_Scene_GenHandlers(Scene.NativeHandle, 1, new[] { Id });
      }
      public void GenHandler(int paramId)
      {
        NativeMethods.VRayAEC_Scene_GenHandler(Scene.NativeHandle, Id, paramId);
      }
      public void GenHandler(string paramName)
      {
        GenHandler(ParamId(paramName));
      }

      public void GenInvHandlers()
      {
        NativeMethods.VRayAEC_Scene_GenInverseHandlers(Scene.NativeHandle, 1, new[] { Id });
      }
      public void GenInvHandler(int paramId)
      {
        NativeMethods.VRayAEC_Scene_GenInverseHandler(Scene.NativeHandle, Id, paramId);
      }
      public void GenInvHandler(string paramName)
      {
        GenInvHandler(ParamId(paramName));
      }

      public IEnumerable<string> Files
      {
        get { return Scene.Files(new[] { Id }); }
      }
      public void RelinkFiles(int depth = 3)
      {
        Scene.RelinkFiles(depth, new[] { Id });
      }
      public void RelinkFiles(ResolveFilePathDelegate resolver)
      {
        Scene.RelinkFiles(new[] { Id }, resolver);
      }

      /// <summary>
      /// Uses `EliminateCRefs` with `false` as its second argument, while `EliminateCRefs()` below
      /// relies on that argument's default.
      /// </summary>
      public int CRefsCount
      {
        get { return Scene.EliminateCRefs(new[] { Id }, false); }
      }

      public int EliminateCRefs()
      {
        return Scene.EliminateCRefs(new[] { Id });
      }

      /// <summary>
      /// Returns false only when the scene is null or the target plugin is invalid; otherwise it
      /// returns true however many params were copied. User-data params, params with failed
      /// metadata and params with empty names are skipped, and `cb` can veto each remaining name.
      /// Params are copied in native iteration order, and `foreach` disposes the iterator at the
      /// end.
      /// </summary>
      public bool ExportToPlugin(VRay.Plugins.Plugin plugin, QueryDoExportDelegate cb = null)
      {
        if(null == scene || !plugin.IsValid()) {
          return false;
        }

        IntPtr handle = scene.NativeHandle;
        foreach(IntPtr itr in this) {
          int paramId;
          if(!NativeMethods.VRayAEC_Iterator_ParamMeta(itr, out paramId)) {
            continue;
          }

          bool   isUserData;
          string paramName;
          bool   customTextureHandler;
          string paramType;
          if(!NativeMethods.VRayAEC_Scene_ParamMeta(handle, paramId, out paramName, out paramType,
                                                    out isUserData,
                                                    out customTextureHandler) || isUserData) {
            continue;
          }

          if(!String.IsNullOrEmpty(paramName)) {
            if(null == cb || cb.Invoke(paramName)) {
              Value(paramId).ExportToPlugin(plugin, paramName);
            }
          }
        }

        return true;
      }

      /// <summary>
      /// Each call returns a new `Iterator` that allocates nothing until its first `MoveNext`. It
      /// yields native iterator handles, not param ids; read the id with
      /// `VRayAEC_Iterator_ParamMeta`.
      /// </summary>
      public IEnumerator<IntPtr> GetEnumerator()
      {
        return new Iterator(scene, id);
      }

      System.Collections.IEnumerator IEnumerable.GetEnumerator()
      {
        return new Iterator(scene, id);
      }

      /// <summary>
      /// Equality means the same scene id and plugin id. `other` and both scenes must be non-null,
      /// or a `NullReferenceException` is thrown.
      /// </summary>
      public bool Equals(Plugin other)
      {
        return this.scene.Id == other.scene.Id && this.Id == other.Id;
      }

      /// <summary>
      /// A null renderer throws, and a failed metadata lookup returns false. `plgCb` can give a
      /// different target name, or return false to skip this node, which still counts as success
      /// and returns true. The renderer plugin is fetched or created by type and the chosen name,
      /// and then the params are copied by `ExportToPlugin`.
      /// </summary>
      public bool ExportToRenderer(VRay.VRayRenderer renderer, QueryNameDelegate plgCb = null, QueryDoExportDelegate prmCb = null)
      {
        if(renderer == null) {
          throw new ArgumentException("Renderer must not be null", nameof(renderer));
        }

        string pluginName, pluginType, pluginCat;
        int    pluginVer;
        if(!NativeMethods.VRayAEC_Scene_PluginMeta(this.Scene.NativeHandle, this.Id,
                                                   out pluginName, out pluginType, out pluginCat,
                                                   out pluginVer)) {
          return false;
        }
        var newPluginName = pluginName;
        if(plgCb != null && !plgCb(pluginName, out newPluginName)) {
          return true;
        }
        var rpl = renderer.GetOrCreatePlugin(pluginType, newPluginName);
        if(!rpl.IsValid()) {
          return false;
        }

        return ExportToPlugin(rpl, prmCb);
      }

      /// <summary>
      /// 0 means the wrapper refers to no node; `DeleteMe` also resets it to 0.
      /// </summary>
      private int id;
      private Scene scene;
    }
}
