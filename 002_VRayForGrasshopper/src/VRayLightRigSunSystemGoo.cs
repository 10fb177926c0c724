/*
 * Builds a physical sun and sky: a SunLight whose transform comes from the vector position minus
 * target, referenced by a TexSky that fills every environment slot, with GI switched on.
 * AddToRenderer sets all sun properties, including fixed atmosphere values. UpdateRenderer
 * rewrites only the properties tied to changed inputs, and the sky picks them up through its
 * reference to the sun. UpdatePreviewCache turns the current inputs into a LocalPreviewCache, and
 * DrawViewportWires draws a sun glyph, a direction arrow and the emit circle from that cache.
 */
using VRay;
using VRay.Plugins;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Linq;
using System.Windows.Forms;
using Rhino.Display;

/// <summary>
/// Simple sun-sky system.
/// </summary>
namespace VRayForGrasshopper
{
    /*! \brief Data object for simple sun-sky system.*/
    public class VRayLightRigSunSystemGoo : VRayLightRigGoo
    {
        /// <summary>
        /// Holds what drawing needs, computed once in UpdatePreviewCache, so drawing only adds
        /// view-dependent sizing.
        /// </summary>
        private class LocalPreviewCache : PreviewCache
        {
            public Point3d      location;
            public Vector3d     direction;
            public bool         on;
            /// <summary>
            /// Circle of radius photonRadius around the position, lying in the plane normal to the
            /// preview direction.
            /// </summary>
            public Circle       emitCircle;
        }

        public bool         enable;

        /// <summary>
        /// Only the difference position minus target reaches the renderer; the preview also uses
        /// position as the glyph location.
        /// </summary>
        public Point3d      position;
        public Point3d      target;

        public double       intensity;

        public System.Drawing.Color        filterColor;
        public System.Drawing.Color        groundColor;

        /// <summary>
        /// Also the radius of the preview emit circle, in model units.
        /// </summary>
        public double       photonRadius;
        public int          causticSubdivs;

        public VRayLightRigSunSystemGoo(VRayComponent component, int iteration = 0) : base(component, iteration)
        {
            this.enable             = true;
            // The default lies on the unit sphere: 0.5² + 0.5² + 0.707² ≈ 1.0, and height 0.707
            // gives about 45 degrees of elevation.
            this.position           = new Point3d(0.5, 0.5, 0.707);
            this.target             = new Point3d(0.0, 0.0, 0.0);
            this.intensity          = 0.030;
            this.filterColor        = VRayGlobal.FromFloatColor(1.0f);
            this.groundColor        = VRayGlobal.FromFloatColor(0.44f);
            this.photonRadius       = 50.0;
            this.causticSubdivs     = 1000;
        }

        public override void AddToRenderer(VRayRenderer renderer, VRayForGrasshopper.PluginRegister register)
        {
            if (!BeginAddToRenderer(renderer, register))
                return;

            SettingsEnvironment environment = renderer.GetInstanceOrCreate<SettingsEnvironment>("settingsEnvironment");

            // The sun is named under the environment's bg_tex path, beside the sky texture that
            // references it.
            SunLight           sun          = FetchPlugin<SunLight>(renderer, register, $"{environment.GetName()}/bg_tex/sun");
            {
                sun.Enabled             = enable;
                sun.IntensityMultiplier = (float)intensity;

                // Turbidity through HorizonOffset are fixed here and are not inputs.
                sun.Turbidity           = 2.5f;
                sun.Ozone               = 0.35f;
                sun.SizeMultiplier      = 1.0f;
                sun.SkyModel            = 3;

                sun.HorizIllum          = 25000.0f;
                sun.ColorMode           = 0;
                sun.FilterColor         = VRayGlobal.ToVRayColor(filterColor);
                sun.GroundAlbedo        = VRayGlobal.ToVRayColor(groundColor);
                sun.BlendAngle          = 5.739f;
                sun.HorizonOffset       = 0.0f;

                // Example: the default position minus the origin target gives the vector (0.5,
                // 0.5, 0.707).
                sun.Transform           = VRayGlobal.ToVRayTransform(VRayGlobal.ToVRayVector(position - target));
                // The target transform keeps its default and the up vector points along +Z.
                sun.TargetTransform     = new VRay.Transform();
                sun.UpVector            = new Vector(0.0f, 0.0f, 1.0f);

                sun.PhotonRadius        = (float)photonRadius;
                sun.CausticSubdivs      = causticSubdivs;
            }

            TexSky tex = FetchPlugin<TexSky>(renderer, register, $"{environment.GetName()}/bg_tex");
            {
                tex.SunDirOnly          = 0;
                // Because the sky references the sun, later changes made to the sun in
                // UpdateRenderer also reach the sky.
                tex.Sun                 = sun;
            }

            // One sky texture drives background, GI, reflection, refraction and secondary matte,
            // replacing whatever an earlier rig wrote.
            environment.BgTex               = tex;
            environment.GiTex               = tex;
            environment.ReflectTex          = tex;
            environment.RefractTex          = tex;
            environment.SecondaryMatteTex   = tex;

            SettingsGI giSettings = renderer.GetInstanceOrCreate<SettingsGI>("settingsGI");
            giSettings.On = true;

            EndAddToRenderer(renderer, register);


        }
        public override void UpdateRenderer(VRayRenderer renderer, VRayForGrasshopper.PluginRegister register)
        {
            if (!BeginUpdateRenderer(renderer, register))
                return;

            SettingsEnvironment environment = renderer.GetInstanceOrCreate<SettingsEnvironment>("settingsEnvironment");
            // FetchPlugin with the same path as AddToRenderer reaches the same sun.
            SunLight           sun          = FetchPlugin<SunLight>(renderer, register, $"{environment.GetName()}/bg_tex/sun");


            if (IsParamChanged(VRayLightRigSunSystemComponent.Inputs.Enable))
                sun.Enabled             = enable;

            // Moving either point changes the vector, so both inputs trigger a recompute.
            if (IsParamChanged(VRayLightRigSunSystemComponent.Inputs.Position, VRayLightRigSunSystemComponent.Inputs.Target))
                sun.Transform           = VRayGlobal.ToVRayTransform(VRayGlobal.ToVRayVector(position - target));

            if (IsParamChanged(VRayLightRigSunSystemComponent.Inputs.Intensity))
                sun.IntensityMultiplier = (float)intensity;

            if (IsParamChanged(VRayLightRigSunSystemComponent.Inputs.Filter))
                sun.FilterColor         = VRayGlobal.ToVRayColor(filterColor);

            if (IsParamChanged(VRayLightRigSunSystemComponent.Inputs.Ground))
                sun.GroundAlbedo        = VRayGlobal.ToVRayColor(groundColor);

            if (IsParamChanged(VRayLightRigSunSystemComponent.Inputs.PhotonRadius))
                sun.PhotonRadius        = (float)photonRadius;

            if (IsParamChanged(VRayLightRigSunSystemComponent.Inputs.CausticSubdivs))
                sun.CausticSubdivs      = causticSubdivs;


            EndUpdateRenderer(renderer, register);

        }

        public override PreviewCache UpdatePreviewCache()
        {
            // This direction serves both as the preview arrow's direction and as the normal of the
            // emit circle's plane.
            Vector3d direction = VRayGlobal.UnitVector(ref target, ref position);
            LocalPreviewCache cache = new LocalPreviewCache()
            {
                on              = enable,
                location        = position,
                direction       = direction,
                boundingBox     = new BoundingBox(position, position),
                emitCircle      = new Circle(new Plane(position, direction), photonRadius)
            };
            // The box starts as the single point at position and the union grows it around the
            // emit circle, so a large photonRadius enlarges the preview bounds.
            cache.boundingBox.Union(cache.emitCircle.BoundingBox);

            return cache;
        }
        public override void DrawViewportWires(GH_PreviewWireArgs args) 
        {
            // Returns early when no cache exists yet or when it is of another type.
            var cache = this.PreviewCache as LocalPreviewCache;
            if (null == cache)
                return;

            // Radius in pixels; it is converted to model units below so the glyph keeps a constant
            // on-screen size.
            double circleRadius = 10.0;

            // The near-plane orientation keeps the glyph facing the camera; only its origin moves
            // to the sun location.
            Plane plane; args.Viewport.GetFrustumNearPlane(out plane);
            plane.Origin        = cache.location;

            double worldToScreen;
            args.Viewport.GetWorldToScreenScale(cache.location, out worldToScreen);
            // Example: with worldToScreen 2, the 10-pixel radius becomes 5 model units.
            circleRadius /= worldToScreen;

            args.Pipeline.DrawCircle(new Circle(plane, circleRadius), args.Color, 1);
            const int beamDivs = 8;
            // Eight rays at 45-degree steps, each running from one to two radii out from the
            // location.
            for (int beamIter = 0; beamIter < beamDivs; ++beamIter)
            {
                Vector3d radial = plane.XAxis;
                radial.Rotate(2.0 * Math.PI * beamIter / beamDivs, plane.ZAxis);
                args.Pipeline.DrawLine(cache.location + radial * circleRadius, cache.location + 2.0 * radial * circleRadius, args.Color, 1);
            }
            // The arrow appears only when the sun is on, spanning one to four radii along the
            // direction with a 10-pixel head.
            if (cache.on)
                args.Pipeline.DrawLineArrow(new Line(cache.location + cache.direction * circleRadius, cache.location + 4.0 * cache.direction * circleRadius), args.Color, 2, 10.0 / worldToScreen);

            // The emit circle is drawn in model units, so unlike the glyph it scales with zoom.
            args.Pipeline.DrawCircle(cache.emitCircle, args.Color, 1);
            base.DrawViewportWires(args);
        }

        /// <summary>
        /// OwnerGuid and every input field go into the hash; a new input field must be added here
        /// too.
        /// </summary>
        public override Int32 GetHashCode()
        {
            return VRayGlobal.GetHashCodeFromObjects(OwnerGuid,
                                                     enable,
                                                     position,
                                                     target,
                                                     intensity,
                                                     filterColor,
                                                     groundColor,
                                                     photonRadius,
                                                     causticSubdivs
                                                    );
        }
    }
}
