/*
 * Holds the settings of a mesh light whose emitter shape comes from arbitrary Grasshopper
 * geometry, meshed into a GeomStaticMesh. AddToRenderer creates the "lightMesh" plugin with its
 * texture and geometry as child plugins named under it. UpdateRenderer rewrites only the changed
 * inputs and refetches the geometry plugin when the geometry changes. The viewport preview
 * delegates to the input geometry's own drawing. As an IScatterModel, it lists the LightMesh
 * plugins registered for its component and iteration.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Plugin = VRay.Plugins.Plugin;
using Transform = VRay.Transform;
using Vector = VRay.Vector;
using VRayRenderer = VRay.VRayRenderer;

namespace VRayForGrasshopper
{
    /// <summary>
    /// VRayLightMesh data type.
    /// </summary>
    public class VRayLightMeshGoo : VRayLightGoo, IScatterModel 
    {
        public bool on;
        public VRayAColorTexFileNameGoo texture;
        public double intensity;
        public VRayGlobal.LightUnits units;
        public bool invisible;
        /// <summary>
        /// The geometry is null until the component sets it. While it is null, BoundingBox reports
        /// Empty and the preview draws nothing.
        /// </summary>
        public IGH_GeometricGoo geometry;       
        
        public VRayLightMeshGoo(VRayComponent component, int iteration = 0) : base(component, iteration)
        {
            on = true;
            texture = new VRayAColorTexFileNameGoo(VRay.Color.White);
            intensity = 30.0;
            units = VRayGlobal.LightUnits.Default;
            invisible = false;
            geometry = null;
        }

        #region IVRayGoo implementation

        /// <seealso cref="IVRayGoo.AddToRenderer"/>
        public override void AddToRenderer(VRayRenderer renderer, PluginRegister register)
        {
            if (!BeginAddToRenderer(renderer, register))
            {
                return;
            }
            
            var lightMesh = FetchPlugin<VRay.Plugins.LightMesh>(renderer, register, "lightMesh");
            lightMesh.Enabled = on;
            lightMesh.Invisible = invisible;
            // The texture and geometry children are named "<lightMesh name>/tex" and "<lightMesh
            // name>/geometry", and UpdateRenderer refers to them by the same names.
            lightMesh.Tex = texture.AddToRenderer(renderer, register, this, lightMesh.GetName() + "/tex");
            lightMesh.Intensity = (float)intensity;
            lightMesh.Units = (int)units;
            // FetchGeometry returns null when meshing yields no vertices, which leaves the light
            // without geometry.
            lightMesh.Geometry = FetchGeometry(renderer, register, lightMesh.GetName() + "/geometry");
            lightMesh.UseTex = true;
            // The texture resolution is fixed at 512 and has no input.
            lightMesh.TexResolution = 512;
            PrincipalPluginName = lightMesh.GetName();

            EndAddToRenderer(renderer, register);
        }

        /// <seealso cref="IVRayGoo.UpdateRenderer"/>
        public override void UpdateRenderer(VRayRenderer renderer, PluginRegister register)
        {
            if (!BeginUpdateRenderer(renderer, register))
            {
                return;
            }

            var lightMesh = GetPlugin<VRay.Plugins.LightMesh>(renderer, register, "lightMesh");
            if (IsParamChanged(VRayLightMeshComponent.Inputs.Intensity))
            {
                lightMesh.Intensity = (float)intensity;
            }
            if (IsParamChanged(VRayLightMeshComponent.Inputs.Geometry))
            {
                // In interactive rendering, the old geometry plugin is unregistered for this owner
                // before a new one is fetched under the same name. Otherwise this step is skipped.
                if (VRayGlobal.IsInteractive(renderer))
                {
                    register.Unregister(OwnerGuid, new [] { lightMesh.GetName() + "/geometry" }, renderer);
                }
                lightMesh.Geometry = FetchGeometry(renderer, register, lightMesh.GetName() + "/geometry");
            }
            if (IsParamChanged(VRayLightMeshComponent.Inputs.Units))
            {
                lightMesh.Units = (int)units;
            }
            // On and Texture share one branch, so a change to either one rewrites both Enabled and
            // Tex.
            if (IsParamChanged(VRayLightMeshComponent.Inputs.On, VRayLightMeshComponent.Inputs.Texture))
            {
                lightMesh.Enabled = on;
                lightMesh.Tex = texture.UpdateRenderer(renderer, register, this, lightMesh.GetName() + "/tex");
            }
            if (IsParamChanged(VRayLightMeshComponent.Inputs.Invisible))
            {
                lightMesh.Invisible = invisible;
            }

            EndUpdateRenderer(renderer, register);
        }

        /// <seealso cref="IVRayGoo.UpdatePreviewCache"/>
        public override PreviewCache UpdatePreviewCache()
        {
            // Only geometry that can draw its own preview gets a cache. The cache's box is the
            // geometry's bounding box.
            if (!(geometry is IGH_PreviewData))
            {
                return null;
            }

            return new PreviewCache { boundingBox = geometry.Boundingbox };
        }

        /// <seealso cref="IVRayGoo.DrawViewportWires"/>
        public override void DrawViewportWires(GH_PreviewWireArgs args)
        {
            if (geometry is IGH_PreviewData data)
            {
                data.DrawViewportWires(args);
            }
        }

        /// <seealso cref="IVRayGoo.DrawViewportMeshes"/>
        public override void DrawViewportMeshes(GH_PreviewMeshArgs args)
        {
            if (geometry is IGH_PreviewData data)
            {
                data.DrawViewportMeshes(args);
            }
        }

        #endregion

        /// <summary>
        /// Create a GeomStaticMesh plugin from given geometry.
        /// </summary>
        private VRay.Plugins.GeomStaticMesh FetchGeometry(VRayRenderer renderer, PluginRegister register, string name = @"geometry")
        {
            // Meshing uses the static geometry component's RhinoDefault quality, so the light's
            // mesh matches what that component would produce.
            var meshData = GeomMeshData.FromGHGeometry(geometry, VRayStaticGeometryComponent.MeshingQuality.RhinoDefault);
            // An empty mesh produces no plugin at all, rather than a GeomStaticMesh with no
            // vertices.
            if (!meshData.Vertices.Any())
            {
                return null;
            }
            return meshData.FillGeomStaticMesh(FetchPlugin<VRay.Plugins.GeomStaticMesh>(renderer, register, name, false));
        }
        
        /// <seealso cref="IScatterModel.EnumScatterObjects"/>
        public IEnumerable<Plugin> EnumScatterObjects(VRayRenderer renderer, PluginRegister register)
        {
            // The scatter objects are every LightMesh plugin that the register holds for this
            // owner and iteration.
            return register.EnumPluginsPerComponent<VRay.Plugins.LightMesh>(OwnerGuid, m_iteration, renderer);
        }
        
        /// <seealso cref="IVRayGoo.FillActiveComponents"/>
        public override void FillActiveComponents(Dictionary<System.Guid, HashSet<int>> componentIterations)
        {
            base.FillActiveComponents(componentIterations);
            texture?.FillActiveComponents(componentIterations);
        }

        public override BoundingBox BoundingBox => geometry?.Boundingbox ?? BoundingBox.Empty;
        
        /// <seealso cref="VRayGoo.EnumParamHashSources"/>
        public override IEnumerable<object> EnumParamHashSources
        {
            get
            {
                yield return on;
                yield return texture;
                yield return intensity; 
                yield return units; 
                yield return invisible;
                yield return geometry; 
            }
        }
    }
}
