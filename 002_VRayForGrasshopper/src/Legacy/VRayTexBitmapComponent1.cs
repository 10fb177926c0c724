/*
 * Keeps the first bitmap texture component loadable by registering seven inputs and one generic
 * output. VRayTexBitmapComponent1Upgrader routes inputs 3 to 6 (an integer, two vectors and an
 * angle) through a separate component, while inputs 0 to 2 map straight across.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace VRayForGrasshopper.Legacy
{
    public class VRayTexBitmapComponent1 : VRayComponent
    {
        public VRayTexBitmapComponent1() : base(
            "TexBitmap",
            "Textures",
            "2D1FE940-309B-494C-AC5B-891B4ABA2168",
            Resource.Tex_Bitmap)
        {
        }
        
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new VRayOptionPicker<GH_Integer>(), "", "", "", GH_ParamAccess.item);
            pManager.AddParameter(new VRayDefaultFilePicker(), "", "", "", GH_ParamAccess.item);
            pManager.AddParameter(new VRayOptionPicker<GH_Integer>(), "", "", "", GH_ParamAccess.item);
            // Index order matters: the upgrader's rows refer to these positions.
            pManager.AddIntegerParameter("", "", "", GH_ParamAccess.item);
            pManager.AddVectorParameter("", "", "", GH_ParamAccess.item);
            pManager.AddVectorParameter("", "", "", GH_ParamAccess.item);
            pManager.AddAngleParameter("", "", "", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("", "", "", GH_ParamAccess.item);
        }
    }
}
