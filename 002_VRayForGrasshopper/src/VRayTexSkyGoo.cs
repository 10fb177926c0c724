/*
 * Describes a sky texture that may be driven by a sun light goo and pushes it to the renderer as a
 * TexSky plugin. AddToRenderer adds the sun first and then links the sun's principal plugin as the
 * sky's Sun. UpdateRenderer refreshes the sun and relinks it only when the Sun input is reported
 * changed. The sun is also walked when recording active components and is the only hash source.
 */
using System;
using System.Collections.Generic;

using Rhino.Geometry;

using VRay;
using VRay.Plugins;
using VRayForGrasshopper.Extensions;

namespace VRayForGrasshopper
{
    public class VRayTexSkyGoo : VRayTextureGoo
    {
        //input params
        public VRayLightSunGoo sun;

        public VRayTexSkyGoo(VRayComponent component, int iteration = 0) : base(component, iteration)
        {
            sun = null;
        }

        public override void AddToRenderer(VRayRenderer renderer, PluginRegister register)
        {
            if (!BeginAddToRenderer(renderer, register)) return;

            if (sun != null)
            {
                sun.AddToRenderer(renderer, register);
            }

            //add params for texture types
            var texSky = this.FetchPlugin<TexSky>(renderer, register, "texSky");
            if (sun != null)
            {
                // With no sun, the Sun property is left unset on the new plugin.
                texSky.Sun = sun.GetPrincipalPlugin(renderer);
            }

            PrincipalPluginName = texSky.GetName();

            EndAddToRenderer(renderer, register);
        }

        public override void UpdateRenderer(VRayRenderer renderer, PluginRegister register)
        {
            if (!BeginUpdateRenderer(renderer, register)) return;

            if (sun != null)
            {
                sun.UpdateRenderer(renderer, register);
            }

            if (IsParamChanged(VRayTexSkyComponent.Inputs.Sun))
            {
                var texSky = this.FetchPlugin<TexSky>(renderer, register, "texSky");
                texSky.Sun = sun?.GetPrincipalPlugin(renderer);
            }

            EndUpdateRenderer(renderer, register);
        }


        public override void FillActiveComponents(Dictionary<Guid, HashSet<int>> componentIterations)
        {
            base.FillActiveComponents(componentIterations);

            if (sun != null)
            {
                sun.FillActiveComponents(componentIterations);
            }
        }

        public override IEnumerable<object> EnumParamHashSources
        {
            get
            {
                // A single entry, lining up with VRayTexSkyComponent.Inputs.Sun; a missing sun is
                // yielded as null.
                yield return sun;
            }
        }
    }
}
