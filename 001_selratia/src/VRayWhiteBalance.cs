/*
 * Post-process volume setting of the scene camera's white balance: the per-channel multiplier
 * applied to the image, active only while the scene's physical camera sets its exposure.
 */
using UnityEngine;
using UnityEngine.Rendering;

[VolumeComponentMenu("Post-processing/VRayWhiteBalance")]
public class VRayWhiteBalance : VolumeComponent
{
    public ColorParameter color = new ColorParameter(Color.white);
}
