/*
 * Holds the settings of a fog volume and pushes them into a V-Ray EnvironmentFog plugin named
 * volumeEnvironmentFog. AddToRenderer first adds every attached light, then creates the fog
 * plugin, writes all settings and records the plugin's name as PrincipalPluginName. UpdateRenderer
 * refreshes the lights and rewrites only the settings whose inputs changed. Lights are referenced
 * by the plugin names they recorded, so a light must have been added before the fog looks it up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Rhino.Display;
using static VRayForGrasshopper.VRayForGrasshopperPlugin;
using VRay;
using VRay.Plugins;
using Color = System.Drawing.Color;

namespace VRayForGrasshopper
{
    public class VRayEnvVolFog : VRayEnvVolGoo
    {

        public Color color;
        public Color emission;
        public double distance;
        public double height;
        public bool scatterGi;
        public int lightMode;
        public List<VRayLightGoo> lights;

        public VRayEnvVolFog(VRayComponent component, int iteration = 0) : base(component, iteration)
        {
            // The defaults are light grey fog, black emission, distance 1000, height 200, no GI
            // scattering and lightMode 1. The component reads these same values as its input
            // defaults and as its picker default.
            this.color = Color.FromArgb(237, 237, 237);
            this.emission = Color.Black;
            this.distance = 1000.0d;
            this.height = 200.0d;
            this.scatterGi = false;
            this.lightMode = 1;
            this.lights = new List<VRayLightGoo> ();
        }

        public override void AddToRenderer (VRayRenderer renderer, PluginRegister register)
        {
            if ( !BeginAddToRenderer (renderer, register) )
                return;

            

            foreach ( var light in lights ) {
                light?.AddToRenderer (renderer, register);
            }

            var plugin = FetchPlugin<EnvironmentFog> (renderer, register, "volumeEnvironmentFog", true);
            plugin.Color = VRayGlobal.ToVRay (color);
            plugin.Emission = VRayGlobal.ToVRay(emission);
            // Doubles are narrowed to float here, so very large or very precise values lose
            // precision.
            plugin.Distance = (float)distance;
            plugin.Height = (float)height;
            plugin.ScatterGi = scatterGi;
            plugin.LightMode = lightMode;
            plugin.Lights = FetchLights (renderer).ToList ();
            // This is set only at creation and never touched in UpdateRenderer, so the fog always
            // affects the background.
            plugin.AffectBackground = true;
            

            PrincipalPluginName = plugin.GetName ();
            EndAddToRenderer (renderer, register);
        }

        public override void UpdateRenderer (VRayRenderer renderer, PluginRegister register)
        {
            if ( !BeginUpdateRenderer (renderer, register) )
                return;

            foreach ( var light in lights ) {
                light?.UpdateRenderer (renderer, register);
            }

            var plugin = GetPlugin<EnvironmentFog> (renderer, register, "volumeEnvironmentFog", true);
            // check if each RenderView paremater was changed since last sync and change it

            if ( IsParamChanged(VRayEnvVolFogComponent.Inputs.Color) ) {
                plugin.Color = VRayGlobal.ToVRay (color);
            }
            if ( IsParamChanged (VRayEnvVolFogComponent.Inputs.Emission) ) {
                plugin.Emission = VRayGlobal.ToVRay (emission);
            }
            if ( IsParamChanged (VRayEnvVolFogComponent.Inputs.Distance) ) {
                plugin.Distance = (float)distance;
            }
            if ( IsParamChanged (VRayEnvVolFogComponent.Inputs.Height) ) {
                plugin.Height = (float)height;
            }
            if ( IsParamChanged (VRayEnvVolFogComponent.Inputs.ScatterGI) ) {
                plugin.ScatterGi = scatterGi;
            }
            if ( IsParamChanged (VRayEnvVolFogComponent.Inputs.LightMode) ) {
                plugin.LightMode = lightMode;
            }
            // When the Lights input changes, the whole light list is rebuilt from the lights'
            // current plugin names.
            if ( IsParamChanged (VRayEnvVolFogComponent.Inputs.Lights) ) {
                plugin.Lights = FetchLights (renderer).ToList ();
            }


            EndUpdateRenderer (renderer, register);
        }

        public override void FillActiveComponents (Dictionary<Guid, HashSet<int>> componentIterations)
        {
            base.FillActiveComponents (componentIterations);

            // Lights are reported after the base call, so their source components also count as
            // active.
            foreach ( var light in lights ) {
                light?.FillActiveComponents (componentIterations);
            }
        }

        /// <summary>
        /// Lazily yields the renderer plugin for each non-null light, looked up by its
        /// PrincipalPluginName. Null entries are skipped, so a list of two lights with one null
        /// gives one plugin. Callers force the enumeration with ToList.
        /// </summary>
        IEnumerable<object> FetchLights (VRayRenderer renderer)
        {
            foreach ( var t in lights ) {
                if ( t != null )
                    yield return renderer.GetPlugin (t.PrincipalPluginName);
            }
        }

        /// <summary>
        /// Values are yielded in the same order as VRayEnvVolFogComponent.Inputs, and the lights
        /// entry is the list object itself.
        /// </summary>
        public override IEnumerable<object> EnumParamHashSources
        {
            get
            {
                yield return this.color;
                yield return this.emission;
                yield return this.distance;
                yield return this.height;
                yield return this.scatterGi;
                yield return this.lightMode;
                yield return this.lights;
            }
        }
    }
}
