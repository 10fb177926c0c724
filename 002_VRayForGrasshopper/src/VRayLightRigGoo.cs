/*
 * Base for light rig goo values, adding nothing beyond VRayGoo's constructor.
 */
using Grasshopper.Kernel;

namespace VRayForGrasshopper
{
  public abstract class VRayLightRigGoo : VRayLightGoo
  {
    public VRayLightRigGoo(GH_ActiveObject component, int iteration = 0)
      : base(component, iteration)
    {
    }
  }
}
