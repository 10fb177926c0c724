/*
 * Holds spline scattering settings and the component that produces them. For each iteration, the
 * component reads four numbers into a VRayScatteringSplineGoo and outputs it. ApplyToScatter later
 * copies those numbers onto a GeomScatter plugin. The goo creates no plugins of its own, so adding
 * and updating it in the renderer only run the shared begin and end steps.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Collections.Generic;

namespace VRayForGrasshopper
{
    public class VRayScatteringSplineGoo : VRayScatteringGoo
    {
        /// <summary>
        /// Public so SolveInstance can pass each field by ref to GetData. The constructor values
        /// double as the component's input defaults.
        /// </summary>
        public double spacing;
        public double jitter;
        public double offset;
        public double followAmount;

        public VRayScatteringSplineGoo(GH_ActiveObject component, int iteration = 0) : base(component, iteration)
        {
            spacing = 500;
            jitter = 0;
            offset = 0;
            followAmount = 1;
        }

        /// <summary>
        /// Creates no plugin of its own: only the base begin and end steps run, and nothing happens
        /// when BeginAddToRenderer returns false.
        /// </summary>
        public override void AddToRenderer(VRay.VRayRenderer renderer, PluginRegister register)
        {
            if (!BeginAddToRenderer(renderer, register)) {
                return;
            }

            EndAddToRenderer(renderer, register);
        }

        public override void UpdateRenderer(VRay.VRayRenderer renderer, PluginRegister register)
        {
            if (!BeginUpdateRenderer(renderer, register)) {
                return;
            }

            EndUpdateRenderer(renderer, register);
        }

        /// <summary>
        /// Narrows each double to float for the plugin properties, so a value such as 0.1 is stored
        /// as the nearest float.
        /// </summary>
        public override void ApplyToScatter(VRay.Plugins.GeomScatter scatter,
                                            VRay.VRayRenderer        renderer,
                                            PluginRegister           register)
        {
            scatter.SplineSpacing = (float)spacing;
            scatter.SplineJitter = (float)jitter;
            scatter.SplineOffset = (float)offset;
            scatter.SplineFollowAmount = (float)followAmount;
        }

        /// <summary>
        /// Marks this goo as the spline variant of scattering.
        /// </summary>
        public override ScatteringMode Mode => ScatteringMode.Spline;

        /// <summary>
        /// Yields every setting of this goo in field order; a new setting needs to be added here as
        /// well to keep the list complete.
        /// </summary>
        public override IEnumerable<object> EnumParamHashSources
        {
            get
            {
                yield return spacing;
                yield return jitter;
                yield return offset;
                yield return followAmount;
            }
        }
    }

    public class VRayScatteringSplineComponent : VRayComponent
    {
        /// <summary>
        /// Indices follow the registration order in RegisterInputParams; SolveInstance reads each
        /// input by casting these values.
        /// </summary>
        public enum Inputs
        {
           Spacing = 0,
           Jitter,
           Offset,
           FollowAmount
        }

        public VRayScatteringSplineComponent() :
            base("ScatteringSpline", "Scatter", "F11923BC-5BF3-4D26-8965-B5B85FA6EE75", Resource.Scattering_Spline, GH_Exposure.secondary) { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Throwaway goo used only for its constructor defaults, so each input starts at the
            // goo's own value, for example a spacing of 500.
            var tempScatteringPrams = new VRayScatteringSplineGoo(null);

            pManager.AddNumberParameter(Resource.ScatteringSpline_Spacing_Name,
                                        Resource.ScatteringSpline_Spacing_Nickname,
                                        Resource.ScatteringSpline_Spacing_Description,
                                        GH_ParamAccess.item,
                                        tempScatteringPrams.spacing);

            pManager.AddNumberParameter( Resource.ScatteringSpline_Jitter_Name,
                                        Resource.ScatteringSpline_Jitter_Nickname,
                                        Resource.ScatteringSpline_Jitter_Description,
                                        GH_ParamAccess.item,
                                        tempScatteringPrams.jitter);

            pManager.AddNumberParameter(Resource.ScatteringSpline_Offset_Name,
                                        Resource.ScatteringSpline_Offset_Nickname,
                                        Resource.ScatteringSpline_Offset_Description,
                                        GH_ParamAccess.item,
                                        tempScatteringPrams.offset);

            pManager.AddNumberParameter( Resource.ScatteringSpline_FollowAmount_Name,
                                        Resource.ScatteringSpline_FollowAmount_Nickname,
                                        Resource.ScatteringSpline_FollowAmount_Desciption,
                                        GH_ParamAccess.item,
                                        tempScatteringPrams.followAmount);

            // The base inputs come after the four registered here, following FollowAmount.
            base.RegisterInputParams(pManager);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(Resource.Scattering_Config_Name,
                                    Resource.Scattering_Config_Nickname,
                                    Resource.Scattering_Config_Description,
                                    GH_ParamAccess.item);
            
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // A new goo for each iteration; an input that yields nothing leaves the constructor
            // default in place.
            VRayScatteringSplineGoo scatterSplineGoo = new VRayScatteringSplineGoo(this, DA.Iteration);

            DA.GetData((int)Inputs.Spacing, ref scatterSplineGoo.spacing);
            DA.GetData((int)Inputs.Jitter, ref scatterSplineGoo.jitter);
            DA.GetData((int)Inputs.Offset, ref scatterSplineGoo.offset);
            DA.GetData((int)Inputs.FollowAmount, ref scatterSplineGoo.followAmount);

            DA.SetData(0, scatterSplineGoo);

            UpdateHashMatrix(scatterSplineGoo);
        }
    }
}
