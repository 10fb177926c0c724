/*
 * First link of the proxy-scene chain: VRayProxySceneComponent1 to VRayProxySceneComponent2, the
 * four inputs and output 0 in place. It takes the place of the upgrader in VRayProxySceneComponent.cs,
 * whose same-GUID class is left out of the build.
 */
using Grasshopper.Kernel;
using System;

namespace VRayForGrasshopper.Legacy
{
    public class VRayProxySceneComponent1Upgrader : VRayComponentUpgrader
    {
        public VRayProxySceneComponent1Upgrader()
            : base(new(2020, 3, 9, 0, 0, 0, DateTimeKind.Utc), "8942933C-8A71-45E5-8D81-3674C110BF36", "B9203C11-0603-4E0C-8561-1FE7E300EB2F") { }

        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            var subject = target as VRayProxySceneComponent1;
            var modern = new VRayProxySceneComponent2();
            RewireIncomming(subject, modern, new[,] { { 0, 0 }, { 1, 1 }, { 2, 2 }, { 3, 3 } });
            RewireOutgoing(subject, modern, new[,] { { 0, 0 } });
            return Replace(document, subject, modern);
        }
    }
}
