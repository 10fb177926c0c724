/*
 * What the scene managers ask of any material built from a host material: one material for a
 * single mesh, one per submesh, the extra passes drawn over a submesh, a forced refresh, extra
 * texture slots, and the release of the engine objects it owns.
 */
using UnityEngine;

namespace selratia
{
    public interface IVRayMaterial
    {
        void ForceUpdate();
        Material GetSingleMaterial();
        Material[] GetMultiMaterial(int numSubmeshes);
        Material[] GetPasses(int submeshId = 0);
        void DestroyUnityResources();
        void BindAdditionalTexture(string name, ColibriTexture texture, bool destroyOld = true);
    }
}
