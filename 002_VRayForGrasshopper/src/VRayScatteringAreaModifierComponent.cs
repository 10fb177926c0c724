/*
 * Builds area-modifier settings: each solve reads a linked object plus falloff, scale, density,
 * axis and operation into a new VRayScatteringAreaModifierGoo and outputs it. Axis and operation
 * are chosen with option pickers created in PostConstructor. All defaults come from a goo built
 * with no component.
 */
using Grasshopper.Kernel;
using VRayForGrasshopper.Controls;

namespace VRayForGrasshopper
{
    public class VRayScatteringAreaModifierComponent : VRayComponent
    {
        private VRayOptionPicker<Grasshopper.Kernel.Types.GH_Integer> axisPicker;
        private VRayOptionPicker<Grasshopper.Kernel.Types.GH_Integer> operationPicker;

        public VRayScatteringAreaModifierComponent()
        :base
        (
            "ScatteringAreaModifier",
            "Scatter",
            "08C6537E-4B86-4A95-8C17-60FCC8F11BA6",
            Resource.Area_Modifier,
            GH_Exposure.secondary
        )
        { }

        /// <summary>
        /// The pickers are built before base.PostConstructor because the component base registers
        /// parameters from there, and RegisterInputParams passes these instances to AddParameter.
        /// </summary>
        protected override void PostConstructor()
        {
            VRayScatteringAreaModifierGoo defaults = new VRayScatteringAreaModifierGoo(null);
            // The starting selection is defaults.axis, which is 2; if the picker's value is the
            // entry's position, that is the third entry, Z.
            this.axisPicker = new VRayOptionPicker<Grasshopper.Kernel.Types.GH_Integer>
            (
                new string[]
                {
                    Resource.ScatteringAreaModifier_Option_Axis_X,
                    Resource.ScatteringAreaModifier_Option_Axis_Y,
                    Resource.ScatteringAreaModifier_Option_Axis_Z
                },
                defaults.axis
            );
            // Its starting value is defaults.operation, 0, which is the first entry listed here
            // (Include).
            this.operationPicker = new VRayOptionPicker<Grasshopper.Kernel.Types.GH_Integer>(
                new string[]{
                    Resource.ScatteringAreaModifier_Option_Operation_Include,
                    Resource.ScatteringAreaModifier_Option_Operation_Exclude
                },
                defaults.operation
            );

            base.PostConstructor();
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            VRayScatteringAreaModifierGoo defaults = new VRayScatteringAreaModifierGoo(null);
            // The object input is generic and has no default, unlike the other five inputs, which
            // are given the goo's defaults.
            pManager.AddGenericParameter(Resource.ScatteringAreaModifier_Object_Name, Resource.ScatteringAreaModifier_Object_Nickname, Resource.ScatteringAreaModifier_Object_Description, GH_ParamAccess.item);
            pManager.AddIntervalParameter(Resource.ScatteringAreaModifier_Falloff_Name, Resource.ScatteringAreaModifier_Falloff_Nickname, Resource.ScatteringAreaModifier_Falloff_Description, GH_ParamAccess.item, defaults.falloff);
            pManager.AddNumberParameter(Resource.ScatteringAreaModifier_Scale_Name, Resource.ScatteringAreaModifier_Scale_Nickname, Resource.ScatteringAreaModifier_Scale_Description, GH_ParamAccess.item, defaults.scale);
            pManager.AddNumberParameter(Resource.ScatteringAreaModifier_Density_Name, Resource.ScatteringAreaModifier_Density_Nickname, Resource.ScatteringAreaModifier_Density_Description, GH_ParamAccess.item, defaults.density);
            pManager.AddParameter(axisPicker, Resource.ScatteringAreaModifier_Axis_Name, Resource.ScatteringAreaModifier_Axis_Nickname, Resource.ScatteringAreaModifier_Axis_Description, GH_ParamAccess.item);
            pManager.AddParameter(operationPicker, Resource.ScatteringAreaModifier_Operation_Name, Resource.ScatteringAreaModifier_Operation_Nickname, Resource.ScatteringAreaModifier_Operation_Description, GH_ParamAccess.item);

            // Base inputs come after these six, so the Inputs values 0 to 5 stay valid.
            base.RegisterInputParams(pManager);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(Resource.ScatteringAreaModifier_AreaModifier_Name, Resource.ScatteringAreaModifier_AreaModifier_Nickname, Resource.ScatteringAreaModifier_AreaModifier_Description, GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            VRayScatteringAreaModifierGoo goo = new VRayScatteringAreaModifierGoo(this, iteration: DA.Iteration);
            // The read targets the IScatterAreaModifier field; if nothing is read, modifier stays
            // null and the goo's renderer calls skip the nested object.
            DA.GetData((int)Inputs.Modifier, ref goo.modifier);
            DA.GetData((int)Inputs.Falloff, ref goo.falloff);
            DA.GetData((int)Inputs.Scale, ref goo.scale);
            DA.GetData((int)Inputs.Density, ref goo.density);
            DA.GetData((int)Inputs.Axis, ref goo.axis);
            DA.GetData((int)Inputs.Operation, ref goo.operation);

            // Inputs.Modifier is 0, which is the index of the only output.
            DA.SetData((int)Inputs.Modifier, goo);

            UpdateHashMatrix(goo);
        }

        /// <summary>
        /// The values are used as input indexes and must follow the order of registration: Modifier
        /// 0 through Operation 5.
        /// </summary>
        public enum Inputs
        {
            Modifier,
            Falloff,
            Scale,
            Density,
            Axis,
            Operation
        }
    }
}
