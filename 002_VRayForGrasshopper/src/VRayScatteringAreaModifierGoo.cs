/*
 * Describes an area modifier: a linked object together with falloff interval, scale, density, axis
 * index and operation index. Adding, updating and active-component tracking are each passed on to
 * the linked object only when it is also a VRayGoo; a null or other modifier is skipped silently.
 * The defaults are a zero falloff interval, scale and density of 1.0, axis 2 and operation 0.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Types;
using VRay;
using VRay.Plugins;

namespace VRayForGrasshopper
{
    public class VRayScatteringAreaModifierGoo : VRayGoo
    {
        public IScatterAreaModifier modifier;
        public Rhino.Geometry.Interval falloff;
        public double scale;
        public double density;
        public int axis;
        public int operation;

        public VRayScatteringAreaModifierGoo(GH_ActiveObject component, int iteration = 0)
        :base(component, iteration)
        {
            modifier = null;
            falloff = new Rhino.Geometry.Interval(0.0, 0.0);
            scale = 1.0;
            density = 1.0;
            axis = 2;
            operation = 0;
        }

        public override void AddToRenderer(VRayRenderer renderer, PluginRegister register)
        {
            if(!BeginAddToRenderer(renderer, register))
            {
                return;
            }

            // This iteration of the owning component is registered before the nested modifier is
            // added, so this registration comes before any the nested goo makes.
            register.Register(OwnerGuid, m_iteration, "", true);

            if(modifier is VRayGoo goo)
            {
                goo.AddToRenderer(renderer, register);
            }

            EndAddToRenderer(renderer, register);
        }

        public override void UpdateRenderer(VRayRenderer renderer, PluginRegister register)
        {
            if(!BeginUpdateRenderer(renderer, register))
            {
                return;
            }

            // The nested modifier is updated only when the Modifier input's hash has changed; a
            // change to falloff, scale or other values alone does not reach it.
            if(IsParamChanged(VRayScatteringAreaModifierComponent.Inputs.Modifier))
            {
                if(modifier is VRayGoo goo)
                {
                    goo.UpdateRenderer(renderer, register);
                }
            }

            EndUpdateRenderer(renderer, register);
        }

        /// <summary>
        /// The nested goo's components and iterations are added to the same dictionary, so they are
        /// tracked as active next to this one.
        /// </summary>
        public override void FillActiveComponents(Dictionary<Guid, HashSet<int>> componentIterations)
        {
            base.FillActiveComponents(componentIterations);

            if(modifier is VRayGoo goo)
            {
                goo.FillActiveComponents(componentIterations);
            }
        }

        public override IEnumerable<object> EnumParamHashSources { get
        {
            // The yield order matches the component's Inputs enum, and UpdateRenderer checks for
            // changes by that enum's Modifier value.
            yield return modifier;
            yield return falloff;
            yield return scale;
            yield return density;
            yield return axis;
            yield return operation;
        }}
    }
}
