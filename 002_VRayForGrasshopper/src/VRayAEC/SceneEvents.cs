/*
 * Tracks and reports scene edits. `ScopedSceneChange` brackets a batch of edits between
 * `BeginChange` and `EndChange` of a scene. `ChangeSet` fills managed buffers from a native
 * callback and decodes them as flat triplets: an id, a second id that tells a plugin entry from a
 * param entry, and change-type bits. The event argument classes read a plugin id and names from
 * native argument blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace VRayAEC
{
    internal sealed class ScopedSceneChange : IDisposable
    {
      public ScopedSceneChange(Scene _scene, string token = null)
      {
        scene = _scene;
        Begin(token);
      }
      /// <summary>
      /// Does nothing with a null scene, with a null or empty token, or when a change is already
      /// open. Calls therefore never nest, and a scope built without a token never calls
      /// `EndChange`.
      /// </summary>
      public void Begin(string token = null)
      {
        if(null != scene && !didBegan && !String.IsNullOrEmpty(token)) {
          scene.BeginChange(token);
          didBegan = true;
        }
      }
      /// <summary>
      /// `didBegan` makes `EndChange` run at most once for each successful `Begin`, so calling
      /// `Dispose` twice ends the change only once.
      /// </summary>
      public void End()
      {
        if(null != scene && didBegan) {
          scene.EndChange();
          didBegan = false;
        }
      }
      public void Dispose()
      {
        End();
        GC.SuppressFinalize(this);
      }

      private readonly Scene scene;
      private          bool  didBegan;
    }

  internal class ChangeSet
  {
    private readonly int[]   ids;
    private readonly string[] names;

    /// <summary>
    /// If either buffer is null, both fields stay null, every change list is empty and `NumChanges`
    /// is 0. Null name pointers become null strings.
    /// </summary>
    private ChangeSet(int _flags, int[] _ids, IntPtr[] _names)
    {
      Flags = _flags;
      if(_ids != null && _names != null) {
        this.ids = _ids;
        this.names = _names.Select(n => n != IntPtr.Zero ? Util.FromUTF8(n) : null).ToArray();
      }
    }

    /// <summary>
    /// `action` is a native call that gets `instance` and an allocation callback. The callback
    /// receives the number of changes, allocates buffers of `numRels * 3` ids and name pointers,
    /// and writes their addresses into the native out slots for the native side to fill. The
    /// buffers are read into a `ChangeSet` after `action` returns and before the allocators are
    /// released.
    /// </summary>
    public static ChangeSet From(Action<IntPtr, NativeMethods.AllocateChangeSetDelegate, IntPtr> action, IntPtr instance)
    {
      using(Allocator<int> xids = new Allocator<int>()) {
        using(Allocator<IntPtr> xnames = new Allocator<IntPtr>()) {
          UInt64 numTriplets = 0;
          int flags = 0;
          action(instance, (_flags, numRels, _ids, _names, _) => {
            numTriplets = numRels;
            flags = _flags;
            Marshal.WriteIntPtr(_ids, xids.Alloc(numRels * 3));
            Marshal.WriteIntPtr(_names, xnames.Alloc(numRels * 3));
          }, IntPtr.Zero);
          return new ChangeSet(flags, xids.Data, xnames.Data);
        }
      }
    }

    /// <summary>
    /// Plugin entries carry the plugin name in name slot `i`.
    /// </summary>
    public IEnumerable<string> AddedPluginNames
    {
      get { return EnumIndices(true, ChangeSetTypes.Added).Select(i => names[i]); }
    }
    public IEnumerable<int> AddedPluginIds
    {
      get { return EnumIndices(true, ChangeSetTypes.Added).Select(i => ids[i]); }
    }
    public IEnumerable<Tuple<string, int>> AddedPluginNamesAndIds
    {
      get { return EnumIndices(true, ChangeSetTypes.Added).Select(i => Tuple.Create(names[i], ids[i])); }
    }
    /// <summary>
    /// Each rename yields name slot `i + 2` first and name slot `i` second, along with the id.
    /// </summary>
    public IEnumerable<Tuple<string, string, int>> RenamedPluginsAndIds
    {
      get { return EnumIndices(true, ChangeSetTypes.Renamed).Select(i => Tuple.Create(names[i+2], names[i], ids[i])); }
    }
    public IEnumerable<Tuple<string, string>> RenamedPlugins
    {
      get { return EnumIndices(true, ChangeSetTypes.Renamed).Select(i => Tuple.Create(names[i+2], names[i])); }
    }
    public IEnumerable<string> ModifiedPlugins
    {
      get { return EnumIndices(true, ChangeSetTypes.Modified).Select(i => names[i]); }
    }
    public IEnumerable<string>  RemovedPlugins
    {
      get { return  EnumIndices(true, ChangeSetTypes.Removed).Select(i => names[i]); }
    }
    /// <summary>
    /// Param entries yield name slots `i` and `i + 1` as a pair.
    /// </summary>
    public IEnumerable<Tuple<string, string>> AddedParameters
    {
      get { return EnumIndices(false, ChangeSetTypes.Added).Select(i => Tuple.Create(names[i], names[i+1])); }
    }
    public IEnumerable<Tuple<string, string>> ModifiedParameters
    {
      get { return EnumIndices(false, ChangeSetTypes.Modified).Select(i => Tuple.Create(names[i], names[i+1])); }
    }
    public IEnumerable<Tuple<string, int, string>> ModifiedParametersAndIds
    {
      get { return EnumIndices(false, ChangeSetTypes.Modified).Select(i => Tuple.Create(names[i], ids[i], names[i+1])); }
    }
    public IEnumerable<Tuple<string, string>> RemovedParameters
    {
      get { return EnumIndices(false, ChangeSetTypes.Removed).Select(i => Tuple.Create(names[i], names[i+1]) ); }
    }

    public int    Flags    { get; private set; }
    public bool   Empty    { get { return NumChanges == 0ul; } }
    /// <summary>
    /// Every change takes three ids, so 9 ids give 3 changes.
    /// </summary>
    public UInt64 NumChanges  {
      get {
        return ids != null ? ((UInt64)ids.Length / 3) : 0ul;
      }
    }

    /// <summary>
    /// Steps through the triplets three ids at a time and yields the start index of each match. A
    /// second id of 0 marks a plugin entry and any other value marks a param entry. The third id
    /// holds change-type bits tested with `HasFlag`, so an entry with several bits set shows up in
    /// several lists.
    /// </summary>
    private IEnumerable<int> EnumIndices(bool plugin, ChangeSetTypes flag)
    {
      if(ids == null || names == null) {
        yield break;
      }
      var checkFunc = plugin ? new Func<int, bool>(id => id == 0) : new Func<int, bool>(id => id != 0);
      int len = ids.Length;
      int i = 0;

      while (i < len) {
        if (checkFunc(ids[i + 1]) && ((ChangeSetTypes)ids[i + 2]).HasFlag(flag)) {
          yield return i;
        }

        i += 3;
      }
    }
  }

  internal class SceneEventArgs : EventArgs
  {
    public SceneEventArgs(string token, IntPtr args)
    {
      Token = token;
    }

    public string Token { get; private set; }
  }

  internal class PluginEventArgs : SceneEventArgs
  {
    /// <summary>
    /// `args` must point to a native block whose first 32-bit integer is the plugin id.
    /// </summary>
    public PluginEventArgs(string token, IntPtr args) : base(token, args)
    {
      PluginId = Marshal.ReadInt32(args);
    }
    public int      PluginId { get; private set; }
  }

  internal class PluginRenamedEventArgs : PluginEventArgs
  {
    /// <summary>
    /// The block must also hold UTF-8 string pointers at byte offsets 4 (old name) and 12 (new
    /// name).
    /// </summary>
    public PluginRenamedEventArgs(string token, IntPtr args) : base(token, args)
    {
      OldName = Util.FromUTF8(Marshal.ReadIntPtr(args, 4));
      NewName = Util.FromUTF8(Marshal.ReadIntPtr(args, 12));
    }
    public string   OldName { get; private set; }
    public string   NewName { get; private set; }
  }
}
