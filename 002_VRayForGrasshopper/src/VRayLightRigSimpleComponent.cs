/*
 * Grasshopper component that exposes the simple rig's eight inputs and outputs one
 * VRayLightRigSimpleGoo per solve iteration. The input registration order, the GetData indices,
 * the hashMatrix rows and the Inputs enum share the numbering 0 to 7. The goo's UpdateRenderer
 * uses that enum to test which inputs changed, so all four must be edited together. None of the
 * inputs is a file, so no path resolution step runs here.
 */
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Rhino.Geometry;

using VRay;
using VRayGlobal = VRayForGrasshopper.VRayGlobal;
using VRayDebugger = VRayForGrasshopper.VRayDebugger;
using VRayForGrasshopper;
using VRay.Plugins;
using GH_IO.Serialization;

/// <summary>
/// Simple difference lighting component.
/// </summary>
namespace VRayForGrasshopper
{
    /*! \brief Constructs data structures for simple difference lighting. */
    public class VRayLightRigSimpleComponent : VRayComponent
    {
        /// <summary>
        /// The GUID string identifies the component in saved documents and must stay fixed;
        /// "Lighting" sits in the same argument position as in the dome component.
        /// </summary>
        public VRayLightRigSimpleComponent() : base(  "RigSimple",
                                                      "Lighting",
                                                      "{74300155-08E8-418E-B11F-DF963B66CFE0}",
                                                      Resource.LightRig_Simple, 
                                                      Grasshopper.Kernel.GH_Exposure.primary
                                                    )
        {    
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Defaults come from a goo constructed with no owner, keeping parameter defaults and
            // constructor defaults identical.
            var def = new VRayLightRigSimpleGoo(null);

            // Index 0, matching Inputs.Gradient and GetData(0); each following parameter takes the
            // next index.
            pManager.AddBooleanParameter(   Resource.RigSimple_GradientOn_Name,         
                                            Resource.RigSimple_GradientOn_Nickname,         
                                            Resource.RigSimple_GradientOn_Description,         
                                            GH_ParamAccess.item, 
                                            def.gradient);
            pManager.AddBooleanParameter(   Resource.RigSimple_ReflectEnvOn_Name, 
                                            Resource.RigSimple_ReflectEnvOn_Nickname, 
                                            Resource.RigSimple_ReflectEnvOn_Description, 
                                            GH_ParamAccess.item, 
                                            def.reflection);
            pManager.AddBooleanParameter(   Resource.RigSimple_GiOn_Name,               
                                            Resource.RigSimple_GiOn_Nickname,             
                                            Resource.RigSimple_GiOn_Description,                       
                                            GH_ParamAccess.item, 
                                            def.gi);
            // Index 3, a colour parameter whose default is the goo's GI colour, (0.8, 0.9, 1.0) as
            // floats.
            pManager.AddColourParameter(    Resource.RigSimple_GiColor_Name,            
                                            Resource.RigSimple_GiColor_Nickname,          
                                            Resource.RigSimple_GiColor_Description,                     
                                            GH_ParamAccess.item, 
                                            def.giColor);
            // Indices 4 to 7 belong to the directional light: its on switch, colour, heading in
            // degrees and intensity.
            pManager.AddBooleanParameter(   Resource.RigSimple_LightOn_Name,            
                                            Resource.RigSimple_LightOn_Nickname,          
                                            Resource.RigSimple_LightOn_Description,                    
                                            GH_ParamAccess.item, 
                                            def.environmentLight);
            pManager.AddColourParameter(    Resource.RigSimple_LightColor_Name,         
                                            Resource.RigSimple_LightColor_Nickname,       
                                            Resource.RigSimple_LightColor_Description,                
                                            GH_ParamAccess.item, 
                                            def.environmentLightColor);
            pManager.AddNumberParameter(    Resource.RigSimple_LightAngle_Name,         
                                            Resource.RigSimple_LightAngle_Nickname,       
                                            Resource.RigSimple_LightAngle_Description,                
                                            GH_ParamAccess.item, 
                                            def.environmentLightAngle);
            pManager.AddNumberParameter(    Resource.RigSimple_LightIntensity_Name,     
                                            Resource.RigSimple_LightIntensity_Nickname,   
                                            Resource.RigSimple_LightIntensity_Description,            
                                            GH_ParamAccess.item, 
                                            def.environmentLightIntesity);
        }
        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(Resource.Rig_Lighting_Name, Resource.Rig_Lighting_Nickname, Resource.Rig_Lighting_Description, GH_ParamAccess.item);
        }
        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA"> The DA object can be used to retrieve data from input parameters and 
        /// Indices for the input</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // One goo per iteration, tagged with DA.Iteration, so each branch of input data gets
            // its own rig object.
            VRayLightRigSimpleGoo rig = new VRayLightRigSimpleGoo(this, DA.Iteration);
            {
                // GetData leaves the constructor default in a field when its input has no data.
                DA.GetData(0, ref rig.gradient);
                DA.GetData(1, ref rig.reflection);
                DA.GetData(2, ref rig.gi);
                DA.GetData(3, ref rig.giColor);
                DA.GetData(4, ref rig.environmentLight);
                DA.GetData(5, ref rig.environmentLightColor);
                DA.GetData(6, ref rig.environmentLightAngle);
                DA.GetData(7, ref rig.environmentLightIntesity);
            }
            // Dump plugin.
            DA.SetData(0, rig);

            // Hash spam.
            hashMatrix[0].Add(rig.gradient.GetHashCode());
            // Each input's hash goes into the hashMatrix row with the same index as that input.
            hashMatrix[1].Add(rig.reflection.GetHashCode());
            hashMatrix[2].Add(rig.gi.GetHashCode());
            hashMatrix[3].Add(rig.giColor.GetHashCode());
            hashMatrix[4].Add(rig.environmentLight.GetHashCode());
            hashMatrix[5].Add(rig.environmentLightColor.GetHashCode());
            hashMatrix[6].Add(rig.environmentLightAngle.GetHashCode());
            hashMatrix[7].Add(rig.environmentLightIntesity.GetHashCode());
        }

        /// <summary>
        /// Ordinals 0 to 7 must follow the registration order above.
        /// </summary>
        public enum Inputs
        {
            Gradient,
            Reflection,
            GI,
            GIColor,
            /// <summary>
            /// EnvLight through EnvLightIntensity are tested as one group in UpdateRenderer before
            /// the light is fetched.
            /// </summary>
            EnvLight,
            EnvLightColor,
            EnvLightAngle,
            EnvLightIntensity
        }
    }
}
