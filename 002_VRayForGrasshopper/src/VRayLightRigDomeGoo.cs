/*
 * Builds a V-Ray dome light lit by a spherically mapped image and feeds the same image, scaled by
 * its own multiplier, into the scene background. VRayLightRigDomeGoo holds the six input values.
 * AddToRenderer creates the light, the texture chain and the environment settings; UpdateRenderer
 * later rewrites only the properties whose inputs changed, so the running render is edited in
 * place. FetchDomeTex and FetchBgTex build their plugin chains only when the chains are missing
 * and otherwise return the existing plugin, so the values they write are starting values and later
 * changes must be pushed by UpdateRenderer.
 */
using VRay;
using VRay.Plugins;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using System;
using System.Drawing;

/// <summary>
/// Simple dome light with image map.
/// </summary>
namespace VRayForGrasshopper
{
    /*! \brief Data object for dome light.*/
    public class VRayLightRigDomeGoo : VRayLightRigGoo
    {
        public bool enable;
        public bool visible;
        public string texture;
        public double intensity;
        /// <summary>
        /// Degrees around the vertical axis; RotationMatrix converts it to radians before building
        /// the matrix.
        /// </summary>
        public double rotation;
        /// <summary>
        /// Multiplier for the background copy of the dome image, written to the colour operation's
        /// MultA and separate from the light's intensity.
        /// </summary>
        public double bgIntensity;

        public VRayLightRigDomeGoo(VRayComponent component, int iteration = 0) : base(component, iteration)
        {
            this.enable = true;
            this.visible = true;
            this.texture = "";
            this.intensity = 1.4;
            this.rotation = 0.0;
            this.bgIntensity = 1.0;
        }

        private Matrix RotationMatrix
        {
            get
            {
                // Example: rotation 90 gives angle π/2, cos 0 and sin 1, so the rows become (0,
                // -1, 0), (1, 0, 0), (0, 0, 1), a quarter turn about Z that leaves the vertical
                // unchanged.
                double angle = rotation * Math.PI / 180.0;
                double cosTheta = Math.Cos(angle);
                double sinTheta = Math.Sin(angle);

                return new Matrix(new Vector(cosTheta, -sinTheta, 0.0),
                                  new Vector(sinTheta, cosTheta, 0.0),
                                  new Vector(0.0f, 0.0f, 1.0f));
            }
        }

        private TexBitmap FetchDomeTex(VRayRenderer renderer, PluginRegister register, string baseName)
        {
            // A non-null result means the chain already exists; its stored file path and matrix
            // are then kept, and UpdateRenderer must change them.
            TexBitmap domeTex = GetPlugin<TexBitmap>(renderer, register, $"{baseName}/dome_tex");
            if (domeTex == null)
            {
                // Buffer, UVW generator and texture are named under baseName, the light's name;
                // the buffer and generator are created first so the texture can reference them.
                BitmapBuffer domeTexBuffer = FetchPlugin<BitmapBuffer>(renderer, register, $"{baseName}/dome_tex/bitmap");
                domeTexBuffer.File = texture;
                domeTexBuffer.TransferFunction = 0;

                UVWGenEnvironment domeTexCoords = FetchPlugin<UVWGenEnvironment>(renderer, register, $"{baseName}/dome_tex/uvwgen");
                // Spherical mapping is set together with DomeSpherical on the light, and the
                // rotation enters only through this matrix.
                domeTexCoords.MappingType = "spherical";
                domeTexCoords.UvwMatrix = RotationMatrix;

                domeTex = FetchPlugin<TexBitmap>(renderer, register, $"{baseName}/dome_tex");
                domeTex.Bitmap = domeTexBuffer;
                domeTex.Uvwgen = domeTexCoords;
            }

            return domeTex;
        }

        private TexAColorOp FetchBgTex(VRayRenderer renderer, PluginRegister register, Plugin baseTex)
        {
            SettingsEnvironment settingsEnvironment = renderer.GetInstanceOrCreate<SettingsEnvironment>("settingsEnvironment");
            string path = $"{settingsEnvironment.GetName()}/bg_tex/colorOp";
            // The colour operation is named under the environment plugin rather than the light,
            // and takes baseTex as its input, so background and lighting share one image and one
            // rotation.
            TexAColorOp bgTex = GetPlugin<TexAColorOp>(renderer, register, path, false);
            if (bgTex == null)
            {
                bgTex = FetchPlugin<TexAColorOp>(renderer, register, path, false);
                bgTex.ColorA    = baseTex;
                bgTex.Mode      = 0;
                // Written only when the operation is first created; later bgIntensity changes
                // arrive through UpdateRenderer.
                bgTex.MultA     = (float)bgIntensity;
            }

            return bgTex;
        }

        public override void AddToRenderer(VRayRenderer renderer, VRayForGrasshopper.PluginRegister register)
        {
            if (!BeginAddToRenderer(renderer, register))
                return;

            // Dome Light
            LightDome light = FetchPlugin<LightDome>(renderer, register, "lightDome");
            Plugin domeTex = FetchDomeTex(renderer, register, light.GetName());
            {
                light.Enabled       = enable;
                // Invisible stays true, so the dome never shows by itself; whether the image
                // appears behind the scene depends only on environment.BgTex below.
                light.Invisible     = true;
                light.Intensity     = (float)intensity;
                light.UseDomeTex    = true;
                light.DomeSpherical = true;
                light.DomeTex       = domeTex;
            }

            // Environments
            SettingsEnvironment environment = renderer.GetInstanceOrCreate<SettingsEnvironment>("settingsEnvironment");
            // Every slot is reset to black first, clearing anything an earlier rig wrote to the
            // shared settingsEnvironment instance, so GI and reflections come only from the dome
            // light.
            environment.BgTex              = VRayGlobal.Black;
            environment.GiTex              = VRayGlobal.Black;
            environment.ReflectTex         = VRayGlobal.Black;
            environment.SecondaryMatteTex  = VRayGlobal.Black;

            if (visible)
                environment.BgTex   = FetchBgTex(renderer, register, domeTex);

            // Refraction follows the background: the dome image when visible, black otherwise.
            environment.RefractTex  = environment.BgTex;

            SettingsGI giSettings = renderer.GetInstanceOrCreate<SettingsGI>("settingsGI");
            // GI is always switched on for this rig.
            giSettings.On = true;

            EndAddToRenderer(renderer, register);

        }
        public override void UpdateRenderer(VRayRenderer renderer, VRayForGrasshopper.PluginRegister register)
        {
            if (!BeginUpdateRenderer(renderer, register))
                return;

            // GetPlugin is used because AddToRenderer has already created the light under this
            // name.
            LightDome   light           = GetPlugin<LightDome>(renderer, register, "lightDome");
            SettingsEnvironment environment     = renderer.GetInstanceOrCreate<SettingsEnvironment>("settingsEnvironment");

            if (IsParamChanged(VRayLightRigDomeComponent.Inputs.Enable))
                light.Enabled           = enable;

            // Any of these four inputs needs the texture chain; fetching both here also makes sure
            // the background operation exists before the nested checks reference it.
            if (IsParamChanged(VRayLightRigDomeComponent.Inputs.Visible, VRayLightRigDomeComponent.Inputs.Texture, VRayLightRigDomeComponent.Inputs.Rotation, VRayLightRigDomeComponent.Inputs.BgIntensity))
            {
                TexBitmap domeTex           = FetchDomeTex(renderer, register, light.GetName());
                TexAColorOp bgTex           = FetchBgTex(renderer, register, domeTex);
                
                if (IsParamChanged(VRayLightRigDomeComponent.Inputs.Visible))
                {
                    // Cleared to black first, then replaced by the colour operation only when
                    // visible is true.
                    environment.BgTex           = VRayGlobal.Black;
                    if (visible)   
                        environment.BgTex       = bgTex;
                    environment.RefractTex      = environment.BgTex;
                }
                
                if (IsParamChanged(VRayLightRigDomeComponent.Inputs.BgIntensity))
                    bgTex.MultA     = (float)bgIntensity;
                
                if (IsParamChanged(VRayLightRigDomeComponent.Inputs.Texture))
                    (domeTex.Bitmap as BitmapBuffer).File    = texture;
                
                if (IsParamChanged(VRayLightRigDomeComponent.Inputs.Rotation))
                    (domeTex.Uvwgen as UVWGenEnvironment).UvwMatrix = RotationMatrix;
            }

            if (IsParamChanged(VRayLightRigDomeComponent.Inputs.Intensity))
                light.Intensity         = (float)intensity;

            EndUpdateRenderer(renderer, register);
        }
        /// <summary>
        /// OwnerGuid and every input field go into the hash, so a new input field must be added
        /// here as well.
        /// </summary>
        public override Int32 GetHashCode()
        {
            return VRayGlobal.GetHashCodeFromObjects(OwnerGuid,
                                                     enable,
                                                     visible,
                                                     texture,
                                                     intensity,
                                                     rotation,
                                                     bgIntensity
                                                    );
        }
    }
}
