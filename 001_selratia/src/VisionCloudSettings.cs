/*
 * Volume settings of the viewer's own cloud layer over the physically based sky, written by the
 * environment controller from the scene's cloud record: on/off, density, offset and phase
 * (xy offset, zw phase), variety, cirrus amount, start/range/end heights, the hour of day and
 * photometric scale the cloud lighting uses, and the scene's meters scale.
 */
using UnityEngine;
using UnityEngine.Rendering;

[VolumeComponentMenu("Sky/VisionCloudSettings")]
public class VisionCloudSettings : VolumeComponent
{
    public BoolParameter enable = new BoolParameter(false);
    public FloatParameter cloudDensity = new FloatParameter(0);
    public Vector4Parameter cloudOffset = new Vector4Parameter(Vector4.zero);
    public FloatParameter cloudVariety = new FloatParameter(0);
    public FloatParameter cloudCirrusAmount = new FloatParameter(0);
    public Vector4Parameter cloudStartRangeEnd = new Vector4Parameter(Vector4.zero);
    public FloatParameter hour = new FloatParameter(12);
    public FloatParameter photometricScale = new FloatParameter(1);
    public FloatParameter metersScale = new FloatParameter(1);
}
