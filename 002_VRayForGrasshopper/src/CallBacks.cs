/*
 * Declares a stdcall callback that receives a material name as a narrow null-terminated string.
 */
using System.Runtime.InteropServices;
using VRay;

namespace VRayForGrasshopper
{
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void SceneMaterialChangedDelegate([MarshalAs(UnmanagedType.LPStr)] string name);
}
