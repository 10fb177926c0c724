/*
 * Sets up a simple rig: a dark screen-space gradient background, a bundled HDR map for
 * reflections, a flat GI colour and an optional directional light whose heading comes from an
 * angle. AddToRenderer resets every slot of the shared settingsEnvironment and fills only the
 * switched-on ones; UpdateRenderer rewrites only the slots tied to changed inputs. The three Fetch
 * helpers look up an existing plugin first and build and configure it only when it is missing, so
 * the values they write are starting values only.
 */
using VRay;
using VRay.Plugins;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Simple difference lighting formed from reflect env and env light.
/// </summary>
namespace VRayForGrasshopper
{
    /*! \brief Data object for simple differencial lighting.*/
    public class VRayLightRigSimpleGoo : VRayLightRigGoo
    {
        /// <summary>
        /// Feeds both the background and the refraction slot when true.
        /// </summary>
        public bool                     gradient;
        public bool                     reflection;
        /// <summary>
        /// Only toggles SettingsGI.On; giColor is written to the environment GI slot either way.
        /// </summary>
        public bool                     gi;

        /// <summary>
        /// Defaults to (0.8, 0.9, 1.0) as float channels.
        /// </summary>
        public System.Drawing.Color     giColor;

        public bool                     environmentLight;
        public System.Drawing.Color     environmentLightColor;
        /// <summary>
        /// Heading in degrees around Z; the elevation is fixed by EnvironmentLightTransform.
        /// </summary>
        public double                   environmentLightAngle;
        public double                   environmentLightIntesity;

        public VRayLightRigSimpleGoo(VRayComponent component, int iteration = 0) : base(component, iteration)
        {
            this.gradient                   = true;
            this.reflection                 = true;
            this.gi                         = true;
            this.giColor                    = VRayGlobal.FromFloatColor(0.80f, 0.9f, 1.0f);
            this.environmentLight           = true;
            this.environmentLightColor      = VRayGlobal.FromFloatColor(1.0f);
            this.environmentLightAngle      = 0.0;
            this.environmentLightIntesity   = 1.0;
        }

        private Transform EnvironmentLightTransform
        {
            get
            {
                // The vector is (cos a, sin a, 1) before normalising, so elevation is always 45
                // degrees. Example: angle 0 gives (1, 0, 1) / √2 ≈ (0.707, 0, 0.707); angle 90
                // gives about (0, 0.707, 0.707).
                double angle = environmentLightAngle * Math.PI / 180.0;
                Vector vector = new Vector(Math.Cos(angle), Math.Sin(angle), 1.0);
                return VRayGlobal.ToVRayTransform(vector.Normalize());
            }
        }

        private Plugin FetchBgTex(VRayRenderer renderer, PluginRegister register)
        {
            // Fixed paths under settingsEnvironment mean a renderer holds a single gradient chain.
            TexRamp bgTex = GetPlugin<TexRamp>(renderer, register, "settingsEnvironment/bg_tex");
            if (bgTex == null)
            {
                UVWGenEnvironment bgCoordinates = FetchPlugin<UVWGenEnvironment>(renderer, register, "settingsEnvironment/bg_tex/uvwgen");
                // Screen mapping ties the ramp to the image frame rather than to scene directions.
                bgCoordinates.MappingType = "screen";

                bgTex = FetchPlugin<TexRamp>(renderer, register, "settingsEnvironment/bg_tex");
                bgTex.Uvwgen        = bgCoordinates;
                bgTex.Interpolation = 4;
                // Two stops at 0 and 1 holding very dark greys, 0.01 and 0.05 per channel, so the
                // background is nearly black with a faint gradient.
                bgTex.Positions     = new List<object>() { 0, 1 };
                bgTex.Colors        = new List<object>() { new Color(0.01f, 0.01f, 0.01f),
                                                           new Color(0.05f, 0.05f, 0.05f)};
            }

            return bgTex;
        }

        private Plugin FetchReflectTex(VRayRenderer renderer, PluginRegister register)
        {
            TexBitmap reflTex = GetPlugin<TexBitmap>(renderer, register, "settingsEnvironment/reflect_tex");
            if (reflTex == null)
            {
                BitmapBuffer reflTexBuffer = FetchPlugin<BitmapBuffer>(renderer, register, "settingsEnvironment/reflect_tex/bitmap");
                bool isResolved;
                // The bundled file is found through VRayGlobal.LocateFile; the resolved flag is
                // not checked.
                reflTexBuffer.File = VRayGlobal.LocateFile("maps\\BOX_6 (blured).hdr", out isResolved);
                reflTexBuffer.TransferFunction = 0;

                // This generator keeps its default settings, unlike the screen mapping used for
                // the gradient.
                UVWGenEnvironment reflCoordinates = FetchPlugin<UVWGenEnvironment>(renderer, register, "settingsEnvironment/reflect_tex/uvwgen");

                reflTex = FetchPlugin<TexBitmap>(renderer, register, "settingsEnvironment/reflect_tex");
                reflTex.Bitmap  = reflTexBuffer;
                reflTex.Uvwgen  = reflCoordinates;
            }

            return reflTex;
        }

        private Plugin FetchEnvironmentLight(VRayRenderer renderer, PluginRegister register)
        {
            MayaLightDirect light = GetPlugin<MayaLightDirect>(renderer, register, "mayaLightDirect");
            if (light == null)
            {
                // Enable state, colour, intensity and transform are taken from the current fields
                // only at creation; later changes come through UpdateRenderer.
                light                       = FetchPlugin<MayaLightDirect>(renderer, register, "mayaLightDirect");
                // Shadow radius, specular contribution and radius mode are fixed values, not
                // inputs.
                light.ShadowRadius          = 0.08f;
                light.SpecularContribution  = 0.5f;
                light.ShadowRadiusMode      = 0;
                light.Enabled               = environmentLight;
                light.Color                 = VRayGlobal.ToVRayColor(environmentLightColor);
                light.Intensity             = (float)environmentLightIntesity;
                light.Transform             = EnvironmentLightTransform;
            }

            return light;
        }

        public override void AddToRenderer(VRayRenderer renderer, VRayForGrasshopper.PluginRegister register)
        {
            if (!BeginAddToRenderer(renderer, register))
                return;

            SettingsEnvironment environment = renderer.GetInstanceOrCreate<SettingsEnvironment>("settingsEnvironment");

            // Resetting before filling means a switched-off option leaves black in its slot
            // instead of a value from an earlier rig.
            environment.BgTex               = VRayGlobal.Black;
            // The GI slot gets a plain colour rather than a plugin, and is written even when gi is
            // false.
            environment.GiTex               = (Color)VRayGlobal.ToVRayColor(giColor);
            environment.ReflectTex          = VRayGlobal.Black;
            environment.RefractTex          = VRayGlobal.Black;
            environment.SecondaryMatteTex   = VRayGlobal.Black;

            if (gradient)
            {
                Plugin bgTex            = FetchBgTex(renderer, register);
                environment.BgTex       = bgTex;
                // The same ramp serves refraction, so refracted rays see the background.
                environment.RefractTex  = bgTex;
            }

            if (reflection)
                environment.ReflectTex  = FetchReflectTex(renderer, register);

            SettingsGI giSettings = renderer.GetInstanceOrCreate<SettingsGI>("settingsGI");
            giSettings.On = gi;

            // When environmentLight is false the light is not created at all; UpdateRenderer
            // creates it later if one of its inputs changes.
            if (environmentLight)
                FetchEnvironmentLight(renderer, register);

            EndAddToRenderer(renderer, register);
       
        }
        public override void UpdateRenderer(VRayRenderer renderer, VRayForGrasshopper.PluginRegister register)
        {
            if (!BeginUpdateRenderer(renderer, register))
                return;

            SettingsEnvironment environment = renderer.GetInstanceOrCreate<SettingsEnvironment>("settingsEnvironment");
            SettingsGI giSettings = renderer.GetInstanceOrCreate<SettingsGI>("settingsGI");

            if (IsParamChanged(VRayLightRigSimpleComponent.Inputs.Gradient))
            {
                // Typed as object because the slot takes either the black colour or the ramp
                // plugin.
                object color = VRayGlobal.Black;
                if (gradient)
                    color = FetchBgTex(renderer, register);
                
                environment.BgTex = color;
                environment.RefractTex = color;
            }

            if (IsParamChanged(VRayLightRigSimpleComponent.Inputs.Reflection))
            {
                object color = VRayGlobal.Black;
                if (reflection)
                    color = FetchReflectTex(renderer, register);
                
                environment.ReflectTex = color;
            }

            if (IsParamChanged(VRayLightRigSimpleComponent.Inputs.GI))
                giSettings.On       = gi;

            if (IsParamChanged(VRayLightRigSimpleComponent.Inputs.GIColor))
                environment.GiTex = (Color)VRayGlobal.ToVRayColor(giColor);
       
            if (IsParamChanged(VRayLightRigSimpleComponent.Inputs.EnvLight, 
                                VRayLightRigSimpleComponent.Inputs.EnvLightColor, 
                                VRayLightRigSimpleComponent.Inputs.EnvLightAngle, 
                                VRayLightRigSimpleComponent.Inputs.EnvLightIntensity))
            {
                // FetchEnvironmentLight creates the light with current values if missing; the
                // per-input checks below then reapply whichever values changed.
                MayaLightDirect light       = FetchEnvironmentLight(renderer, register) as MayaLightDirect;
                
                if (IsParamChanged(VRayLightRigSimpleComponent.Inputs.EnvLight))
                    light.Enabled           = environmentLight;
                
                if (IsParamChanged(VRayLightRigSimpleComponent.Inputs.EnvLightColor))
                    light.Color             = VRayGlobal.ToVRayColor(environmentLightColor);
                
                if (IsParamChanged(VRayLightRigSimpleComponent.Inputs.EnvLightAngle))
                    light.Transform         = EnvironmentLightTransform;
                
                if (IsParamChanged(VRayLightRigSimpleComponent.Inputs.EnvLightIntensity))
                    light.Intensity         = (float)environmentLightIntesity;
            }

            EndUpdateRenderer(renderer, register);
        }
        public override Int32 GetHashCode()
        {
            // OwnerGuid and all eight inputs go into the hash; a new field must be added here too.
            return VRayGlobal.GetHashCodeFromObjects(   OwnerGuid,
                                                        gradient,
                                                        reflection,
                                                        gi,
                                                        giColor,
                                                        environmentLight,
                                                        environmentLightColor,
                                                        environmentLightAngle,
                                                        environmentLightIntesity
                                                    );
        }
    }
}
