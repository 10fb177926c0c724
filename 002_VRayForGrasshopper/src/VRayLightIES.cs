/*
 * Turns the component's inputs into a light driven by a photometric file and placed by a plane,
 * and into a wireframe preview. SolveInstance fills a new VRayLightIESGoo from the inputs and
 * outputs it. AddToRenderer writes every field to a LightIES plugin, and UpdateRenderer rewrites
 * only the fields whose inputs changed. Both go through Transform for the plane and through Shape
 * for the picker index. The preview draws ten short rays and, for shape options 2 and 3, one or
 * three circles whose diameter is scaled from metres into model units, while BoundingBox uses a
 * fixed-angle cone.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using GH_IO.Serialization;

namespace VRayForGrasshopper
{
    /// <summary>
    /// Holds the settings of one such light for one solve iteration; shape is the picker index, not
    /// the value sent to the plugin.
    /// </summary>
    public class VRayLightIESGoo : VRayLightGoo, IScatterModel
    {
        public bool on;
        public Plane plane;
        public string file;
        public Color color;
        public double power;
        public int shape;
        public double diameter;

        /// <summary>
        /// These are unit directions for the preview rays: straight up, straight down, and four at
        /// 45° toward ±X and ±Y in each half.
        /// </summary>
        static readonly Vector3d[] RayDirs = {
            new Vector3d(0, 0, 1),
            new Vector3d(0, +0.707106, +0.707106),
            new Vector3d(0, -0.707106, +0.707106),
            new Vector3d(+0.707106, 0, +0.707106),
            new Vector3d(-0.707106, 0, +0.707106),
            new Vector3d(0, 0, -1),
            new Vector3d(0, +0.707106, -0.707106),
            new Vector3d(0, -0.707106, -0.707106),
            new Vector3d(+0.707106, 0, -0.707106),
            new Vector3d(-0.707106, 0, -0.707106),
        };

        public VRayLightIESGoo(VRayComponent component, int iteration = 0) : base(component, iteration)
        {
            on = true;
            // The X axis is −X and the Y axis is +Y, so the default plane's normal, X × Y, points
            // along −Z.
            plane = new Plane(new Point3d(0.0, 0.0, 15.0), -Vector3d.XAxis, Vector3d.YAxis);
            file = string.Empty;
            color = VRayGlobal.FromFloatColor(1.0f);
            power = 1000.0;
            shape = 0;
            diameter = 0.10000000149011612;
        }

        public override void AddToRenderer(VRay.VRayRenderer renderer, PluginRegister register)
        {
            if (BeginAddToRenderer(renderer, register) == false)
                return;

            // AddToRenderer sets every field once; SoftShadows is set only here and never in
            // UpdateRenderer.
            VRay.Plugins.LightIES pluginIES = FetchPlugin<VRay.Plugins.LightIES>(renderer, register, "lightIES", true);

            pluginIES.Enabled = on;
            pluginIES.Transform = Transform;
            pluginIES.IesFile = file;
            pluginIES.Color = VRayGlobal.ToVRay(color);
            pluginIES.Power = (float)power;
            // Shape turns the picker index into the plugin's value, not the raw shape field.
            pluginIES.IesLightShape = Shape;
            pluginIES.IesLightDiameter = (float)diameter;
            pluginIES.SoftShadows = 1;
            PrincipalPluginName = pluginIES.GetName();

            EndAddToRenderer(renderer, register);
        }

        /// <summary>
        /// Mirrors AddToRenderer but writes only the fields whose inputs changed.
        /// </summary>
        public override void UpdateRenderer(VRay.VRayRenderer renderer, PluginRegister register)
        {
            if (BeginUpdateRenderer(renderer, register) == false)
                return;

            VRay.Plugins.LightIES pluginIES = GetPlugin<VRay.Plugins.LightIES>(renderer, register, "lightIES", true);

            if (IsParamChanged(VRayLightIESComponent.Inputs.On))
                pluginIES.Enabled = on;
            if (IsParamChanged(VRayLightIESComponent.Inputs.Plane))
                pluginIES.Transform = Transform;
            if (IsParamChanged(VRayLightIESComponent.Inputs.File))
                pluginIES.IesFile = file;
            if (IsParamChanged(VRayLightIESComponent.Inputs.Color))
                pluginIES.Color = VRayGlobal.ToVRay(color);
            if (IsParamChanged(VRayLightIESComponent.Inputs.Power))
                pluginIES.Power = (float)power;
            if (IsParamChanged(VRayLightIESComponent.Inputs.Shape))
                pluginIES.IesLightShape = Shape;
            if (IsParamChanged(VRayLightIESComponent.Inputs.Diameter))
                pluginIES.IesLightDiameter = (float)diameter;

            EndUpdateRenderer(renderer, register);
        }

        /// <summary>
        /// Negates the first and third columns of the plane's matrix and keeps the second column
        /// and the offset. Because two columns are flipped, the determinant and so the handedness
        /// stay the same.
        /// </summary>
        public VRay.Transform Transform
        {
            get
            {
                var t = VRayGlobal.ToVRay(plane, 1.0);
                var m = new VRay.Matrix(-t.Matrix.Column0, t.Matrix.Column1, -t.Matrix.Column2);
                return new VRay.Transform(m, t.Offset);
            }
        }

        /// <summary>
        /// Holds the world-space circles (null for shapes without circles) and rays for drawing.
        /// </summary>
        sealed class LocalPreviewCache : PreviewCache
        {
            public Circle[] circles;
            public Line[] rays;
        };

        public override PreviewCache UpdatePreviewCache()
        {
            // Converts metres to model units; for example, millimetres give 1/0.001 = 1000, so a
            // diameter of 0.2 becomes 200. With no active document the scale stays 1.
            var scale = 1.0;
            var doc = Rhino.RhinoDoc.ActiveDoc;
            if (doc != null)
                scale = 1.0 / RhinoMath.MetersPerUnit(doc.ModelUnitSystem);

            var toWorld = VRayGlobal.ToTransform(plane);
            // An invalid plane transform falls back to a plain move to the plane's origin.
            if (!toWorld.IsValid)
                toWorld = Rhino.Geometry.Transform.Translation(new Vector3d(plane.Origin));

            Circle[] circles = null;
            // For shapes other than 2 and 3 there are no circles, and the rays use this unscaled
            // length of 1.
            double diameter = 1.0;

            var shape = this.shape;
            switch (shape)
            {
                case 2:
                    diameter = this.diameter * scale;
                    circles = new Circle[1];
                    circles[0] = new Circle(Plane.WorldXY, 0.5 * diameter);
                    break;
                // Option 3 draws three circles in the local XY, YZ and ZX planes, giving a
                // wireframe sphere.
                case 3:
                    diameter = this.diameter * scale;
                    circles = new Circle[3];
                    circles[0] = new Circle(Plane.WorldXY, 0.5 * diameter);
                    circles[1] = new Circle(Plane.WorldYZ, 0.5 * diameter);
                    circles[2] = new Circle(Plane.WorldZX, 0.5 * diameter);
                    break;
            }

            var boundingBox = BoundingBox.Empty;
            for (int i = 0; circles != null && i < circles.Length; ++i)
            {
                circles[i].Transform(toWorld);
                boundingBox.Union(circles[i].BoundingBox);
            }

            // The transforms apply right to left: first a shift of half a diameter along local Z,
            // then p built from the ray direction, then toWorld.
            var toOrigin = Rhino.Geometry.Transform.Translation(0.0, 0.0, 0.5 * diameter);
            var rays = new Line[RayDirs.Length];
            for (int i = 0; i < RayDirs.Length; ++i)
            {
                var p = VRayGlobal.ToTransform(RayDirs[i], Point3d.Origin);
                // The line runs from the origin to diameter on Z, so after the shift each ray
                // spans 0.5 to 1.5 diameters from the center.
                rays[i].ToZ = diameter;
                rays[i].Transform(toWorld * p * toOrigin);
                boundingBox.Union(rays[i].BoundingBox);
            }

            var cache = new LocalPreviewCache
            {
                rays = rays,
                circles = circles,
            };

            cache.boundingBox = boundingBox;
            // The inflation of 1.5 diameters reaches the tips of the rays.
            cache.boundingBox.Inflate(1.5 * diameter);

            return cache;
        }

        public override void DrawViewportWires(GH_PreviewWireArgs args)
        {
            if (PreviewCache is LocalPreviewCache localCache)
            {
                args.Pipeline.DrawLines(localCache.rays, args.Color, args.Thickness);
                // Circles are null for shapes that have none, so only the rays are drawn.
                if (localCache.circles != null)
                {
                    for (int i = 0; i < localCache.circles.Length; ++i)
                        args.Pipeline.DrawCircle(localCache.circles[i], args.Color, args.Thickness);
                }
            }
        }

        /// <summary>
        /// Maps the picker index to the plugin's light shape: 0 and any unknown index give −1, 1
        /// gives 0, and 2 and 3 pass through unchanged.
        /// </summary>
        public int Shape
        {
            get
            {
                switch (shape)
                {
                    case 0: return -1;
                    case 1: return 0;
                    case 2: return 2;
                    case 3: return 3;
                    default: return -1;
                }
            }
        }

        /// <summary>
        /// Returns the LightIES plugins registered for this owner and iteration.
        /// </summary>
        public IEnumerable<VRay.Plugins.Plugin> EnumScatterObjects(VRay.VRayRenderer renderer, PluginRegister register)
        {
            return register.EnumPluginsPerComponent<VRay.Plugins.LightIES>(OwnerGuid, m_iteration, renderer);
        }

        Cone VirtualCone
        {
            get
            {
                // This is just a means to simplify our bounding box calcs
                var l = plane.Normal.Length;
                // Uses a fixed half-angle of 22.5° whatever the file contains; for a length of 1
                // the radius is tan 22.5° ≈ 0.414.
                var r = l * Math.Tan(RhinoMath.ToRadians(22.5));
                return new Cone(plane, l, r);
            }
        }

        public override BoundingBox BoundingBox => VRayGlobal.BoundingBox(VirtualCone);

        /// <summary>
        /// Yields the fields in the same order as the Inputs enum and the registered inputs.
        /// </summary>
        public override IEnumerable<object> EnumParamHashSources
        {
            get
            {
                yield return on;
                yield return plane;
                yield return file;
                yield return color;
                yield return power;
                yield return shape;
                yield return diameter;
            }
        }
    }

    /// <summary>
    /// Grasshopper component that reads the inputs for the file-driven light and outputs one
    /// VRayLightIESGoo per iteration.
    /// </summary>
    public class VRayLightIESComponent : VRayComponent
    {
        VRayDefaultFilePicker filePicker;
        VRayOptionPicker<GH_Integer> shapePicker;

        public VRayLightIESComponent()
            : base("LightIES", "Lighting", "8FCC5F8D-41D4-4011-B685-8DF10A808641", Resource.Light_IES, GH_Exposure.secondary)
        {
        }

        /// <summary>
        /// Both pickers are built before base.PostConstructor, because RegisterInputParams hands
        /// them to pManager.
        /// </summary>
        protected override void PostConstructor()
        {
            filePicker = new VRayDefaultFilePicker(FilePickerType.Open, Resource.FileTypeFilter_IES, false);

            var shapeLabels = new string[]
            {
                Resource.LightIES_Option_Shape_FromFile,
                Resource.LightIES_Option_Shape_Point,
                Resource.LightIES_Option_Shape_Circle,
                Resource.LightIES_Option_Shape_Sphere,
            };
            // The labels follow the index order that Shape maps; the default 0 matches the goo's
            // default shape.
            shapePicker = new VRayOptionPicker<GH_Integer>(shapeLabels, 0);

            base.PostConstructor();
        }

        /// <summary>
        /// The inputs are registered in the same order as the Inputs enum, which SolveInstance and
        /// the change checks use as indexes.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            var l = new VRayLightIESGoo(null);
            pManager.AddBooleanParameter(Resource.Light_On_Name, Resource.Light_On_Nickname, Resource.Light_On_Description, GH_ParamAccess.item, l.on);
            pManager.AddPlaneParameter(Resource.LightIES_Plane_Name, Resource.LightIES_Plane_Nickname, Resource.LightIES_Plane_Description, GH_ParamAccess.item, l.plane);
            pManager.AddParameter(filePicker, Resource.LightIES_File_Name, Resource.LightIES_File_Nickname, Resource.LightIES_File_Description, GH_ParamAccess.item);
            pManager.AddColourParameter(Resource.Light_Color_Name, Resource.Light_Color_Nickname, Resource.Light_Color_Description, GH_ParamAccess.item, l.color);
            pManager.AddNumberParameter(Resource.LightIES_Power_Name, Resource.LightIES_Power_Nickname, Resource.LightIES_Power_Description, GH_ParamAccess.item, l.power);
            pManager.AddParameter(shapePicker, Resource.LightIES_Shape_Name, Resource.LightIES_Shape_Nickname, Resource.LightIES_Shape_Description, GH_ParamAccess.item);
            pManager.AddNumberParameter(Resource.LightIES_Diameter_Name, Resource.LightIES_Diameter_Nickname, Resource.LightIES_Diameter_Description, GH_ParamAccess.item, l.diameter);

            base.RegisterInputParams(pManager);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(Resource.Light_Light_Name, Resource.Light_Light_Nickname, Resource.Light_Light_Description, GH_ParamAccess.item);
        }

        public enum Inputs
        {
            On,
            Plane,
            File,
            Color,
            Power,
            Shape,
            Diameter,
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var l = new VRayLightIESGoo(this, DA.Iteration);

            DA.GetData((int)Inputs.On, ref l.on);
            DA.GetData((int)Inputs.Plane, ref l.plane);
            DA.GetData((int)Inputs.File, ref l.file);
            DA.GetData((int)Inputs.Color, ref l.color);
            DA.GetData((int)Inputs.Power, ref l.power);
            // The shape picker's integer is read straight into shape and translated only through
            // Shape.
            DA.GetData((int)Inputs.Shape, ref l.shape);
            DA.GetData((int)Inputs.Diameter, ref l.diameter);

            DA.SetData(0, l);

            UpdateHashMatrix(l);
        }

        /// <summary>
        /// Only the inputs that change the rays, circles or placement expire the preview; file,
        /// color and power leave it unchanged.
        /// </summary>
        protected override bool ShallExpirePreview()
        {
            return ChangedInputs.HasAny((int)Inputs.On,
                (int)Inputs.Plane,
                (int)Inputs.Shape,
                (int)Inputs.Diameter);
        }
    }
}
