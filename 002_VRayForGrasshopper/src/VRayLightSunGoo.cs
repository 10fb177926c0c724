/*
 * Builds a sun light for the V-Ray renderer from eight component inputs and draws its viewport
 * preview. The component's SolveInstance copies each input into a VRayLightSunGoo and records it
 * with UpdateHashMatrix. The goo then creates the V-Ray SunLight plugin on first use and later
 * pushes only the inputs reported as changed. A context-menu action can fill whichever of Position
 * and Target is unconnected from the active Rhino document's sun. The preview cache keeps only
 * enable, position, target and photon radius, so only those four inputs expire the preview.
 */
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using Rhino.Render;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace VRayForGrasshopper {
  /// <summary>
  /// The public fields are filled by reference through DA.GetData, so the constructor's values stay
  /// in place wherever an input yields no data.
  /// </summary>
  public class VRayLightSunGoo : VRayLightGoo {

    public bool enable;
    public Point3d position;
    public Point3d target;
    public double intensity;
    public Color filterColor;
    public Color groundColor;
    public double photonRadius;
    public int causticSubdivs;

    public VRayLightSunGoo(VRayComponent component, int iteration = 0) :
    base(component, iteration) {
      enable = true;
      // Position minus target gives the sun direction; with these defaults that is (0.5, 0.5,
      // 0.707), a vector of length about 1.
      position = new Point3d(0.5, 0.5, 0.707);
      target = new Point3d(0.0, 0.0, 0.0);
      intensity = 0.03;
      filterColor = VRayGlobal.FromFloatColor(1f);
      groundColor = VRayGlobal.FromFloatColor(0.44f);
      photonRadius = 50;
      causticSubdivs = 1000;
    }

    /// <summary>
    /// Sets every SunLight property: the input-driven ones plus fixed sky and atmosphere values
    /// that UpdateRenderer never touches again. The sun's orientation comes only from the direction
    /// position − target, while TargetTransform is left as the default Transform. The resulting
    /// plugin name becomes PrincipalPluginName.
    /// </summary>
    public override void AddToRenderer(VRay.VRayRenderer renderer, PluginRegister register) {
      if (!BeginAddToRenderer(renderer, register)) return;
      var photonEmitter = FetchPlugin<VRay.Plugins.SunLight>(renderer, register, "sun");
      photonEmitter.Enabled = enable;
      photonEmitter.IntensityMultiplier = (float)intensity;
      photonEmitter.Turbidity = 2.5f;
      photonEmitter.Ozone = 0.35f;
      photonEmitter.SizeMultiplier = 1.0f;
      photonEmitter.SkyModel = 3;
      photonEmitter.HorizIllum = 25000.0f;
      photonEmitter.ColorMode = 0;
      photonEmitter.FilterColor = VRayGlobal.ToVRay(filterColor);
      photonEmitter.GroundAlbedo = VRayGlobal.ToVRay(groundColor);
      photonEmitter.BlendAngle = 5.739f;
      photonEmitter.HorizonOffset = 0.0f;
      // Only the difference is used, so moving position and target by the same offset leaves the
      // light unchanged.
      photonEmitter.Transform = VRayGlobal.ToTransform(VRayGlobal.ToVRay(position - target));
      photonEmitter.TargetTransform = new VRay.Transform();
      photonEmitter.UpVector = new VRay.Vector(0.0f, 0.0f, 1.0f);
      photonEmitter.PhotonRadius = (float)photonRadius;
      photonEmitter.CausticSubdivs = causticSubdivs;
      PrincipalPluginName = photonEmitter.GetName();
      EndAddToRenderer(renderer, register);
    }

    /// <summary>
    /// Writes only the properties whose inputs IsParamChanged reports, reusing the plugin
    /// FetchPlugin returns under the same "sun" key. Position and Target are tested together
    /// because both feed the one Transform.
    /// </summary>
    public override void UpdateRenderer(VRay.VRayRenderer renderer, PluginRegister register) {
      if (!BeginUpdateRenderer(renderer, register)) return;
      var photonEmitter = FetchPlugin<VRay.Plugins.SunLight>(renderer, register, "sun");
      if (IsParamChanged(VRayLightSunComponent.Inputs.Enable)) {
        photonEmitter.Enabled = enable;
      }
      if (IsParamChanged(VRayLightSunComponent.Inputs.Position, VRayLightSunComponent.Inputs.Target)) {
        photonEmitter.Transform = VRayGlobal.ToTransform(VRayGlobal.ToVRay(position - target));
      }
      if (IsParamChanged(VRayLightSunComponent.Inputs.Intensity)) {
        photonEmitter.IntensityMultiplier = (float)intensity;
      }
      if (IsParamChanged(VRayLightSunComponent.Inputs.Filter)) {
        photonEmitter.FilterColor = VRayGlobal.ToVRay(filterColor);
      }
      if (IsParamChanged(VRayLightSunComponent.Inputs.Ground)) {
        photonEmitter.GroundAlbedo = VRayGlobal.ToVRay(groundColor);
      }
      if (IsParamChanged(VRayLightSunComponent.Inputs.PhotonRadius)) {
        photonEmitter.PhotonRadius = (float)photonRadius;
      }
      if (IsParamChanged(VRayLightSunComponent.Inputs.CausticSubdivs)) {
        photonEmitter.CausticSubdivs = causticSubdivs;
      }
      EndUpdateRenderer(renderer, register);
    }

    /// <summary>
    /// Yields every input-driven field in the same order as the Inputs enum. Fixed plugin settings
    /// are left out because they never vary.
    /// </summary>
    public override IEnumerable<object> EnumParamHashSources { get {
      yield return enable;
      yield return position;
      yield return target;
      yield return intensity;
      yield return filterColor;
      yield return groundColor;
      yield return photonRadius;
      yield return causticSubdivs;
    } }

    /// <summary>
    /// The bounding box starts as the single point at position and is then widened to the emit
    /// circle. The circle lies in the plane through position normal to direction, with the photon
    /// radius as its radius.
    /// </summary>
    public override PreviewCache UpdatePreviewCache() {
      Vector3d direction = VRayGlobal.UnitVector(ref target, ref position);
      var cache = new LocalPreviewCache() {
        on = enable,
        location = position,
        direction = direction,
        boundingBox = new BoundingBox(position, position),
        emitCircle = new Circle(new Plane(position, direction), photonRadius)
      };
      cache.boundingBox.Union(cache.emitCircle.BoundingBox);
      return cache;
    }

    /// <summary>
    /// The sun glyph keeps a constant size on screen. GetWorldToScreenScale gives pixels per world
    /// unit at the light, so radius = 10 / scale world units; at 2 pixels per unit the disc is 5
    /// units wide in radius. The emit circle, by contrast, is drawn in world units.
    /// </summary>
    public override void DrawViewportWires(GH_PreviewWireArgs args) {
      if (PreviewCache is not LocalPreviewCache cache) return;

      const double pixelRadius = 10;

      // The near plane faces the camera, so moving its origin to the light gives a disc and rays
      // that always face the viewer.
      args.Viewport.GetFrustumNearPlane(out Plane cameraPlane);
      cameraPlane.Origin = cache.location;
      args.Viewport.GetWorldToScreenScale(cache.location, out double worldRadius);
      double radius = pixelRadius / worldRadius;

      args.Pipeline.DrawCircle(new Circle(cameraPlane, radius), args.Color);

      const int numRays = 8;
      // Eight rays, 45° apart, each running from one to two glyph radii out from the light.
      for (int i = 0; i < numRays; i++) {
        Vector3d vector = cameraPlane.XAxis;
        vector.Rotate(2 * Math.PI * i / numRays, cameraPlane.ZAxis);
        args.Pipeline.DrawLine(cache.location + vector * radius, cache.location + 2 * vector * radius, args.Color);
      }

      // The direction arrow appears only while the light is enabled and runs from one to four
      // glyph radii along the cached direction.
      if (cache.on) {
        args.Pipeline.DrawLineArrow(new Line(cache.location + cache.direction * radius, cache.location + 4 * cache.direction * radius), args.Color, 2, 10 / worldRadius);
      }

      args.Pipeline.DrawCircle(cache.emitCircle, args.Color);

      base.DrawViewportWires(args);
    }
    private sealed class LocalPreviewCache : PreviewCache {
      public Point3d location;
      public Vector3d direction;
      public bool on;
      public Circle emitCircle;
    }
  }


  public class VRayLightSunComponent : VRayComponent {

    /// <summary>
    /// Each value is also the index of the matching input, so the order here must match the order
    /// of registration in RegisterInputParams.
    /// </summary>
    public enum Inputs {
      Enable,
      Position,
      Target,
      Intensity,
      Filter,
      Ground,
      PhotonRadius,
      CausticSubdivs
    }

    public VRayLightSunComponent()
      : base("LightSun", "Lighting", "960DED16-7B46-4E92-A256-9A1011443B59",
        Resource.Light_Sun, GH_Exposure.secondary) {
    }

    /// <summary>
    /// The item is enabled only when Position or Target (or both) has no source, an active document
    /// exists and that document's sun is enabled.
    /// </summary>
    public override void AppendAdditionalMenuItems(System.Windows.Forms.ToolStripDropDown menu) {
      base.AppendAdditionalMenuItems(menu);
      bool isEmpty = Params.Input[(int)Inputs.Position].SourceCount == 0
        || Params.Input[(int)Inputs.Target].SourceCount == 0;
      RhinoDoc doc = RhinoDoc.ActiveDoc;
      Menu_AppendItem(menu, Resource.LightSun_Menu_FromDocSun, OnDocSun,
        Resource.Sun_Document, enabled: isEmpty && doc != null && doc.Lights.Sun.Enabled);
    }

    /// <summary>
    /// Recomputes the solution only when SetDocSun actually changed persistent data.
    /// </summary>
    private void OnDocSun(Object sender, EventArgs ea) {
      if (SetDocSun(Params.Input[(int)Inputs.Position] as Param_Point, Params.Input[(int)Inputs.Target] as Param_Point)) {
        ExpireSolution(true);
      }
    }

    /// <summary>
    /// Fills the unconnected point parameter or parameters from the document sun's Vector. A
    /// connected Position gives Target = point + vector, and a connected Target gives Position =
    /// point − vector. With neither connected, Target is the origin and Position is origin −
    /// vector, so a sun vector of (0,0,−1) yields Position (0,0,1). Values are read from the
    /// connected parameter's VolatileData, meaning the points from its last solution. Returns
    /// false, changing nothing, for null parameters, both connected, no active document or a
    /// disabled sun.
    /// </summary>
    public static bool SetDocSun(Param_Point position, Param_Point target) {
      if (position == null || target == null) return false;

      bool hasPosition = position.SourceCount != 0, hasTarget = target.SourceCount != 0;
      if (hasPosition & hasTarget) {
        // both are connected, nothing left to infer
        return false;
      }

      RhinoDoc doc = RhinoDoc.ActiveDoc;
      if (doc == null) {
        return false;
      }

      Sun sun = doc.Lights.Sun;
      if (!sun.Enabled) {
        return false;
      }
      Vector3d dir = sun.Vector;

      if (hasPosition) {
        target.PersistentData.Clear();
        foreach (GH_Point point in position.VolatileData.AllData(false)) {
          if (point == null) continue;
          target.PersistentData.Append(new GH_Point(point.Value + dir));
        }
      } else if (hasTarget) {
        position.PersistentData.Clear();
        foreach (GH_Point point in target.VolatileData.AllData(false)) {
          if (point == null) continue;
          position.PersistentData.Append(new GH_Point(point.Value - dir));
        }
      } else {
        VRayGlobal.ClearAndSetPersistentData(position, Point3d.Origin - dir);
        VRayGlobal.ClearAndSetPersistentData(target, Point3d.Origin);
      }

      return true;
    }

    protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager) {
      // The defaults come from a goo built without a component, so the input defaults always match
      // the goo constructor's values.
      var defaults = new VRayLightSunGoo(null);
      pManager.AddBooleanParameter(Resource.Light_On_Name,
        Resource.Light_On_Nickname, Resource.Light_On_Description,
        GH_ParamAccess.item, defaults.enable);
      pManager.AddPointParameter(Resource.Light_Position_Name,
        Resource.Light_Position_Nickname, Resource.Light_Position_Description,
        GH_ParamAccess.item, defaults.position);
      pManager.AddPointParameter(Resource.Light_Target_Name,
        Resource.Light_Target_Nickname, Resource.Light_Target_Description,
        GH_ParamAccess.item, defaults.target);
      pManager.AddNumberParameter(Resource.Light_Intensity_Name,
        Resource.Light_Intensity_Nickname, Resource.Light_Intensity_Description,
        GH_ParamAccess.item, defaults.intensity);
      pManager.AddColourParameter(Resource.LightSun_Filter_Name,
        Resource.LightSun_Filter_Nickname, Resource.LightSun_Filter_Description,
        GH_ParamAccess.item, defaults.filterColor);
      pManager.AddColourParameter(Resource.LightSun_GroundColor_Name,
        Resource.LightSun_GroundColor_Nickname, Resource.LightSun_GroundColor_Description,
        GH_ParamAccess.item, defaults.groundColor);
      pManager.AddNumberParameter(Resource.LightSun_EmitRadius_Name,
        Resource.LightSun_EmitRadius_Nickname, Resource.LightSun_EmitRadius_Description,
        GH_ParamAccess.item, defaults.photonRadius);
      pManager.AddIntegerParameter(Resource.LightSun_CausticSubdivs_Name,
        Resource.LightSun_CausticSubdivs_Nickname, Resource.LightSun_CausticSubdivs_Description,
        GH_ParamAccess.item, defaults.causticSubdivs);
      // Called after the eight inputs so that they keep the indices given by Inputs.
      base.RegisterInputParams(pManager);
    }

    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager) {
      pManager.AddGenericParameter(Resource.Light_Light_Name,
        Resource.Light_Light_Nickname, Resource.Light_Light_Description,
        GH_ParamAccess.item);
    }

    protected override void SolveInstance(IGH_DataAccess DA) {
      // A new goo per iteration starts from the defaults, and each GetData overwrites its field
      // only when the input supplies a value.
      var lightSun = new VRayLightSunGoo(this, DA.Iteration);
      DA.GetData((int)Inputs.Enable, ref lightSun.enable);
      DA.GetData((int)Inputs.Position, ref lightSun.position);
      DA.GetData((int)Inputs.Target, ref lightSun.target);
      DA.GetData((int)Inputs.Intensity, ref lightSun.intensity);
      DA.GetData((int)Inputs.Filter, ref lightSun.filterColor);
      DA.GetData((int)Inputs.Ground, ref lightSun.groundColor);
      DA.GetData((int)Inputs.PhotonRadius, ref lightSun.photonRadius);
      DA.GetData((int)Inputs.CausticSubdivs, ref lightSun.causticSubdivs);
      DA.SetData(0, lightSun);
      UpdateHashMatrix(lightSun);
    }

    /// <summary>
    /// These four inputs are exactly the fields UpdatePreviewCache reads. Intensity and the colours
    /// change only the render, so they don't expire the preview.
    /// </summary>
    protected override bool ShallExpirePreview() {
      return ChangedInputs.HasAny(Inputs.Enable, Inputs.Position, Inputs.Target, Inputs.PhotonRadius);
    }
  }
}
