/*
 * Holds one texture's settings and turns them into renderer plugins. AddToRenderer fetches a UVW
 * channel generator, then either a TexUVW (mode 1) or a BitmapBuffer plus TexBitmap (any other
 * mode). It stores the final plugin's name in the owner component. UpdateRenderer rebuilds
 * everything when the mode changed, and otherwise patches only the plugin properties whose inputs
 * changed. The private Channel, TransferFunction and UVWTransform properties convert the raw
 * fields into plugin values, so both paths write identical values.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using VRay;
using VRay.Plugins;

namespace VRayForGrasshopper
{
    public class VRayTextureBitmapGoo : VRayTextureGoo
    {
        /// <summary>
        /// 0 builds a bitmap texture and 1 a TexUVW, matching the mode picker's option indices.
        /// </summary>
        public int mode;
        public String filePath;
        /// <summary>
        /// Holds the raw colour-space picker index; the TransferFunction property converts it.
        /// </summary>
        public int transferFunction;
        public int channel;
        public Vector3d repeat;
        public Vector3d offset;
        public double rotate;

        public VRayTextureBitmapGoo(VRayComponent component, int iteration = 0) : base(component, iteration)
        {
            mode = 0;
            filePath = "";
            transferFunction = 0;
            channel = 1;
            repeat = new Vector3d(1, 1, 0);
            offset = new Vector3d(0, 0, 0);
            rotate = 0;
        }

        public override void AddToRenderer(VRayRenderer renderer, PluginRegister register)
        {
            if (!BeginAddToRenderer(renderer, register))
                return;

            // Shared by both modes; in mode 1 it gets channel 0 and an identity transform.
            var pUVW = FetchPlugin<UVWGenChannel>(renderer, register, "uvwGenChannel", true);
            pUVW.UvwChannel = Channel;
            pUVW.UvwTransform = UVWTransform;
            Plugin result;

            if(mode == 1)
            {
                var pTex = FetchPlugin<TexUVW>(renderer, register, "texUVW", true);
                pTex.Uvwgen = pUVW;
                result = pTex;
            }
            else
            {
                var pFile = FetchPlugin<BitmapBuffer>(renderer, register, "bitmapBuffer", true);
                pFile.TransferFunction = TransferFunction;
                pFile.File = filePath;
                var pTex = FetchPlugin<TexBitmap>(renderer, register, "texBitmap", true);
                pTex.Bitmap = pFile;
                pTex.Uvwgen = pUVW;
                result = pTex;
            }

            // Saved through the owner's TextureNames so later lookups find the top plugin of the
            // chosen mode.
            TexPluginName = result.GetName();

            EndAddToRenderer(renderer, register);
        }

        public override void UpdateRenderer(VRayRenderer renderer, PluginRegister register)
        {
            if (!BeginUpdateRenderer(renderer, register))
                return;

            if (IsParamChanged(VRayTextureBitmapComponent.Inputs.Mode))
            {
                // A mode change swaps the plugin types, so the whole chain is rebuilt. The rebuild
                // makes its own Begin/End calls, hence the immediate return.
                AddToRenderer(renderer, register);
                return;
            }
            else
            {
                // Only mode 0 has a bitmapBuffer plugin to update.
                if (mode == 0 && IsParamChanged(VRayTextureBitmapComponent.Inputs.FilePath, VRayTextureBitmapComponent.Inputs.TransferFunction))
                {
                    var pFile = GetPlugin<BitmapBuffer>(renderer, register, "bitmapBuffer", true);

                    if(IsParamChanged(VRayTextureBitmapComponent.Inputs.FilePath))
                        pFile.File = filePath;
                    if(IsParamChanged(VRayTextureBitmapComponent.Inputs.TransferFunction))
                        pFile.TransferFunction = TransferFunction;
                }

                if (IsParamChanged(VRayTextureBitmapComponent.Inputs.Channel, VRayTextureBitmapComponent.Inputs.Offset, VRayTextureBitmapComponent.Inputs.Repeat, VRayTextureBitmapComponent.Inputs.Rotate))
                {
                    var pUVW = GetPlugin<UVWGenChannel>(renderer, register, "uvwGenChannel", true);
                    if(IsParamChanged(VRayTextureBitmapComponent.Inputs.Channel))
                        pUVW.UvwChannel = Channel;
                    // Offset, repeat and rotate all feed the one transform, so a change to any of
                    // them rebuilds it.
                    if(IsParamChanged(VRayTextureBitmapComponent.Inputs.Offset, VRayTextureBitmapComponent.Inputs.Repeat, VRayTextureBitmapComponent.Inputs.Rotate))
                        pUVW.UvwTransform = UVWTransform;
                }
            }

            EndUpdateRenderer(renderer, register);
        }

        public override string TexPluginName
        {
            get 
            {
                VRayTextureBitmapComponent comp = Owner as VRayTextureBitmapComponent;
                if (comp == null)
                    return "";

                // Indexed by this goo's iteration; with no matching owner the name is empty.
                return comp.TextureNames[m_iteration];
            }
            protected set 
            {
                VRayTextureBitmapComponent comp = Owner as VRayTextureBitmapComponent;
                if (comp != null)
                    comp.TextureNames[m_iteration] = value;
            }
        }

        VRay.Transform UVWTransform
        {
            get
            {
                // Scales U and V by repeat, rotates about Z by rotate read as degrees, then
                // offsets; repeat Z is not used. For example, rotate 90 gives a π/2 turn, and
                // offset (0.5,0.25) becomes translation (0.5,0.25,0).
                if (mode == 0)
                    return new VRay.Transform(VRay.Matrix.MakeDiagonal(new Vector(repeat.X, repeat.Y, 1)) * VRay.Matrix.MakeRotationMatrixZ((float)(rotate * Math.PI / 180)), new Vector(offset.X, offset.Y, 0));
                else
                    return new VRay.Transform(1f);
            }
        }

        int Channel
        {
            get
            {
                // Vertex-colour mode forces channel 0, whatever the input says.
                if (mode != 0)
                    return 0;
                else
                    return channel;
            }
        }

        int TransferFunction
        {
            get
            {
                // Picker index 0 maps to 2; index 1 and any other value map to 0.
                switch (transferFunction)
                {
                    case 0:
                        return 2;
                    case 1:
                    default:
                        return 0;
                }
            }
        }

        public override int GetHashCode()
        {
            // Combines the owner id with every setting field.
            return VRayGlobal.GetHashCodeFromObjects(OwnerGuid, mode, filePath, transferFunction, channel, repeat.X, repeat.Y, repeat.Z, offset.X, offset.Y, offset.Z, rotate);
        }
    }
}
