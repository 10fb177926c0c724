// Stand-in for the CAD host's application, document, viewports, display and render objects (Rhino.*): state only, nothing drawn.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino
{
    /// <summary>
    /// Only some of RhinoCommon's unit systems are present here, with the same numeric values;
    /// others, such as Microns, Yards and Miles, are absent.
    /// </summary>
    public enum UnitSystem { None = 0, Millimeters = 2, Centimeters = 3, Meters = 4, Kilometers = 5, Inches = 8, Feet = 9 }

    public static class RhinoMath
    {
        public const double UnsetValue = -1.23432101234321e+308;
        public static bool IsValidDouble(double x) => x != UnsetValue && !double.IsNaN(x) && !double.IsInfinity(x);
        public static double ToRadians(double degrees) => degrees * Math.PI / 180.0;
        public static double ToDegrees(double radians) => radians * 180.0 / Math.PI;
        public static double MetersPerUnit(UnitSystem units) => units switch
        {
            UnitSystem.Millimeters => 0.001, UnitSystem.Centimeters => 0.01, UnitSystem.Kilometers => 1000.0,
            UnitSystem.Inches => 0.0254, UnitSystem.Feet => 0.3048, _ => 1.0
        };
    }

    public class DocumentEventArgs : EventArgs
    {
    }

    public static class RhinoApp
    {
        /// <summary>
        /// Nothing in this class raises Closing, while RhinoApp raises it as the application shuts
        /// down.
        /// </summary>
        public static event EventHandler Closing;
        public static List<string> Scripts { get; } = new List<string>();
        // Scripts are recorded; there is no command line to run them.
        public static bool RunScript(string script, bool echo) { Scripts.Add(script); return false; }
    }

    public class RhinoDoc
    {
        // One document is open from the start, with a perspective view looking at the origin.
        public static RhinoDoc ActiveDoc { get; set; } = new RhinoDoc();
        public RhinoDoc()
        {
            var view = new RhinoView("Perspective"); view.ActiveViewport.SetCameraLocations(Point3d.Origin, new Point3d(-20, -30, 20));
            Views.Add(view); Views.ActiveView = view;
        }
        /// <summary>
        /// Nothing in this class raises CloseDocument, while RhinoDoc raises it when a document
        /// closes.
        /// </summary>
        public static event EventHandler<DocumentEventArgs> CloseDocument;
        public UnitSystem ModelUnitSystem { get; set; } = UnitSystem.Meters;
        public ObjectTable Objects { get; } = new ObjectTable();
        public ViewTable Views { get; } = new ViewTable();
        public NamedViewTable NamedViews { get; } = new NamedViewTable();
        public LightTable Lights { get; } = new LightTable();
        public MeshingParameters MeshingParameters { get; set; } = MeshingParameters.Default;
        public MeshingParameters GetCurrentMeshingParameters() => MeshingParameters;
        /// <summary>
        /// No undo is recorded here: each BeginUndoRecord call only counts the serial up, and
        /// EndUndoRecord is true only for the most recently issued serial, so nesting two records
        /// makes ending the outer one false.
        /// </summary>
        uint undo;
        public uint BeginUndoRecord(string description) => ++undo;
        public bool EndUndoRecord(uint serial) => serial == undo;
    }

    public class ObjectTable : List<RhinoObject>
    {
        public RhinoObject FindId(Guid id) => Find(o => o.Id == id);
    }

    public class ViewTable : List<RhinoView>
    {
        public RhinoView ActiveView { get; set; }
        public RhinoView[] GetStandardRhinoViews() => ToArray();
        public RhinoView Find(string name, bool compareCase) =>
            Find(v => string.Equals(v.ActiveViewport.Name, name, compareCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase));
    }

    public class NamedViewTable : List<ViewInfo>
    {
        public int FindByName(string name) => FindIndex(v => v.Name == name);
    }

    public class LightTable : List<Render.Sun>
    {
        public Render.Sun Sun { get; } = new Render.Sun();
    }

    public class ApplicationSettings
    {
        public static class FileSettings
        {
            public static List<string> SearchPaths { get; } = new List<string>();
            public static string[] GetSearchPaths() => SearchPaths.ToArray();
        }
    }
}

namespace Rhino.Commands { public enum Result { Success = 0, Cancel = 1, Nothing = 2, Failure = 3 } }

namespace Rhino.Input
{
    public static class RhinoGet
    {
        // The command line: numbers the user typed ahead answer the prompts in turn; with none left the prompt is cancelled.
        public static readonly Queue<double> Typed = new Queue<double>();
        /// <summary>
        /// The prompt text and acceptNothing are ignored, and nothing is shown to the user.
        /// </summary>
        public static Commands.Result GetNumber(string prompt, bool acceptNothing, ref double outputNumber)
        {
            if (Typed.Count == 0) return Commands.Result.Cancel;
            outputNumber = Typed.Dequeue(); return Commands.Result.Success;
        }
    }
}

namespace Rhino.PlugIns
{
    public class PlugIn
    {
        // No host plug-ins are installed here.
        public static void PlugInExists(Guid id, out bool exists, out bool loaded) { exists = false; loaded = false; }
        public static string PathFromId(Guid pluginId) => null;
        public static string[] GetInstalledPlugInFolders() => new string[0];
    }
}

// Namespaces the plug-in imports without using a type from them; a referenced assembly only shows a namespace that holds a type.
namespace Rhino.Runtime { sealed class NamespaceMarker { } }
namespace Rhino.UI { sealed class NamespaceMarker { } }
namespace Rhino.FileIO { sealed class NamespaceMarker { } }
namespace Rhino.Collections { sealed class NamespaceMarker { } }
namespace Rhino.DocObjects.Custom { sealed class NamespaceMarker { } }
namespace Rhino.Render.ChangeQueue { sealed class NamespaceMarker { } }
namespace Grasshopper.Kernel.Parameters.Hints { sealed class NamespaceMarker { } }
namespace Grasshopper.Kernel.Undo { sealed class NamespaceMarker { } }
namespace Grasshopper.Kernel.Undo.Actions { sealed class NamespaceMarker { } }

namespace Rhino.DocObjects
{
    public enum CoordinateSystem { World = 0, Camera = 1, Clip = 2, Screen = 3 }

    public class RhinoObject
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public GeometryBase Geometry { get; set; }
        public Dictionary<int, Render.TextureMapping> TextureMappings { get; } = new Dictionary<int, Render.TextureMapping>();
        public int CreateMeshes(MeshType type, MeshingParameters parameters, bool ignoreCustom) => GetMeshes(type).Length;
        public Mesh[] GetMeshes(MeshType type) => Geometry switch
        {
            Mesh m => new[] { m }, Brep b => Mesh.CreateFromBrep(b, MeshingParameters.Default), _ => new Mesh[0]
        };
        public int[] GetTextureChannels() => TextureMappings.Keys.ToArray();
        public Render.TextureMapping GetTextureMapping(int channel) => TextureMappings.TryGetValue(channel, out var m) ? m : null;
    }

    public class ViewInfo
    {
        public string Name { get; set; }
        public ViewportInfo Viewport { get; set; }
    }

    // A camera description: location, direction, up, projection and frustum.
    public class ViewportInfo : IDisposable
    {
        public Point3d CameraLocation = new Point3d(0, -10, 0);
        public Vector3d CameraDirection = Vector3d.YAxis, CameraUp = Vector3d.ZAxis;
        public bool IsParallelProjection;
        public double Left = -0.36, Right = 0.36, Bottom = -0.24, Top = 0.24, Near = 1, Far = 1000;
        public ViewportInfo() { }
        public ViewportInfo(RhinoViewport vp) { vp.Info.CopyTo(this); }
        public bool SetFrustum(double left, double right, double bottom, double top, double near, double far)
        {
            Left = left; Right = right; Bottom = bottom; Top = top; Near = near; Far = far; return true;
        }
        internal void CopyTo(ViewportInfo o)
        {
            o.CameraLocation = CameraLocation; o.CameraDirection = CameraDirection; o.CameraUp = CameraUp; o.IsParallelProjection = IsParallelProjection;
            o.SetFrustum(Left, Right, Bottom, Top, Near, Far);
        }
        public void Dispose() { }
    }
}

namespace Rhino.Display
{
    public class RhinoView
    {
        public RhinoView(string name) { ActiveViewport = new RhinoViewport { Name = name, ParentView = this }; }
        public RhinoViewport ActiveViewport { get; }
        public int Redraws { get; private set; }
        /// <summary>
        /// Nothing is redrawn; each call only increments Redraws.
        /// </summary>
        public void Redraw() => Redraws++;
    }

    public class RhinoViewport : IDisposable
    {
        static readonly Dictionary<Guid, RhinoViewport> all = new Dictionary<Guid, RhinoViewport>();
        internal readonly ViewportInfo Info = new ViewportInfo();
        public RhinoViewport() { all[Id] = this; }
        public static RhinoViewport FromId(Guid id) => all.TryGetValue(id, out var v) ? v : null;
        public Guid Id { get; } = Guid.NewGuid();
        public string Name { get; set; } = "Perspective";
        public RhinoView ParentView { get; internal set; }
        public Size Size { get; set; } = new Size(600, 400);
        public Point3d CameraLocation => Info.CameraLocation;
        public Point3d CameraTarget => CameraLocation + CameraDirection * targetDistance;
        double targetDistance = 10;
        public Vector3d CameraDirection => Info.CameraDirection;
        public Vector3d CameraUp
        {
            get { var x = CameraX; var y = Vector3d.CrossProduct(x, CameraDirection); y.Unitize(); return y; }
            set => Info.CameraUp = value;
        }
        public Vector3d CameraX { get { var x = Vector3d.CrossProduct(CameraDirection, Info.CameraUp); if (!x.Unitize()) x = Vector3d.XAxis; return x; } }
        public bool IsParallelProjection => Info.IsParallelProjection;
        public bool IsPerspectiveProjection => !Info.IsParallelProjection;
        public double FrustumAspect => (Info.Right - Info.Left) / (Info.Top - Info.Bottom);
        public void SetCameraLocations(Point3d target, Point3d location)
        {
            Info.CameraLocation = location; var d = target - location; targetDistance = d.Length;
            if (d.Unitize()) Info.CameraDirection = d;
        }
        public void SetCameraDirection(Vector3d direction, bool updateTargetLocation) { if (direction.Unitize()) Info.CameraDirection = direction; }
        public bool Rotate(double angle, Vector3d axis, Point3d center)
        {
            var t = Transform.Rotation(angle, axis, center); var up = CameraUp;
            Info.CameraLocation = t * Info.CameraLocation; Info.CameraDirection = t * Info.CameraDirection; Info.CameraUp = t * up; return true;
        }
        public bool ChangeToParallelProjection(bool symmetricFrustum) { Info.IsParallelProjection = true; return true; }
        // A 35 mm lens length gives the horizontal half angle atan(18 / length).
        public bool ChangeToPerspectiveProjection(bool symmetricFrustum, double lensLength)
        {
            Info.IsParallelProjection = false; double aspect = FrustumAspect, r = Info.Near * 18.0 / lensLength;
            return Info.SetFrustum(-r, r, -r / aspect, r / aspect, Info.Near, Info.Far);
        }
        public bool SetViewProjection(ViewportInfo info, bool updateTargetLocation) { info.CopyTo(Info); return true; }
        public bool GetFrustum(out double left, out double right, out double bottom, out double top, out double nearDistance, out double farDistance)
        {
            left = Info.Left; right = Info.Right; bottom = Info.Bottom; top = Info.Top; nearDistance = Info.Near; farDistance = Info.Far; return true;
        }
        public bool GetFrustumNearPlane(out Plane plane) { plane = new Plane(CameraLocation + CameraDirection * Info.Near, CameraX, CameraUp); return true; }
        public bool GetCameraAngle(out double halfDiagonalAngle, out double halfVerticalAngle, out double halfHorizontalAngle)
        {
            double w = Math.Max(Math.Abs(Info.Left), Math.Abs(Info.Right)), h = Math.Max(Math.Abs(Info.Bottom), Math.Abs(Info.Top));
            halfDiagonalAngle = Math.Atan(Math.Sqrt(w * w + h * h) / Info.Near); halfVerticalAngle = Math.Atan(h / Info.Near); halfHorizontalAngle = Math.Atan(w / Info.Near);
            return true;
        }
        // Camera coordinates: X right, Y up, Z towards the viewer.
        public Transform GetTransform(CoordinateSystem source, CoordinateSystem destination)
        {
            var camToWorld = Transform.ChangeBasis(new Plane(CameraLocation, CameraX, CameraUp), Plane.WorldXY);
            if (source == destination) return Transform.Identity;
            if (source == CoordinateSystem.Camera && destination == CoordinateSystem.World) return camToWorld;
            // Every other pair, including Clip and Screen, gets the world-to-camera transform,
            // while RhinoCommon maps each of its four systems on its own.
            camToWorld.TryGetInverse(out var worldToCam); return worldToCam;
        }
        public Point2d WorldToClient(Point3d world)
        {
            var c = GetTransform(CoordinateSystem.World, CoordinateSystem.Camera) * world; double x = c.X, y = c.Y;
            if (IsPerspectiveProjection && c.Z < 0) { x = x * Info.Near / -c.Z; y = y * Info.Near / -c.Z; }
            return new Point2d((x - Info.Left) / (Info.Right - Info.Left) * Size.Width, (Info.Top - y) / (Info.Top - Info.Bottom) * Size.Height);
        }
        public Line ClientToWorld(Point2d client)
        {
            double x = Info.Left + client.X / Size.Width * (Info.Right - Info.Left), y = Info.Top - client.Y / Size.Height * (Info.Top - Info.Bottom);
            var t = GetTransform(CoordinateSystem.Camera, CoordinateSystem.World); double k = IsPerspectiveProjection ? Info.Far / Info.Near : 1;
            return new Line(t * new Point3d(x, y, -Info.Near), t * new Point3d(x * k, y * k, -Info.Far));
        }
        public bool GetWorldToScreenScale(Point3d pointInFrustum, out double pixelsPerUnit)
        {
            var a = WorldToClient(pointInFrustum); var b = WorldToClient(pointInFrustum + CameraX);
            pixelsPerUnit = Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y)); return true;
        }
        public void Dispose() { all.Remove(Id); }
    }

    public struct Color4f
    {
        public float R, G, B, A;
        public Color4f(float r, float g, float b, float a) { R = r; G = g; B = b; A = a; }
        public Color4f(Color c) : this(c.R / 255f, c.G / 255f, c.B / 255f, c.A / 255f) { }
        public static Color4f Empty => new Color4f(0, 0, 0, 0);
        public static Color4f Black => new Color4f(0, 0, 0, 1);
        public float L => 0.2126f * R + 0.7152f * G + 0.0722f * B;
        public static Color4f FromArgb(float a, float r, float g, float b) => new Color4f(r, g, b, a);
        static int B8(float v) => Math.Max(0, Math.Min(255, (int)Math.Round(v * 255)));
        public Color AsSystemColor() => Color.FromArgb(B8(A), B8(R), B8(G), B8(B));
        public static bool operator ==(Color4f a, Color4f b) => a.R == b.R && a.G == b.G && a.B == b.B && a.A == b.A;
        public static bool operator !=(Color4f a, Color4f b) => !(a == b);
        public override bool Equals(object o) => o is Color4f c && c == this;
        public override int GetHashCode() => (R, G, B, A).GetHashCode();
    }

    public class DisplayMaterial
    {
        public Color Diffuse { get; set; } = Color.White;
    }

    public enum PointStyle { Simple, ControlPoint, RoundControlPoint }

    public class DisplayPipelineAttributes
    {
        public PointStyle PointStyle { get; set; } = PointStyle.ControlPoint;
        public int PointRadius { get; set; } = 3;
    }

    public class CalculateBoundingBoxEventArgs : EventArgs
    {
        /// <summary>
        /// No constructor or setter here assigns Viewport, so it is always null, unlike the
        /// arguments Rhino passes with a real viewport.
        /// </summary>
        public RhinoViewport Viewport { get; }
    }

    // Holds the model transform stack and counts what it is asked to draw; draws nothing.
    public class DisplayPipeline
    {
        /// <summary>
        /// Nothing in this class raises CalculateBoundingBox, while Rhino raises it each time a
        /// view's bounds are computed.
        /// </summary>
        public static event EventHandler<CalculateBoundingBoxEventArgs> CalculateBoundingBox;
        readonly Stack<Transform> transforms = new Stack<Transform>();
        public DisplayPipelineAttributes DisplayPipelineAttributes { get; } = new DisplayPipelineAttributes();
        public RhinoViewport Viewport { get; set; }
        public Transform ModelTransform => transforms.Count > 0 ? transforms.Peek() : Transform.Identity;
        public void PushModelTransform(Transform t) => transforms.Push(t);
        public void PopModelTransform() { if (transforms.Count > 0) transforms.Pop(); }
        public int DrawCount { get; private set; }
        public void DrawPoint(Point3d p, Color c) => DrawCount++;
        public void DrawPoints(IEnumerable<Point3d> points, PointStyle style, int radius, Color c) => DrawCount++;
        public void DrawLine(Line l, Color c, int thickness = 1) => DrawCount++;
        public void DrawLine(Point3d a, Point3d b, Color c, int thickness = 1) => DrawCount++;
        public void DrawLines(IEnumerable<Line> lines, Color c, int thickness = 1) => DrawCount++;
        public void DrawArrow(Line l, Color c) => DrawCount++;
        public void DrawLineArrow(Line l, Color c, int thickness, double size) => DrawCount++;
        public void DrawCircle(Circle circle, Color c, int thickness = 1) => DrawCount++;
        public void DrawArc(Arc arc, Color c, int thickness = 1) => DrawCount++;
        public void DrawCurve(Curve curve, Color c, int thickness = 1) => DrawCount++;
        public void DrawBox(BoundingBox box, Color c, int thickness = 1) => DrawCount++;
        public void DrawBox(Box box, Color c, int thickness = 1) => DrawCount++;
        public void DrawCone(Cone cone, Color c, int thickness = 1) => DrawCount++;
        public void DrawSphere(Sphere sphere, Color c, int thickness = 1) => DrawCount++;
        public void DrawMeshShaded(Mesh mesh, DisplayMaterial material) => DrawCount++;
        public void DrawBrepShaded(Brep brep, DisplayMaterial material) => DrawCount++;
    }
}

namespace Rhino.Render
{
    public class RenderContent { public string Name { get; set; } = ""; public Guid Id { get; } = Guid.NewGuid(); }
    public class RenderMaterial : RenderContent { }
    public class RenderTexture : RenderContent { }
    public class RenderLight : RenderContent { }

    public class Sun
    {
        public bool Enabled { get; set; }
        // The direction the light travels, from the sun towards the scene.
        public Vector3d Vector { get; set; } = new Vector3d(0, 0, -1);
    }

    // Box (cube) mapping: each point takes the coordinates of the face its plane-relative position points to.
    public class TextureMapping
    {
        public Guid Id { get; } = Guid.NewGuid();
        Plane plane; Interval dx, dy, dz;
        /// <summary>
        /// The capped argument is ignored, so Map always treats the box as having all six faces,
        /// top and bottom included.
        /// </summary>
        public static TextureMapping CreateBoxMapping(Plane plane, Interval dx, Interval dy, Interval dz, bool capped) =>
            new TextureMapping { plane = plane, dx = dx, dy = dy, dz = dz };
        internal Point3d Map(Point3d world)
        {
            var v = world - plane.Origin;
            double u = (v * plane.XAxis - dx.T0) / dx.Length, w = (v * plane.YAxis - dy.T0) / dy.Length, h = (v * plane.ZAxis - dz.T0) / dz.Length;
            double ax = Math.Abs(u - 0.5), ay = Math.Abs(w - 0.5), az = Math.Abs(h - 0.5);
            return az >= ax && az >= ay ? new Point3d(u, w, 0) : ax >= ay ? new Point3d(w, h, 0) : new Point3d(u, h, 0);
        }
    }
}
