/*
 * Holds a bitmap texture's settings and turns them into renderer plugins in one of two modes. File
 * mode chains a BitmapBuffer for the image file into a TexBitmap; channel mode builds a TexUVW on
 * the UVW generator. AddToRenderer builds the chain and records the principal plugin's name.
 * UpdateRenderer changes only what changed and rebuilds everything when the mode itself changes.
 * The uvw placement is always handled before the texture that refers to it.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using VRay;
using VRay.Plugins;

namespace VRayForGrasshopper
{
    public class VRayTexBitmapGoo : VRayTextureGoo
    {
        public int mode;
        public string filePath;
        public int transferFunction;
        public VRayUVWGoo uvw;

        public VRayTexBitmapGoo(VRayComponent component, int iteration = 0) : base(component, iteration)
        {
            mode = 0;
            filePath = "";
            transferFunction = 0;
            uvw = null;
        }

        public override void AddToRenderer(VRayRenderer renderer, PluginRegister register)
        {
            if (!BeginAddToRenderer(renderer, register))
            {
                return;
            }

            // uvw is added first because both modes point Uvwgen at its principal plugin. The code
            // assumes uvw is set here.
            uvw.AddToRenderer(renderer, register);

            Plugin principal;

            if (mode == (int)VRayTexBitmapComponent.BitmapMode.Channel)
            {
                var texUVW = FetchPlugin<TexUVW>(renderer, register, "texUVW", true);
                texUVW.Uvwgen = uvw.GetPrincipalPlugin(renderer);
                // In channel mode, a channel generator is forced to UV channel 0.
                if (texUVW.Uvwgen is UVWGenChannel channel)
                {
                    channel.UvwChannel = 0;
                }

                principal = texUVW;
            }
            else
            {
                var bitmapBuffer = FetchPlugin<BitmapBuffer>(renderer, register, "bitmapBuffer", true);
                bitmapBuffer.TransferFunction = TransferFunction;
                bitmapBuffer.File = filePath;

                var texBitmap = FetchPlugin<TexBitmap>(renderer, register, "texBitmap", true);
                texBitmap.Bitmap = bitmapBuffer;
                texBitmap.Uvwgen = uvw.GetPrincipalPlugin(renderer);

                principal = texBitmap;
            }

            // The principal plugin is the one the texture is referenced by: TexUVW in channel
            // mode, TexBitmap otherwise.
            PrincipalPluginName = principal.GetName();
            EndAddToRenderer(renderer, register);
        }

        public override void UpdateRenderer(VRayRenderer renderer, PluginRegister register)
        {
            if (!BeginUpdateRenderer(renderer, register))
            {
                return;
            }

            if (IsParamChanged(VRayTexBitmapComponent.Inputs.Mode))
            {
                // A mode switch replaces the whole plugin chain, so it is rebuilt through
                // AddToRenderer and the rest of the update is skipped.
                AddToRenderer(renderer, register);
                return;
            }

            // A file or transfer-function change touches only the existing BitmapBuffer, and only
            // in file mode. In channel mode these inputs have no effect.
            if (mode == (int)VRayTexBitmapComponent.BitmapMode.File
                && IsParamChanged(VRayTexBitmapComponent.Inputs.FilePath, VRayTexBitmapComponent.Inputs.TransferFunction))
            {
                var bitmapBuffer = GetPlugin<BitmapBuffer>(renderer, register, "bitmapBuffer", true);

                if (IsParamChanged(VRayTexBitmapComponent.Inputs.FilePath))
                {
                    bitmapBuffer.File = filePath;
                }

                if (IsParamChanged(VRayTexBitmapComponent.Inputs.TransferFunction))
                {
                    bitmapBuffer.TransferFunction = TransferFunction;
                }
            }

            if (IsParamChanged(VRayTexBitmapComponent.Inputs.UVW))
            {
                uvw.UpdateRenderer(renderer, register);
            }

            EndUpdateRenderer(renderer, register);
        }

        public override VRayUVWGoo TexturePlacement
        {
            get
            {
                return uvw;
            }
        }

        /// <summary>
        /// Maps the stored choice to the value sent to BitmapBuffer: SRGB gives 2, while
        /// Gamma1Point8 and any other value give 0.
        /// </summary>
        private int TransferFunction
        {
            get
            {
                switch (transferFunction)
                {
                    case (int)VRayTexBitmapComponent.TransferFunction.SRGB:
                        // sRGB
                        return 2;

                    case (int)VRayTexBitmapComponent.TransferFunction.Gamma1Point8:
                    default:
                        // none
                        return 0;
                }
            }
        }

        public override void FillActiveComponents(Dictionary<Guid, HashSet<int>> componentIterations)
        {
            base.FillActiveComponents(componentIterations);
            if (uvw != null)
            {
                uvw.FillActiveComponents(componentIterations);
            }
        }

        /// <summary>
        /// Lists every setting, including uvw, whose hash decides which parameters count as
        /// changed.
        /// </summary>
        public override IEnumerable<object> EnumParamHashSources
        {
            get
            {
                yield return mode;
                yield return filePath;
                yield return transferFunction;
                yield return uvw;
            }
        }
    }
}
