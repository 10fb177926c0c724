/*
 * Grasshopper component with one optional sun-light input that outputs a VRayTexSkyGoo for each
 * iteration and refreshes its hash matrix.
 */
using Grasshopper.Kernel;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI;

using VRayForGrasshopper.Extensions;

namespace VRayForGrasshopper
{
    public class VRayTexSkyComponent : VRayComponent
    {
        /// <summary>
        /// The single member indexes the only input; inputs from base.RegisterInputParams follow
        /// it.
        /// </summary>
        public enum Inputs
        {
            Sun,
        }

        public VRayTexSkyComponent()
            : base("TexSky", "Textures", "3097FEF5-E5E6-4DC7-8532-B52164DCB5BA", Resource.Tex_Sky, GH_Exposure.primary)
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter(Resource.TexSky_SunLight_Name, Resource.TexSky_SunLight_Nickname, Resource.TexSky_SunLight_Description, GH_ParamAccess.item);
            base.RegisterInputParams(pManager);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(Resource.Tex_Texture_Name, Resource.Tex_Texture_Nickname, Resource.Tex_Texture_Description, GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var result = new VRayTexSkyGoo(this, DA.Iteration);

            // With no sun wired, GetData leaves sun at its constructor value of null, and the goo
            // then builds a sky with no Sun link.
            DA.GetData((int)Inputs.Sun, ref result.sun);
            DA.SetData(0, result);
            UpdateHashMatrix(result);
        }
    }
}
