/*
 * Defines the geometry object for a proxy scene: it places a scene file in the renderer with a
 * plane, scale, light flag and visibility, and draws its viewport preview. The owning scene
 * component supplies the cached file data, through GetSceneFile, and the preview mode.
 * UpdatePreviewCache takes a snapshot of both, and the draw methods read only that snapshot.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;
using Rhino.Render;
using VRay;
using VRay.Plugins;
using Color = Rhino.Display.Color4f;
using Light = Rhino.Render.RenderLight;
using Material = Rhino.Render.RenderMaterial;
using Texture = Rhino.Render.RenderTexture;
using VRayForGrasshopper.Properties;

namespace VRayForGrasshopper
{
    public class VRayProxySceneGoo : VRayGeometryGoo
    {
        public string file;
        public bool lights;
        public Plane plane;
        public double scale;
        public bool visible;

        public VRayProxySceneGoo(VRayComponent component, int iteration = 0) : base(component, iteration)
        {
            file = "";
            lights = true;
            plane = Plane.WorldXY;
            scale = 1.0;
            visible = true;
        }

        public override void AddToRenderer(VRayRenderer renderer, PluginRegister register)
        {
            if (!BeginAddToRenderer(renderer, register))
            {
                return;
            }

            // Fetches the object's renderer plugin under the name "scene", then sets every
            // property from this object's fields.
            VRayScene sceneIface = FetchPlugin<VRayScene>(renderer, register, "scene", true);

            sceneIface.Filepath = file;
            sceneIface.AddLights = lights;
            sceneIface.Transform = VRayGlobal.ToVRay(plane, scale);
            // Visibility maps to the inverted Disable flag, so a hidden object stays in the scene
            // but is switched off.
            sceneIface.Disable = !visible;
            EndAddToRenderer(renderer, register);
        }

        public override void UpdateRenderer(VRayRenderer renderer, PluginRegister register)
        {
            if (!BeginUpdateRenderer(renderer, register))
            {
                return;
            }

            // Any change to these inputs rebuilds the plugin by unregistering it and adding it
            // again, rather than updating it in place.
            if (IsParamChanged(new IConvertible[]
            {
                VRayProxySceneComponent.Inputs.File,
                VRayProxySceneComponent.Inputs.Plane,
                VRayProxySceneComponent.Inputs.Scale,
                VRayProxySceneComponent.Inputs.Lights,
                VRayProxySceneComponent.Inputs.Visible,
            }))
            {
                register.Unregister(OwnerGuid, m_iteration, renderer);
                AddToRenderer(renderer, register);
                // Returns without EndUpdateRenderer, because AddToRenderer has already finished
                // with EndAddToRenderer.
                return;
            }

            EndUpdateRenderer(renderer, register);
        }

        
        /// <summary>
        /// Scales about the world origin first, then maps world XY onto the plane; with scale 2,
        /// the file point (1,0,0) lands at plane.Origin + 2 * plane.XAxis.
        /// </summary>
        public Rhino.Geometry.Transform Transform
        {
            get
            {
                return
                    Rhino.Geometry.Transform.ChangeBasis(plane, Plane.WorldXY) *
                    Rhino.Geometry.Transform.Scale(Point3d.Origin, scale);
            }
        }

        public override BoundingBox BoundingBox
        {
            get
            {
                // An object with no scene component as owner has an empty box.
                if (!(Owner is VRayProxySceneComponent comp)) return BoundingBox.Empty;
                return VRayGlobal.Transformed(comp.GetSceneFile(file).BoundingBox, Transform);
            }
        }

        /// <summary>
        /// Captures the preview mode along with the file data, so the draw methods follow the mode
        /// that was current when the cache was last rebuilt.
        /// </summary>
        sealed class LocalPreviewCache : PreviewCache
        {
            public VRayProxySceneComponent.FileCache fileInfo;
            public VRayProxySceneComponent.PreviewTypes previewType = VRayProxySceneComponent.PreviewTypes.BoundingBox;
        }

        public override PreviewCache UpdatePreviewCache()
        {
            if (!(Owner is VRayProxySceneComponent comp)) return null;
            var fileInfo = comp.GetSceneFile(file);
            return new LocalPreviewCache
            {
                boundingBox = VRayGlobal.Transformed(fileInfo.BoundingBox, Transform),
                previewType = comp.PreviewType,
                fileInfo = fileInfo
            };
        }

        public override void DrawViewportMeshes(GH_PreviewMeshArgs args)
        {
            if (!(this.PreviewCache is LocalPreviewCache cache) || cache.fileInfo.PreviewMesh == null) return;

            // The file's geometry is in its own coordinates, so the object's transform is applied
            // on top of the viewport's; the pop at the end must always match this push.
            args.Pipeline.PushModelTransform(args.Pipeline.ModelTransform * Transform);
            switch (cache.previewType)
            {
                case VRayProxySceneComponent.PreviewTypes.PreviewFaces:
                // Both modes draw the same preview mesh; the box and point modes draw nothing here
                // and are handled by the wire pass.
                case VRayProxySceneComponent.PreviewTypes.AllFaces:
                    args.Pipeline.DrawMeshShaded(cache.fileInfo.PreviewMesh, args.Material);
                    break;
            }
            args.Pipeline.PopModelTransform();
        }

        public override void DrawViewportWires(GH_PreviewWireArgs args)
        {
            if (!(this.PreviewCache is LocalPreviewCache cache))
            {
                return;
            }
            args.Pipeline.PushModelTransform(args.Pipeline.ModelTransform * Transform);

            switch (cache.previewType)
            {
                case VRayProxySceneComponent.PreviewTypes.BoundingBox:
                    args.Pipeline.DrawBox(cache.fileInfo.BoundingBox, args.Color);
                    break;
                case VRayProxySceneComponent.PreviewTypes.Point:
                    // Marks the centre of the bottom face of the file's box, before the pushed
                    // transform places it.
                    args.Pipeline.DrawPoint(cache.fileInfo.BoundingBox.PointAt(0.5, 0.5, 0.0), args.Color);
                    break;
            }

            args.Pipeline.PopModelTransform();
        }

        /// <summary>
        /// Yields only this object's own input fields, in a fixed order, and nothing from the
        /// cached file.
        /// </summary>
        public override IEnumerable<object> EnumParamHashSources
        {
            get
            {
                yield return file;
                yield return lights;
                yield return plane;
                yield return scale;
                yield return visible;
            }
        }
    }
}
