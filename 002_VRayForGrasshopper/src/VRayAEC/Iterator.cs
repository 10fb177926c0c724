/*
 * Wraps a native parameter iterator for one plugin as an `IEnumerator<IntPtr>`. The native
 * iterator is created lazily on the first `MoveNext` and released through `Disposable` once
 * iteration runs out. `Current` is the native iterator handle itself, so callers read the current
 * parameter through native calls on that handle.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace VRayAEC
{
  internal class Iterator : Disposable, IEnumerator<IntPtr>
  {
    public Iterator(Scene scene, int pluginId)
    {
      Scene = scene;
      PluginId = pluginId;
    }

    public Iterator(Scene scene, Plugin plugin) : this(scene, plugin.Id) { }

    /// <summary>
    /// `prms` must be the scene handle followed by the plugin id, in that order, as `MoveNext`
    /// passes them.
    /// </summary>
    protected override IntPtr Alloc(params object[] prms)
    {
      return NativeMethods.VRayAEC_Iterator_Create((IntPtr)prms[0], (int)prms[1]);
    }

    protected override void Release(IntPtr instance)
    {
      NativeMethods.VRayAEC_Iterator_Destroy(instance);
    }

    /// <summary>
    /// The first call after construction or `Reset` allocates the iterator, which already sits on
    /// the first parameter, so it returns true without advancing. Later calls advance it, and
    /// exhaustion disposes the handle so further calls return false.
    /// </summary>
    public bool MoveNext()
    {
      if (pointBlack && Instance == IntPtr.Zero) {
        Instance = Alloc(Scene.NativeHandle, PluginId);
        if (Instance == IntPtr.Zero) {
          return false;
        }

        pointBlack = false;
        return true;
      }
      else if (Instance == IntPtr.Zero) {
        return false;
      }

      if (!NativeMethods.VRayAEC_Iterator_Next(Instance)) {
        Dispose();
        return false;
      }

      return true;
    }

    /// <summary>
    /// Releases the native iterator and re-arms `pointBlack`, so the next `MoveNext` starts over
    /// with a fresh allocation.
    /// </summary>
    public void Reset()
    {
      Dispose(true);
      Instance = IntPtr.Zero;
      pointBlack = true;
    }

    public bool Valid {
      get { return Instance != IntPtr.Zero; }
    }

    public Scene Scene { get; private set; }
    public int PluginId { get; private set; }
    public IntPtr Current { get { return Instance; } }

    object IEnumerator.Current {
      get { return Instance; }
    }

    /// <summary>
    /// True until the first successful allocation; together with a zero `Instance` it marks "not
    /// started yet" as opposed to "finished".
    /// </summary>
    private bool pointBlack = true;
  }
}
