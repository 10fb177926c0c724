/*
 * Builds an image-file texture description for each solve iteration from four inputs: a mode
 * picker, a file path, a transfer-function picker and an optional UVW placement. PostConstructor
 * creates the option pickers from a default VRayTexBitmapGoo, so their starting choices equal the
 * goo's own defaults, and RegisterInputParams then adds them in the order of the Inputs enum.
 * SolveInstance fills a fresh goo and substitutes a shared default UVW when none is wired. It then
 * resolves the file name, emits the goo on output 0 and updates the hash matrix.
 */
using Grasshopper.Kernel;
using VRayForGrasshopper.Extensions;

namespace VRayForGrasshopper
{
    public class VRayTexBitmapComponent : VRayComponent
    {
        VRayOptionPicker<Grasshopper.Kernel.Types.GH_Integer> modePicker;
        VRayDefaultFilePicker filePathPicker;
        VRayOptionPicker<Grasshopper.Kernel.Types.GH_Integer> transferFunctionPicker;

        /// <summary>
        /// SolveInstance reads inputs by casting these members to int, so their order must match
        /// the order of registration in RegisterInputParams; inputs added by
        /// base.RegisterInputParams come after UVW.
        /// </summary>
        public enum Inputs
        {
            Mode,
            FilePath,
            TransferFunction,
            UVW
        }

        public enum BitmapMode { File, Channel }
        public enum TransferFunction { SRGB, Gamma1Point8 }

        /// <summary>
        /// Static, so every instance shares one UVW channel goo; the first constructed component
        /// creates it, passing itself in, and later constructors skip the block.
        /// </summary>
        private static VRayUVWGoo defaultUVW;

        public VRayTexBitmapComponent()
            : base("TexBitmap", "Textures", "DBC75A88-97C4-404D-A199-7EF55620B1C8", Resource.Tex_Bitmap, GH_Exposure.primary)
        {
            if (defaultUVW == null)
            {
                defaultUVW = new VRayUVWGenChannelGoo(this, 0);
                defaultUVW.UseAsDefault(true);
            }
        }

        protected override void PostConstructor()
        {
            var def = new VRayTexBitmapGoo(this, 0);
            modePicker = new VRayOptionPicker<Grasshopper.Kernel.Types.GH_Integer>(new[] { Resource.TexBitmap_Option_Mode_File, Resource.TexBitmap_Option_Mode_VertexColor }, def.mode);
            transferFunctionPicker = new VRayOptionPicker<Grasshopper.Kernel.Types.GH_Integer>(new[] { Resource.TexBitmap_Option_TransferFunction_sRGB, Resource.TexBitmap_Option_TransferFunction_None }, def.transferFunction);
            filePathPicker = new VRayDefaultFilePicker(FilePickerType.Open, Resource.FileTypeFilter_OpenAllGraphics, true);
            // The pickers are built before the base call so they already exist when
            // RegisterInputParams adds them.
            base.PostConstructor();
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddParameter(modePicker, Resource.TexBitmap_Mode_Name, Resource.TexBitmap_Mode_Nickname, Resource.TexBitmap_Mode_Description, GH_ParamAccess.item);
            pManager.AddParameter(filePathPicker, Resource.TexBitmap_FilePath_Name, Resource.TexBitmap_FilePath_Nickname, Resource.TexBitmap_FilePath_Description, GH_ParamAccess.item);
            pManager.AddParameter(transferFunctionPicker, Resource.TexBitmap_TransferFunction_Name, Resource.TexBitmap_TransferFunction_Nickname, Resource.TexBitmap_TransferFunction_Description, GH_ParamAccess.item);
            pManager.AddGenericParameter(Resource.Tex_UVW_Name, Resource.Tex_UVW_Nickname, Resource.Tex_UVW_Description, GH_ParamAccess.item);
            base.RegisterInputParams(pManager);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(Resource.Tex_Texture_Name, Resource.Tex_Texture_Nickname, Resource.Tex_Texture_Description, GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var result = new VRayTexBitmapGoo(this, DA.Iteration);
            // GetData leaves the field unchanged when the input has no value, so the goo's
            // constructor defaults survive an empty input.
            DA.GetData((int)Inputs.Mode, ref result.mode);
            DA.GetData((int)Inputs.FilePath, ref result.filePath);
            DA.GetData((int)Inputs.TransferFunction, ref result.transferFunction);
            DA.GetData((int)Inputs.UVW, ref result.uvw);

            if (result.uvw == null)
            {
                result.uvw = defaultUVW;
            }

            VRayGlobal.ResolveInputFileName(ref result.filePath, this);

            DA.SetData(0, result);
            this.UpdateHashMatrix(result);
        }
    }
}
