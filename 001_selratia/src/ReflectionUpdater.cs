/*
 * Keeps the custom reflection cubemap in step with the sky. A realtime probe renders only when a
 * script asks for it, and each finished render is copied into the cubemap used as the default
 * reflection. NeedsUpdate requests a refresh.
 */
using selratia;
using UnityEngine;
using UnityEngine.Rendering;

public class ReflectionUpdater : MonoBehaviour
{
    private ReflectionProbe reflectionProbe;
    private Cubemap cubemap;
    /// <summary>
    /// -1 means no render is in flight.
    /// </summary>
    private int renderId = -1;
    private bool needsUpdate;
    
    public void NeedsUpdate() {
        needsUpdate = true;
    }

    private bool supported = false;
    
	public virtual void Start()
    {
        // Without copying from render textures, Update never refreshes the cubemap.
        supported = SystemInfo.copyTextureSupport.HasFlag(CopyTextureSupport.RTToTexture);
        GameObject go = new GameObject("Skybox Reflection Probe");
        // Placed far away with an empty culling mask, so the probe captures only the skybox.
        go.transform.position = new Vector3(0, -10000, 0);
        reflectionProbe = go.AddComponent<ReflectionProbe>();
        reflectionProbe.resolution = 1024;
        reflectionProbe.size = new Vector3(1f, 1f, 1f);
        reflectionProbe.cullingMask = 0;

        reflectionProbe.clearFlags = ReflectionProbeClearFlags.Skybox;
        reflectionProbe.mode = ReflectionProbeMode.Realtime;
        reflectionProbe.refreshMode = ReflectionProbeRefreshMode.ViaScripting;
        reflectionProbe.timeSlicingMode = ReflectionProbeTimeSlicingMode.NoTimeSlicing;
        
        reflectionProbe.hdr = true;
        cubemap = new Cubemap(reflectionProbe.resolution, reflectionProbe.hdr ? TextureFormat.RGBAHalf : TextureFormat.RGBA32, true);

        RenderSettings.customReflection = cubemap;
        RenderSettings.defaultReflectionMode = DefaultReflectionMode.Custom;
    }

    
    public virtual void Update()
    {
        // A render starts once per request and is polled each frame until finished. The copy then
        // clears the request and frees renderId.
        if (supported && needsUpdate) {
            if (renderId == -1) {
                renderId = reflectionProbe.RenderProbe();
            }
            if (reflectionProbe.IsFinishedRendering(renderId)) {
                Graphics.CopyTexture(reflectionProbe.texture, cubemap);
                needsUpdate = false;
                renderId = -1;
            }
        }
    }
}
