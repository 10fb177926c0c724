/*
 * Describes a gradient ramp texture and sends it to the renderer as a TexRamp plugin linked to a
 * UVW generator. Colours and positions are held as parallel lists and converted to object arrays:
 * colours through VRayGlobal.ToVRay and positions as boxed doubles. AddToRenderer adds the UVW goo
 * before reading its principal plugin. UpdateRenderer rewrites only the properties whose inputs
 * are reported changed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Color = System.Drawing.Color;
using System.Linq;

using Grasshopper.Kernel.Types;
using Rhino.Geometry;

using VRay;
using VRay.Plugins;
using VRayForGrasshopper.Extensions;

namespace VRayForGrasshopper
{
    public class VRayTexRampGoo : VRayTextureGoo
    {
        //input params
        public int type;
        public int interpolation;
        public List<Color> colors;
        public List<double> positions;
        public VRayUVWGoo uvw;

        public VRayTexRampGoo(VRayComponent component, int iteration = 0) : base(component, iteration)
        {
            // Both default to 1; the component's option pickers start from these values.
            type = 1;
            interpolation = 1;
            colors = new List<Color>();
            positions = new List<double>();
            uvw = null;
        }

        public override void AddToRenderer(VRay.VRayRenderer renderer, PluginRegister register)
        {
            if (!BeginAddToRenderer(renderer, register)) return;

            // Relies on uvw being non-null; the component's SolveInstance replaces a missing UVW
            // with a shared default before output.
            uvw.AddToRenderer(renderer, register);

            //add params for texture types
            var texRamp = this.FetchPlugin<TexRamp>(renderer, register, "texRamp");
            texRamp.TexRampType = type;
            texRamp.Interpolation = interpolation;
            // For example, the default colours Black and White become a two-element object array
            // of renderer colours.
            texRamp.Colors = colors.Select(clr => (AColor)VRayGlobal.ToVRay(clr)).Cast<object>().ToArray();
            texRamp.Positions = positions.Cast<object>().ToArray();
            texRamp.Uvwgen = uvw.GetPrincipalPlugin(renderer);

            PrincipalPluginName = texRamp.GetName();

            EndAddToRenderer(renderer, register);
        }

        public override void UpdateRenderer(VRay.VRayRenderer renderer, PluginRegister register)
        {
            if (!BeginUpdateRenderer(renderer, register)) return;

            var texRamp = this.GetPlugin<TexRamp>(renderer, register, "texRamp");

            if (IsParamChanged(VRayTexRampComponent.Inputs.Type))
            {
                texRamp.TexRampType = type;
            }

            if (IsParamChanged(VRayTexRampComponent.Inputs.Interpolation))
            {
                texRamp.Interpolation = interpolation;
            }

            if (IsParamChanged(VRayTexRampComponent.Inputs.Colors))
            {
                texRamp.Colors = colors.Select(clr => (AColor)VRayGlobal.ToVRay(clr)).Cast<object>().ToArray();
            }

            if (IsParamChanged(VRayTexRampComponent.Inputs.Positions))
            {
                texRamp.Positions = positions.Cast<object>().ToArray();
            }

            if (IsParamChanged(VRayTexRampComponent.Inputs.UVW))
            {
                uvw.UpdateRenderer(renderer, register);
            }

            EndUpdateRenderer(renderer, register);
        }

        public override VRayUVWGoo TexturePlacement
        {
            // Returns the UVW goo, which after SolveInstance is either the wired value or the
            // component's shared default.
            get { return uvw; }
        }


        public override void FillActiveComponents(Dictionary<Guid, HashSet<int>> componentIterations)
        {
            base.FillActiveComponents(componentIterations);

            if (uvw != null)
            {
                uvw.FillActiveComponents(componentIterations);
            }
        }

        public override IEnumerable<object> EnumParamHashSources
        {
            // Entries follow the VRayTexRampComponent.Inputs order; the lists are yielded as whole
            // list objects, not element by element.
            get { yield return type; yield return interpolation; yield return colors; yield return positions; yield return uvw; }
        }
    }
}
