// Stand-in for the visual-programming host's special objects: clusters and their hooks, groups, toggles, swatches, and the stock components the plug-in emits by id (Grasshopper.Kernel.Special).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Special
{
    public abstract class GH_ClusterHook : GH_Param<IGH_Goo>
    {
        protected GH_ClusterHook(string name) : base(name, name, "Cluster hook", "Params", "Util", GH_ParamAccess.tree) { }
        public string CustomName { get; set; }
        public string CustomNickName { get; set; }
        public string CustomDescription { get; set; }
    }

    public class GH_ClusterInputHook : GH_ClusterHook
    {
        public GH_ClusterInputHook() : base("Cluster Input") { }
        public override Guid ComponentGuid => new Guid("6c6ae8a6-2e0b-4e39-9f46-0bde6f1b19d2");
        internal GH_Structure<IGH_Goo> Injected = new GH_Structure<IGH_Goo>();
        public override void CollectData() { m_data.Clear(); m_data.MergeStructure(Injected); }
    }

    public class GH_ClusterOutputHook : GH_ClusterHook
    {
        public GH_ClusterOutputHook() : base("Cluster Output") { }
        public override Guid ComponentGuid => new Guid("b5b6f4b1-8f7e-4e0c-a4f3-37a3b2cfa3a1");
    }

    // A component whose inputs and outputs are the hooks of an inner document; hooks are ordered by their vertical position.
    public class GH_Cluster : GH_Component
    {
        public GH_Cluster() : base("Cluster", "Cluster", "Contains a cluster of objects", "Params", "Util") { }
        public override Guid ComponentGuid => new Guid("f31d8d7a-7536-4ac8-9c96-fde6ecda4d0a");
        public GH_Document Document { get; private set; }
        public bool PreviewContent { get; set; } = true;
        List<GH_ClusterInputHook> inputs = new List<GH_ClusterInputHook>();
        List<GH_ClusterOutputHook> outputs = new List<GH_ClusterOutputHook>();
        protected override void RegisterInputParams(GH_InputParamManager pManager) { }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) { }
        protected override void SolveInstance(IGH_DataAccess DA) { }

        public void CreateFromDocument(GH_Document document)
        {
            Document = document;
            inputs = document.Objects.OfType<GH_ClusterInputHook>().OrderBy(h => h.Attributes.Pivot.Y).ToList();
            outputs = document.Objects.OfType<GH_ClusterOutputHook>().OrderBy(h => h.Attributes.Pivot.Y).ToList();
            foreach (var p in Params.Input.ToList()) Params.UnregisterInputParameter(p);
            Params.Output.Clear();
            foreach (var h in inputs) Params.RegisterInputParam(Hooked(h, h.Recipients.FirstOrDefault()));
            foreach (var h in outputs) Params.RegisterOutputParam(Hooked(h, h.Sources.FirstOrDefault()));
            foreach (var p in Params.Input) p.Optional = true;
        }
        // An outer parameter is of the stock type of the parameter its hook feeds (a point input gives a point parameter), else generic.
        static IGH_Param Hooked(GH_ClusterHook h, IGH_Param inner)
        {
            var p = inner?.GetType().BaseType is Type b && b.IsGenericType && b.GetGenericTypeDefinition() == typeof(GH_StockParam<>) ? (IGH_Param)Activator.CreateInstance(inner.GetType()) : new Param_GenericObject();
            p.Name = h.CustomName ?? inner?.Name ?? h.Name; p.NickName = h.CustomNickName ?? inner?.NickName ?? h.NickName;
            p.Description = h.CustomDescription ?? inner?.Description ?? h.Description; p.Access = GH_ParamAccess.tree;
            return p;
        }
        public void CreateFromSelection(GH_Document document, bool a, bool b, bool c)
        {
            var doc = new GH_Document();
            foreach (var o in document.SelectedObjects()) { document.RemoveObject(o, false); doc.AddObject(o, false); }
            CreateFromDocument(doc);
            document.AddObject(this, false);
        }

        public override void ComputeData()
        {
            foreach (var p in Params.Output) p.ClearData();
            if (Document == null || Locked) return;
            for (int i = 0; i < inputs.Count; i++)
            {
                var s = Params.Input[i].VolatileData; var t = new GH_Structure<IGH_Goo>();
                for (int b = 0; b < s.PathCount; b++) t.AppendRange(s.get_Branch(b).Cast<IGH_Goo>(), s.get_Path(b));
                inputs[i].Injected = t;
            }
            Document.NewSolution(true);
            for (int i = 0; i < outputs.Count; i++) Params.Output[i].AddVolatileDataTree(outputs[i].VolatileData);
        }
    }

    public class GH_Group : GH_DocumentObject
    {
        public GH_Group() : base("Group", "Group", "A group of objects", "Params", "Util") { }
        public override Guid ComponentGuid => new Guid("0f4f1ae3-1e94-4cb3-9d0f-6f0c3b7e6a52");
        public Color Colour { get; set; } = Color.FromArgb(150, 170, 135, 255);
        public List<Guid> ObjectIDs { get; } = new List<Guid>();
        public void AddObject(Guid id) { if (!ObjectIDs.Contains(id)) ObjectIDs.Add(id); }
        public override void CreateAttributes() => m_attributes = new Attributes.GH_Attributes<GH_Group>(this);
    }

    public class GH_BooleanToggle : GH_Param<GH_Boolean>
    {
        public GH_BooleanToggle() : base("Boolean Toggle", "Toggle", "Boolean (true/false) toggle", "Params", "Input", GH_ParamAccess.item) { }
        public override Guid ComponentGuid => new Guid("2b2ba1c6-3f2e-4b7e-8a55-b7a6ff0c1a7e");
        public bool Value { get; set; }
        public override void CollectData() { m_data.Clear(); m_data.Append(new GH_Boolean(Value), new GH_Path(0)); }
    }

    public class GH_ColourSwatch : GH_Param<GH_Colour>
    {
        public GH_ColourSwatch() : base("Colour Swatch", "Swatch", "Colour (palette) swatch", "Params", "Input", GH_ParamAccess.item) { }
        public override Guid ComponentGuid => new Guid("9c55c7a1-3b8a-4d1e-bd0a-5a8f3c26a0e4");
        public Color SwatchColour { get; set; } = Color.Black;
        public override void CollectData() { m_data.Clear(); m_data.Append(new GH_Colour(SwatchColour), new GH_Path(0)); }
    }

    // The stock components the plug-in emits by id, with the inputs and outputs it wires.
    public abstract class GH_StockComponent : GH_Component
    {
        readonly Guid id;
        /// <summary>
        /// Every stock component here shares one fixed category and subcategory. In the host these
        /// components sit under different panels.
        /// </summary>
        protected GH_StockComponent(string name, string id) : base(name, name, name, "Vector", "Stock") { this.id = new Guid(id); }
        public override Guid ComponentGuid => id;
    }

    public class GH_VectorFromNumbers : GH_StockComponent
    {
        public GH_VectorFromNumbers() : base("Vector from numbers", "56b92eab-d121-43f7-94d3-6cd8f0ddead8") { }
        protected override void RegisterInputParams(GH_InputParamManager p)
        {
            p.AddNumberParameter("X component", "X", "Vector {x} component", GH_ParamAccess.item, 0.0);
            p.AddNumberParameter("Y component", "Y", "Vector {y} component", GH_ParamAccess.item, 0.0);
            p.AddNumberParameter("Z component", "Z", "Vector {z} component", GH_ParamAccess.item, 0.0);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager p) { p.AddParameter(new Param_Vector(), "Vector", "V", "Vector construct", GH_ParamAccess.item); p.AddNumberParameter("Length", "L", "Vector length", GH_ParamAccess.item); }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            double x = 0, y = 0, z = 0; DA.GetData(0, ref x); DA.GetData(1, ref y); DA.GetData(2, ref z);
            var v = new Vector3d(x, y, z); DA.SetData(0, v); DA.SetData(1, v.Length);
        }
    }

    public class GH_VectorBetweenPoints : GH_StockComponent
    {
        public GH_VectorBetweenPoints() : base("Vector between points", "934ede4a-924a-4973-bb05-0dc4b36fae75") { }
        /// <summary>
        /// Takes only the two points and outputs only the vector. The host's two-point vector
        /// component also takes a unitize flag and outputs the length.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager p)
        {
            p.AddPointParameter("Point A", "A", "Base point", GH_ParamAccess.item, Point3d.Origin);
            p.AddPointParameter("Point B", "B", "Tip point", GH_ParamAccess.item, new Point3d(0, 0, 1));
        }
        protected override void RegisterOutputParams(GH_OutputParamManager p) { p.AddParameter(new Param_Vector(), "Vector", "V", "Vector from A to B", GH_ParamAccess.item); }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Point3d a = Point3d.Origin, b = Point3d.Origin; DA.GetData(0, ref a); DA.GetData(1, ref b); DA.SetData(0, b - a);
        }
    }

    public class GH_PlaneFromAxes : GH_StockComponent
    {
        public GH_PlaneFromAxes() : base("Plane from axes", "bc3e379e-7206-4e7b-b63a-ff61f4b38a3e") { }
        protected override void RegisterInputParams(GH_InputParamManager p)
        {
            p.AddPointParameter("Origin", "O", "Origin of plane", GH_ParamAccess.item, Point3d.Origin);
            p.AddVectorParameter("X-Axis", "X", "X-Axis direction of plane", GH_ParamAccess.item, Vector3d.XAxis);
            p.AddVectorParameter("Y-Axis", "Y", "Y-Axis direction of plane", GH_ParamAccess.item, Vector3d.YAxis);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager p) { p.AddParameter(new Param_Plane(), "Plane", "P", "Constructed plane", GH_ParamAccess.item); }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Point3d o = Point3d.Origin; Vector3d x = Vector3d.XAxis, y = Vector3d.YAxis;
            DA.GetData(0, ref o); DA.GetData(1, ref x); DA.GetData(2, ref y); DA.SetData(0, new Plane(o, x, y));
        }
    }

    public class GH_RandomNumber : GH_StockComponent
    {
        public GH_RandomNumber() : base("Random number", "d1a28e95-cf96-4936-bf34-8bf142d731bf") { }
        protected override void RegisterInputParams(GH_InputParamManager p)
        {
            p.AddNumberParameter("Minimum", "Min", "Lower limit", GH_ParamAccess.item, 0.0);
            p.AddNumberParameter("Maximum", "Max", "Upper limit", GH_ParamAccess.item, 1.0);
            p.AddIntegerParameter("Seed", "S", "Seed of random engine", GH_ParamAccess.item, 2);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager p) { p.AddNumberParameter("Random", "R", "Random number", GH_ParamAccess.item); }
        /// <summary>
        /// Draws one value from System.Random seeded with S. The host's Random component takes a
        /// domain and a count and outputs a list.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            double min = 0, max = 1; int seed = 2; DA.GetData(0, ref min); DA.GetData(1, ref max); DA.GetData(2, ref seed);
            DA.SetData(0, min + new Random(seed).NextDouble() * (max - min));
        }
    }
}
