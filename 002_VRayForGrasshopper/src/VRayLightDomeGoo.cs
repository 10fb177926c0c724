/*
 * Holds the settings of an environment dome light and pushes them into a V-Ray renderer.
 * AddToRenderer creates the "lightDome" plugin and sets every parameter, while UpdateRenderer, on
 * a render already set up, rewrites only the parameters whose inputs IsParamChanged reports as
 * changed. Both paths get the dome texture through FetchDomeTex, which attaches a
 * UVWGenEnvironment oriented by the plane to bitmap and procedural textures. UpdatePreviewCache
 * turns the plane and shape into circle and arc outlines, and DrawViewportWires only draws what
 * that cache holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Plugin = VRay.Plugins.Plugin;
using Transform = VRay.Transform;
using VRayRenderer = VRay.VRayRenderer;

namespace VRayForGrasshopper
{
    /// <summary>
    /// Implements the light dome data type.
    /// It is hemispherical or spherical area light surrounding the scene and acting as infinite (at distance) light.
    /// The texture can be an image or full VRay procedural texture.
    /// </summary>
    public class VRayLightDomeGoo : VRayLightGoo
    {
        /// <summary>
        /// Shape options of the light dome.
        /// </summary>
        public enum Shapes
        {
            Hemisphere,
            Sphere
        }
        
        public bool on;
        public bool invisible;
        /// <summary>
        /// The texture's State decides how FetchDomeTex wraps the plugin it returns: file-name
        /// textures get a new environment UVW generator, and procedural textures may get one.
        /// </summary>
        public VRayAColorTexFileNameGoo texture;
        public double intensity;
        public VRayGlobal.LightUnits units;
        public Shapes shape;
        /// <summary>
        /// The plane drives three things: the dome's Transform, the texture's UvwMatrix, and the
        /// position and orientation of the viewport outlines.
        /// </summary>
        public Plane plane;

        /// <summary>
        /// The component may be null; the component class builds a goo this way only to read these
        /// defaults. The defaults are on and visible, a white colour texture, intensity 1, default
        /// units, a hemisphere and the world XY plane.
        /// </summary>
        public VRayLightDomeGoo(VRayComponent component, int iteration=0) : base(component, iteration)
        {
            on = true;
            invisible = false;
            texture = new VRayAColorTexFileNameGoo(System.Drawing.Color.White);
            intensity = 1.0;
            units = VRayGlobal.LightUnits.Default;
            shape = Shapes.Hemisphere;
            plane = Plane.WorldXY;
        }

        #region IVRayGoo implementation

        /// <seealso cref="IVRayGoo.AddToRenderer"/>
        public override void AddToRenderer(VRayRenderer renderer, PluginRegister register)
        {
            // When the base setup returns false, nothing is created and PrincipalPluginName is
            // left as it was.
            if (!BeginAddToRenderer(renderer, register))
            {
                return;
            }
            
            // The final plugin name comes from dome.GetName(), not from the local key "lightDome".
            // The texture's child plugins are named after it.
            var dome = FetchPlugin<VRay.Plugins.LightDome>(renderer, register, "lightDome");
            dome.Enabled = on;
            dome.Invisible = invisible;
            dome.Intensity = (float)intensity;
            dome.Units = (int)units;
            dome.DomeSpherical = shape == Shapes.Sphere;
            dome.Transform = Transform;
            // UseDomeTex is always true because even a plain colour input reaches the dome as the
            // texture goo's plugin.
            dome.UseDomeTex = true;
            // Here adding is true, so the texture goo creates its plugins instead of updating
            // them.
            dome.DomeTex = FetchDomeTex(renderer, register, dome.GetName());
            PrincipalPluginName = dome.GetName();

            EndAddToRenderer(renderer, register);
        }

        /// <seealso cref="IVRayGoo.UpdateRenderer"/>
        public override void UpdateRenderer(VRayRenderer renderer, PluginRegister register)
        {
            if (!BeginUpdateRenderer(renderer, register))
            {
                return;
            }

            // The update path looks up the plugin under the same local key that AddToRenderer
            // used, rather than fetching a fresh one.
            var dome = GetPlugin<VRay.Plugins.LightDome>(renderer, register, "lightDome");
            if (IsParamChanged(VRayLightDomeComponent.Inputs.On))
            {
                dome.Enabled = on;
            }
            if (IsParamChanged(VRayLightDomeComponent.Inputs.Invisible))
            {
                dome.Invisible = invisible;
            }
            if (IsParamChanged(VRayLightDomeComponent.Inputs.Intensity))
            {
                dome.Intensity = (float)intensity;
            }
            if (IsParamChanged(VRayLightDomeComponent.Inputs.Units))
            {
                dome.Units = (int)units;
            }
            if (IsParamChanged(VRayLightDomeComponent.Inputs.Shape))
            {
                dome.DomeSpherical = shape == Shapes.Sphere;
            }
            // Plane and texture share one branch because the texture's UVW matrix is derived from
            // the plane. A plane change must rebuild the texture's uvwgen, and a new texture must
            // get the current orientation again.
            if (IsParamChanged(VRayLightDomeComponent.Inputs.Plane, VRayLightDomeComponent.Inputs.Texture))
            {
                dome.DomeTex = FetchDomeTex(renderer, register, dome.GetName(), false);
                dome.Transform = Transform;
            }

            EndUpdateRenderer(renderer, register);
        }

        /// <summary>
        /// Fetch the dome texture and set it up for spherical environment mapping.
        /// A bitmap texture is sampled with no internal gamma transformation.
        /// </summary>
        private object FetchDomeTex(VRayRenderer renderer, PluginRegister register, string baseName, bool adding = true)
        {
            // For example, a dome named "D" gives a texture named "D/dome_tex", and a bitmap under
            // that name gives a uvwgen named "D/dome_tex/uvwgen".
            string name = baseName + "/dome_tex";
            
            // Get the plugin.
            object domeTex = adding
                ? texture.AddToRenderer(renderer, register, this, name)
                : texture.UpdateRenderer(renderer, register, this, name);

            // Any state other than FileName or Texture returns domeTex exactly as the texture goo
            // produced it.
            switch (texture.State)
            {
                case VRayAColorTexFileNameGoo.States.FileName:
                    if (domeTex is VRay.Plugins.TexBitmap tex)
                    {
                        // The transfer function is reset only when the bitmap is a BitmapBuffer;
                        // other bitmap kinds keep their own setting.
                        if (tex.Bitmap is VRay.Plugins.BitmapBuffer buffer)
                        {
                            buffer.TransferFunction = 0;
                        }

                        // Fetch the corresponding UVWGenEnvironment plugin
                        var uvwgen = FetchPlugin<VRay.Plugins.UVWGenEnvironment>(renderer, register, $"{tex.GetName()}/uvwgen");

                        // Set MappingType and UVWMatrix
                        // Only spherical mapping is supported.
                        uvwgen.MappingType = "spherical";
                        // The matrix is the transpose of the plane transform's matrix, so rotating
                        // the plane rotates where the image is sampled.
                        uvwgen.UvwMatrix = UvwMatrix;

                        tex.Uvwgen = uvwgen;
                    }
                    break;
                case VRayAColorTexFileNameGoo.States.Texture:
                    if (domeTex is VRay.Plugins.Plugin domeTexPlugin)
                    {
                        // If this is a procedural texture, try setting the uvwgen.
                        var meta = domeTexPlugin.GetMeta();
                        // Procedural textures without a "uvwgen" property are returned unchanged
                        // and get no plane orientation.
                        if (meta.PropertyNames.Contains("uvwgen"))
                        {
                            // Make sure the plugin will set all it's parameters.
                            VRay.Plugins.Plugin newPlugin = FetchPlugin(renderer, register, meta.Type, name);

                            // Copy over the plugin.
                            VRayGlobal.CopyPluginParameters(domeTexPlugin, newPlugin);

                            // There are three outcomes. An existing UVWGenEnvironment is copied
                            // and has the plane matrix composed onto it. A missing uvwgen gets a
                            // fresh spherical one. Any other uvwgen type is kept exactly as
                            // CopyPluginParameters copied it.
                            object originalUvwGen = domeTexPlugin.GetValue("uvwgen");

                            // If existing value is a UVWGenEnvironment plugin reference, the input texture may be wrong.
                            // Use existing UVWGen as a template and override MappingType and UVWMatrix.
                            if (originalUvwGen is VRay.Plugins.UVWGenEnvironment)
                            {
                                // Get original UVWGenEnvironment and create a new one based on it.
                                var edge = originalUvwGen as VRay.Plugins.UVWGenEnvironment;
                                // The copy gets its own name under the new plugin, so the input
                                // texture's original uvwgen is not modified.
                                var uvwgen = FetchPlugin<VRay.Plugins.UVWGenEnvironment>(renderer, register, $"{newPlugin.GetName()}/uvwgen");
                                VRayGlobal.CopyPluginParameters<VRay.Plugins.UVWGenEnvironment>(edge, uvwgen);

                                // Override the UVWMatrix with a modified version
                                uvwgen.UvwMatrix *= UvwMatrix;

                                // Update the uvwgen property value
                                newPlugin.SetValue("uvwgen", uvwgen);
                            }
                            else if (originalUvwGen == null)
                            {
                                // Or just add a new UVWGenEnvironment to the texture.
                                var uvwgen = FetchPlugin<VRay.Plugins.UVWGenEnvironment>(renderer, register, $"{newPlugin.GetName()}/uvwgen");
                                uvwgen.MappingType = "spherical";
                                uvwgen.UvwMatrix = UvwMatrix;
                                // Update the uvwgen property value
                                newPlugin.SetValue("uvwgen", uvwgen);
                            }

                            // From here on the dome references the copied texture with the
                            // adjusted uvwgen, not the plugin the texture goo returned.
                            domeTex = newPlugin;
                        }
                    }
                    break;
            }
            
            return domeTex;
        }
        
        /// <summary>
        /// Get the Transform of the plugin.
        /// </summary>
        Transform Transform => VRayGlobal.ToVRay(plane, 1.0);
        
        /// <summary>
        /// Get the Matrix of the plugin.
        /// </summary>
        VRay.Matrix UvwMatrix => Transform.Matrix.Transpose();

        /// <summary>
        /// Holds one circle and three arcs. DrawViewportWires reads meridians[0] to [2] by index,
        /// so every shape case must fill exactly three arcs.
        /// </summary>
        private sealed class LocalPreviewCache : PreviewCache
        {
            public Circle equator;
            public Arc[] meridians;
        }


        /// <summary>
        /// Get a preview outlines of the dome light.
        /// </summary>
        public override PreviewCache UpdatePreviewCache()
        {
            // With a null cache, DrawViewportWires draws nothing, so a disabled dome has no
            // outline.
            if (!on)
            {
                return null;
            }

            // Read the Plane and Update preview
            var cache = new LocalPreviewCache();

            var pOrigin = plane.Origin;
            var pXAxis = plane.XAxis;
            var pYAxis = plane.YAxis;
            var pZAxis = plane.ZAxis;

            // The outline radius is fixed at 5 whatever the scene size. On xcircle, angle 0 lies
            // on +X, π/2 on +Z and π on −X. On ycircle the same angles go from +Y through +Z to
            // −Y.
            var xcircle = new Circle(new Plane(pOrigin, pXAxis, pZAxis), 5);
            var ycircle = new Circle(new Plane(pOrigin, pYAxis, pZAxis), 5);

            cache.equator = new Circle(plane, 5);
            switch(shape)
            {
                // For a hemisphere, the arcs [π/2, π] and [0, π/2] trace the X-Z half circle above
                // the plane, and ycircle's [0, π] traces the Y-Z half circle above it, so all
                // outlines lie on the +Z side.
                case Shapes.Hemisphere:
                    cache.meridians = new Arc[]
                    {
                        new Arc(xcircle, new Interval(0.5 * Math.PI, 1.0 * Math.PI)),
                        new Arc(xcircle, new Interval(0.0 * Math.PI, 0.5 * Math.PI)),
                        new Arc(ycircle, new Interval(0.0 * Math.PI, 1.0 * Math.PI))
                    };
                    break;
                // For a sphere, the X-Z circle is still split into two arcs, from +Z through −X to
                // −Z and from −Z through +X to +Z, so that meridians[0] can be drawn thicker. The
                // Y-Z circle is drawn in full.
                case Shapes.Sphere:
                    cache.meridians = new Arc[]
                    {
                        new Arc(xcircle, new Interval( 0.5 * Math.PI, 1.5 * Math.PI)),
                        new Arc(xcircle, new Interval(-0.5 * Math.PI, 0.5 * Math.PI)),
                        new Arc(ycircle, new Interval( 0.0 * Math.PI, 2.0 * Math.PI))
                    };
                    break;
            }

            // A point box inflated by 5 becomes a cube with half-size 5 around the origin. It
            // encloses every radius-5 outline however the plane is rotated.
            cache.boundingBox = new BoundingBox(plane.Origin, plane.Origin);
            cache.boundingBox.Inflate(5);

            return cache;
        }

        
        /// <summary>
        /// Add the light dome outlines to the Viewport.
        /// </summary>
        public override void DrawViewportWires(GH_PreviewWireArgs args)
        {
            // The cache is null when the light is off or when no LocalPreviewCache has been built.
            var cache = PreviewCache as LocalPreviewCache;

            if (cache == null)
            {
                return;
            }

            args.Pipeline.DrawCircle(cache.equator, args.Color);
            args.Pipeline.DrawArc(cache.meridians[0], args.Color, 2); // Use a thicker line for the arc dominating the hemisphere.
            args.Pipeline.DrawArc(cache.meridians[1], args.Color);
            args.Pipeline.DrawArc(cache.meridians[2], args.Color);
        }

        #endregion
        
        /// <seealso cref="IVRayGoo.FillActiveComponents"/>
        public override void FillActiveComponents(Dictionary<Guid, HashSet<int>> componentIterations)
        {
            base.FillActiveComponents(componentIterations);
            // The texture goo also reports its own upstream components; this step is skipped when
            // texture is null.
            texture?.FillActiveComponents(componentIterations);
        }
        
        /// <seealso cref="VRayGoo.EnumParamHashSources"/>
        public override IEnumerable<object> EnumParamHashSources
        {
            get
            {
                yield return on;
                yield return invisible;
                yield return texture;
                yield return intensity;
                yield return units;
                yield return shape;
                yield return plane;
            }
        }
    }
}
