/*
 * Turns seven inputs into a bitmap or vertex-colour texture item per solve iteration. Mode and
 * colour space come from option pickers and the file path from a file picker. All three are
 * created in PostConstructor because RegisterInputParams adds those exact instances. SolveInstance
 * fills a new VRayTextureBitmapGoo, lets VRayGlobal resolve the file name, outputs the goo and
 * hashes each input into hashMatrix. TextureNames is shared with the goos: each goo stores its
 * renderer plugin name at its own iteration index, and AfterSolveInstance sizes the array to the
 * run count.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using System;
using System.Drawing;

namespace VRayForGrasshopper
{
    public class VRayTextureBitmapComponent : VRayComponent
    {
        /// <summary>
        /// The order must match the Add calls in RegisterInputParams; TransferFunction is the slot
        /// fed by the colour-space picker.
        /// </summary>
        public enum Inputs
        {
            Mode,
            FilePath,
            TransferFunction,
            Channel,
            Repeat,
            Offset,
            Rotate
        }

        /// <summary>
        /// Indexed by solve iteration; written and read through VRayTextureBitmapGoo.TexPluginName.
        /// </summary>
        public string[] TextureNames;
        
        VRayOptionPicker<GH_Integer> modePicker;
        VRayDefaultFilePicker filePathPicker;
        VRayOptionPicker<GH_Integer> colorSpacePicker;

        public VRayTextureBitmapComponent() : base("TexBitmap", "Materials", "{2D1FE940-309B-494C-AC5B-891B4ABA2168}", Resource.Bitmap, GH_Exposure.primary)
        {
            TextureNames = new string[0];
        }

        protected override void PostConstructor()
        {
            // Option index 0 is file and 1 is vertex colour, matching the goo's mode values; both
            // pickers start at index 0.
            modePicker = new VRayOptionPicker<GH_Integer>(new string[] { Resource.TexBitmap_Option_Mode_File, Resource.TexBitmap_Option_Mode_VertexColor }, 0);
            // In the goo, index 0 (sRGB) becomes transfer function 2 and index 1 (Linear) becomes
            // 0.
            colorSpacePicker = new VRayOptionPicker<GH_Integer>(new string[] { Resource.TexBitmap_Option_ColorSpace_sRGB,Resource.TexBitmap_Option_ColorSpace_Linear }, 0);
            filePathPicker = new VRayDefaultFilePicker(FilePickerType.Open, Resource.FileTypeFilter_OpenAllGraphics, true);

            base.PostConstructor();
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            VRayTextureBitmapGoo goo = new VRayTextureBitmapGoo(null);

            // Adds the picker instances themselves rather than new parameters, so they must
            // already exist at this point.
            pManager.AddParameter(modePicker, Resource.TexBitmap_Mode_Name, Resource.TexBitmap_Mode_Nickname, Resource.TexBitmap_Mode_Description, GH_ParamAccess.item);
            pManager.AddParameter(filePathPicker, Resource.TexBitmap_FilePath_Name, Resource.TexBitmap_FilePath_Nickname, Resource.TexBitmap_FilePath_Description, GH_ParamAccess.item);
            pManager.AddParameter(colorSpacePicker, Resource.TexBitmap_ColorSpace_Name, Resource.TexBitmap_ColorSpace_Nickname, Resource.TexBitmap_ColorSpace_Description, GH_ParamAccess.item);
            // The remaining defaults come from the constructor values of an ownerless goo.
            pManager.AddIntegerParameter(Resource.TexBitmap_Channel_Name, Resource.TexBitmap_Channel_Nickname, Resource.TexBitmap_Channel_Description, GH_ParamAccess.item, goo.channel);
            pManager.AddVectorParameter(Resource.TexBitmap_Repeat_Name, Resource.TexBitmap_Repeat_Nickname, Resource.TexBitmap_Repeat_Description, GH_ParamAccess.item, goo.repeat);
            pManager.AddVectorParameter(Resource.TexBitmap_Offset_Name, Resource.TexBitmap_Offset_Nickname, Resource.TexBitmap_Offset_Description, GH_ParamAccess.item, goo.offset);
            pManager.AddAngleParameter(Resource.TexBitmap_Rotation_Name, Resource.TexBitmap_Rotation_Nickname, Resource.TexBitmap_Rotation_Description, GH_ParamAccess.item, goo.rotate);
            base.RegisterInputParams(pManager);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(Resource.TexBitmap_Texture_Name, Resource.TexBitmap_Texture_Nickname, Resource.TexBitmap_Texture_Description, GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            VRayTextureBitmapGoo goo = new VRayTextureBitmapGoo(this, DA.Iteration);
            
            DA.GetData((int)Inputs.Mode, ref goo.mode);
            DA.GetData((int)Inputs.FilePath, ref goo.filePath);
            DA.GetData((int)Inputs.TransferFunction, ref goo.transferFunction);
            DA.GetData((int)Inputs.Channel, ref goo.channel);
            DA.GetData((int)Inputs.Repeat, ref goo.repeat);
            DA.GetData((int)Inputs.Offset, ref goo.offset);
            DA.GetData((int)Inputs.Rotate, ref goo.rotate);
            // Resolved after the inputs are read and before output and hashing, so both of those
            // see the resolved path.
            VRayGlobal.ResolveInputFileName(ref goo.filePath, this);
            DA.SetData(0, goo);

            hashMatrix[(int)Inputs.Mode].Add(goo.mode.GetHashCode());
            hashMatrix[(int)Inputs.FilePath].Add(goo.filePath.GetHashCode());
            hashMatrix[(int)Inputs.TransferFunction].Add(goo.transferFunction.GetHashCode());
            hashMatrix[(int)Inputs.Channel].Add(goo.channel.GetHashCode());
            // Vector inputs are hashed from their components rather than from the struct.
            hashMatrix[(int)Inputs.Repeat].Add(VRayGlobal.GetHashCodeFromObjects(goo.repeat.X, goo.repeat.Y, goo.repeat.Z));
            hashMatrix[(int)Inputs.Offset].Add(VRayGlobal.GetHashCodeFromObjects(goo.offset.X, goo.offset.Y, goo.repeat.Z));
            hashMatrix[(int)Inputs.Rotate].Add(goo.rotate.GetHashCode());
        }

        protected override void AfterSolveInstance()
        {
            // Array.Resize keeps existing names and drops or nulls the rest, so every iteration
            // index up to RunCount-1 has a slot.
            Array.Resize(ref TextureNames, RunCount);

            base.AfterSolveInstance();
        }
    }
}
