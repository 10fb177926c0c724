/*
 * Builds an area light that is either a rectangle or an elliptical disc lying in a plane, and maps
 * it onto a LightRectangle render plugin. VRayLightRectComponent gathers ten inputs into a new
 * VRayLightRectGoo per solve iteration; two of them come through option pickers, whose integer
 * index is cast to the Units and Shapes enums. The goo writes all settings on the first add and
 * only the changed ones on update. For discs the transform folds the v/u size ratio into the
 * plane's matrix, so it must be rebuilt whenever the plane, the shape or either size changes. The
 * preview draws the outline plus a short arrow along the normal.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Grasshopper.Kernel;

using Rhino.Geometry;

using VRay.Plugins;

namespace VRayForGrasshopper
{
    public class VRayLightRectGoo : VRayLightGoo, IScatterModel
    {
        public bool on;
        public Plane plane;
        public Color color;
        public double intensity;
        public VRayGlobal.LightUnits units;
        public bool invisible;
        public Shapes shape;
        /// <summary>
        /// usize and vsize are half-extents: the rectangle spans -usize..usize by -vsize..vsize,
        /// and the disc preview uses them as ellipse radii.
        /// </summary>
        public double usize;
        public double vsize;
        public double directionality;

        public VRayLightRectGoo(VRayComponent component, int iteration = 0) : base(component, iteration)
        {
            on = true;
            // With the X axis along world Y and the Y axis along world X, the normal is Y×X = -Z,
            // so the default light sits 15 units up and faces straight down.
            plane = new Plane(new Point3d(0.0, 0.0, 15.0), Vector3d.YAxis, Vector3d.XAxis);
            color = VRayGlobal.FromFloatColor(1.0f);
            intensity = 60.0;
            units = VRayGlobal.LightUnits.Default;
            invisible = false;
            shape = Shapes.Rectangle;
            usize = 2.0;
            vsize = 2.0;
            directionality = 0.0; 
        }

        public override void AddToRenderer(VRay.VRayRenderer renderer, PluginRegister register)
        {
            if
                (!BeginAddToRenderer(renderer, register))
            { return; }

            var lightRect = FetchPlugin<LightRectangle>(renderer, register, "lightRectangle");

            lightRect.Transform = this.Transform;
            lightRect.Enabled = on;
            lightRect.Invisible = invisible;
            lightRect.Color = VRayGlobal.ToVRay(color);
            lightRect.Intensity = (float)intensity;
            lightRect.Units = (int)units;
            // Disk maps to the plugin's disc flag; any other shape value is sent as a rectangle.
            lightRect.IsDisc = (shape == Shapes.Disk);
            lightRect.USize = (float)usize;
            lightRect.VSize = (float)vsize;
            lightRect.Directional = (float)directionality;

            PrincipalPluginName = lightRect.GetName();
            EndAddToRenderer(renderer, register);
        }

        public override void UpdateRenderer(VRay.VRayRenderer renderer, PluginRegister register)
        {
            if (!BeginUpdateRenderer(renderer, register)) { return; }

            var lightRect = GetPlugin<LightRectangle>(renderer, register, "lightRectangle");

            if (IsParamChanged(VRayLightRectComponent.Inputs.On))
            {
                lightRect.Enabled = on;
            }

            // For discs the Transform property bakes in vsize/usize, so a change to the plane, the
            // shape or either size rebuilds it.
            if (IsParamChanged(VRayLightRectComponent.Inputs.Plane,
                               VRayLightRectComponent.Inputs.Shape,
                               VRayLightRectComponent.Inputs.USize,
                               VRayLightRectComponent.Inputs.VSize))
            {
                lightRect.Transform = this.Transform;
            }
            
            if (IsParamChanged(VRayLightRectComponent.Inputs.Color))
            {
                lightRect.Color = VRayGlobal.ToVRay(color);
            }

            if (IsParamChanged(VRayLightRectComponent.Inputs.Intensity))
            {
                lightRect.Intensity = (float)intensity;
            }

            if (IsParamChanged(VRayLightRectComponent.Inputs.Units))
            {
                lightRect.Units = (int)units;
            }

            if (IsParamChanged(VRayLightRectComponent.Inputs.Invisible))
            {
                lightRect.Invisible = invisible;
            }

            if (IsParamChanged(VRayLightRectComponent.Inputs.Shape))
            {
                lightRect.IsDisc = (shape == Shapes.Disk);
            }

            if (IsParamChanged(VRayLightRectComponent.Inputs.USize,
                               VRayLightRectComponent.Inputs.Shape))
            {
                lightRect.USize = (float)usize;
            }

            if (IsParamChanged(VRayLightRectComponent.Inputs.VSize,
                               VRayLightRectComponent.Inputs.Shape))
            {
                lightRect.VSize = (float)vsize;
            }

            if (IsParamChanged(VRayLightRectComponent.Inputs.Directionality))
            {
                lightRect.Directional = (float)directionality;
            }


            EndUpdateRenderer(renderer, register);
        }

        /// <summary>
        /// For a rectangle this is just the plane as a transform. For a disc the matrix is
        /// multiplied by a diagonal scale of (1, vsize/usize, 1). For example, usize 2 and vsize 1
        /// scale the second axis by 0.5, while the first axis keeps a scale of 1.
        /// </summary>
        private VRay.Transform Transform
        {
            get
            {
                var tfm = VRayGlobal.ToVRay(this.plane);
                if (shape == Shapes.Disk)
                    return tfm.ReplaceMatrix(tfm.Matrix * VRay.Matrix.MakeDiagonal(new VRay.Vector(1.0, vsize / usize, 1.0)));
                else
                    return tfm;
            }
        }

        /// <summary>
        /// Holds the outline and the arrow that DrawViewportWires draws.
        /// </summary>
        sealed class LocalPreviewCache : PreviewCache
        {
            public Curve curve;
            public Line line;
        }

        public override PreviewCache UpdatePreviewCache()
        {

            var cache = new LocalPreviewCache();

            // The disc outline is an ellipse with radii usize and vsize, and the rectangle comes
            // from ShapeRect, so both span 2*usize by 2*vsize.
            if (shape == Shapes.Disk)
                cache.curve = new Ellipse(plane, usize, vsize).ToNurbsCurve();
            else
                cache.curve = ShapeRect.ToNurbsCurve();

            // The arrow starts at the plane origin and points along the normal. Its length is the
            // larger half-extent divided by 4.25, so the defaults of 2 and 2 give about 0.47.
            cache.line = new Line(plane.Origin, plane.Origin + plane.Normal * Math.Max(usize, vsize) / 4.25);
            // The box grows to hold both the outline and the arrow.
            cache.boundingBox.Union(cache.curve.GetBoundingBox(false));
            cache.boundingBox.Union(cache.line.BoundingBox);

            return cache;
        }

        public override void DrawViewportWires(GH_PreviewWireArgs args)
        {
            // The cast gives null when no cache of this type is present, and then nothing is
            // drawn.
            LocalPreviewCache cache = PreviewCache as LocalPreviewCache;
            if (cache == null)
                return;

            args.Pipeline.DrawCurve(cache.curve, args.Color);
            args.Pipeline.DrawArrow(cache.line, args.Color);
        }

        /// <summary>
        /// Centred on the plane origin with half-extents usize and vsize; the defaults of 2 and 2
        /// give a 4 by 4 rectangle.
        /// </summary>
        Rectangle3d ShapeRect => new Rectangle3d(this.plane,
                                                 new Interval(-this.usize, this.usize),
                                                 new Interval(-this.vsize, this.vsize));

        /// <summary>
        /// Uses the rectangle even for a disc, since an ellipse with radii usize and vsize lies
        /// inside it; the normal arrow is not included.
        /// </summary>
        public override BoundingBox BoundingBox => this.ShapeRect.BoundingBox;

        /// <summary>
        /// Returns the LightRectangle plugins the register holds for this goo's owner component and
        /// iteration.
        /// </summary>
        public IEnumerable<Plugin> EnumScatterObjects(VRay.VRayRenderer renderer, PluginRegister register)
        {
            return register.EnumPluginsPerComponent<LightRectangle>(this.OwnerGuid, this.m_iteration, renderer);
        }

        /// <summary>
        /// Values are the option indices of shapePicker, Rectangle first and Disc second, because
        /// SolveInstance casts the picked integer straight to this enum.
        /// </summary>
        public enum Shapes
        {
            Rectangle = 0,
            Disk = 1
        }

        public override IEnumerable<object> EnumParamHashSources
        {
            get
            {
                yield return on;
                yield return plane;
                yield return color;
                yield return intensity;
                yield return units;
                yield return invisible;
                yield return shape;
                yield return usize;
                yield return vsize;
                yield return directionality;
            }
        }
    }

    public class VRayLightRectComponent : VRayComponent
    {
        /// <summary>
        /// Values are the input indices, so they must follow the order in which RegisterInputParams
        /// adds inputs, which SolveInstance and IsParamChanged rely on.
        /// </summary>
        public enum Inputs
        {
            On = 0,
            Plane = 1,
            Color = 2,
            Intensity = 3,
            Units = 4,
            Invisible = 5,
            Shape = 6,
            USize = 7,
            VSize = 8,
            Directionality = 9
        }

        public VRayLightRectComponent() 
            : base("LightRect", "Lighting", "4AA42D25-0C45-47C0-A4C7-70B9E53B40B5", Resource.Light_Rect, GH_Exposure.secondary)
        { }

        /// <summary>
        /// Built in PostConstructor, because RegisterInputParams adds these pickers as inputs.
        /// </summary>
        VRayOptionPicker<Grasshopper.Kernel.Types.GH_Integer> shapePicker;
        VRayOptionPicker<Grasshopper.Kernel.Types.GH_Integer> unitsPicker;

        protected override void PostConstructor()
        {
            var defaultPriSrc = new VRayLightRectGoo(null);

            // Each picker starts at the default goo's value used as an index, so Rectangle and the
            // default units are preselected.
            shapePicker = new VRayOptionPicker<Grasshopper.Kernel.Types.GH_Integer>(new string[] { Resource.LightRect_Option_Rectangle, Resource.LightRect_Option_Disc },
                                                                                    (int)defaultPriSrc.shape);
            unitsPicker = new VRayOptionPicker<Grasshopper.Kernel.Types.GH_Integer>(VRayGlobal.LightUnitsList,
                                                                                    (int)defaultPriSrc.units);


            // The pickers are made first because in Grasshopper the base PostConstructor registers
            // the inputs, and RegisterInputParams passes these pickers to AddParameter.
            base.PostConstructor();
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            var defaultPriSrc = new VRayLightRectGoo(null);

            pManager.AddBooleanParameter(Resource.Light_On_Name, Resource.Light_On_Nickname, Resource.Light_On_Description, GH_ParamAccess.item, defaultPriSrc.on);
            pManager.AddPlaneParameter(Resource.LightRect_Plane_Name, Resource.LightRect_Plane_Nickname, Resource.LightRect_Plane_Description, GH_ParamAccess.item, defaultPriSrc.plane);
            pManager.AddColourParameter(Resource.Light_Color_Name, Resource.Light_Color_Nickname, Resource.Light_Color_Description, GH_ParamAccess.item, defaultPriSrc.color);
            pManager.AddNumberParameter(Resource.Light_Intensity_Name, Resource.Light_Intensity_Nickname, Resource.Light_Intensity_Description, GH_ParamAccess.item, defaultPriSrc.intensity);
            pManager.AddParameter(unitsPicker, Resource.Light_Units_Name, Resource.Light_Units_Nickname, Resource.Light_Units_Description, GH_ParamAccess.item);
            pManager.AddBooleanParameter(Resource.Light_Invisible_Name, Resource.Light_Invisible_Nickname, Resource.Light_Invisible_Description, GH_ParamAccess.item, defaultPriSrc.invisible);
            pManager.AddParameter(shapePicker, Resource.LightRect_Shape_Name, Resource.LightRect_Shape_Nickname, Resource.LightRect_Shape_Description, GH_ParamAccess.item);
            pManager.AddNumberParameter(Resource.LightRect_USize_Name, Resource.LightRect_USize_Nickname, Resource.LightRect_USize_Description, GH_ParamAccess.item, defaultPriSrc.usize);
            pManager.AddNumberParameter(Resource.LightRect_VSize_Name, Resource.LightRect_VSize_Nickname, Resource.LightRect_VSize_Description, GH_ParamAccess.item, defaultPriSrc.vsize);
            pManager.AddNumberParameter(Resource.LightRect_Directionality_Name, Resource.LightRect_Directionality_Nickname, Resource.LightRect_Directionality_Description, GH_ParamAccess.item, defaultPriSrc.directionality);

            base.RegisterInputParams(pManager);

            // Hides the plane input's own viewport preview, so the plane is not drawn alongside
            // the light outline.
            pManager.HideParameter(Convert.ToInt32(VRayLightRectComponent.Inputs.Plane));
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(Resource.Light_Light_Name, Resource.Light_Light_Nickname, Resource.Light_Light_Description, GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var outputData = new VRayLightRectGoo(this, DA.Iteration);

            // Picker inputs arrive as integers; both stay 0, the first option, if GetData yields
            // nothing.
            int inputUnitsValue = 0;
            int inputShapeValue = 0;

            DA.GetData(Convert.ToInt32(VRayLightRectComponent.Inputs.On), ref outputData.on);
            DA.GetData(Convert.ToInt32(VRayLightRectComponent.Inputs.Plane), ref outputData.plane);
            DA.GetData(Convert.ToInt32(VRayLightRectComponent.Inputs.Color), ref outputData.color);
            DA.GetData(Convert.ToInt32(VRayLightRectComponent.Inputs.Intensity), ref outputData.intensity);
            DA.GetData(Convert.ToInt32(VRayLightRectComponent.Inputs.Units), ref inputUnitsValue);
            DA.GetData(Convert.ToInt32(VRayLightRectComponent.Inputs.Invisible), ref outputData.invisible);
            DA.GetData(Convert.ToInt32(VRayLightRectComponent.Inputs.Shape), ref inputShapeValue);
            DA.GetData(Convert.ToInt32(VRayLightRectComponent.Inputs.USize), ref outputData.usize);
            DA.GetData(Convert.ToInt32(VRayLightRectComponent.Inputs.VSize), ref outputData.vsize);
            DA.GetData(Convert.ToInt32(VRayLightRectComponent.Inputs.Directionality), ref outputData.directionality);

            outputData.units = (VRayGlobal.LightUnits)inputUnitsValue;
            // The casts are unchecked, so any integer passes through; for example, 1 becomes Disk.
            outputData.shape = (VRayLightRectGoo.Shapes)inputShapeValue;

            DA.SetData(0, outputData);
            UpdateHashMatrix(outputData);
        }

        protected override bool ShallExpirePreview()
        {
            // These are the inputs the outline and arrow are built from; other changes leave the
            // preview untouched.
            return ChangedInputs.HasAny(Inputs.On, Inputs.Plane, Inputs.Shape, Inputs.USize, Inputs.VSize);
        }
    }
}
