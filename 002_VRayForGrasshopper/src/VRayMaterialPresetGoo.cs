/*
 * Builds a V-Ray material from one of five fixed presets and a single colour or texture input.
 * Type selects which BRDFVRayMtl slot receives that input: diffuse for Generic, Plastic and Paint,
 * reflect for Metal, and refract for Glass. The other BRDF values are constants for each preset.
 * The BRDF is wrapped in a MtlSingleBRDF, whose name becomes the principal plugin. On update, a
 * type change rebuilds everything through AddToRenderer, while a colour change alone rewrites just
 * the slot that the current type uses.
 */
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using VRay;

namespace VRayForGrasshopper {
  public class VRayMaterialPresetGoo : VRayMaterialGoo {

    public int type;
    /// <summary>
    /// Holds either a colour or a texture. Its own AddToRenderer and UpdateRenderer return the
    /// value assigned to the chosen BRDF slot.
    /// </summary>
    public VRayAColorTexFileNameGoo color;

    public VRayMaterialPresetGoo(VRayComponent component, int iteration = 0) :
    base(component, iteration) {
      type = 0;
      color = new VRayAColorTexFileNameGoo(VRayGlobal.FromFloatColor(0.54f));
    }

    public override void AddToRenderer(VRay.VRayRenderer renderer, PluginRegister register) {
      if (!BeginAddToRenderer(renderer, register)) return;
      var diffuse = FetchPlugin<VRay.Plugins.BRDFVRayMtl>(renderer, register, "brdfMtl");
      // Type values other than 0–4 match no case, so the BRDF is fetched but none of these
      // properties is set before it is wrapped.
      switch (type) {
      case 0: // Generic
        diffuse.Diffuse = color.AddToRenderer(renderer, register, this, "diffuse");
        diffuse.Reflect = new VRay.Color(0, 0, 0);
        diffuse.ReflectGlossiness = 1f;
        diffuse.Fresnel = true;
        diffuse.FresnelIorLock = false;
        diffuse.FresnelIor = 1.6f;
        diffuse.Refract = new VRay.Color(0, 0, 0);
        diffuse.RefractIor = 1.6f;
        diffuse.RefractAffectShadows = true;
        break;
      case 1: // Plastic
        diffuse.Diffuse = color.AddToRenderer(renderer, register, this, "diffuse");
        diffuse.Reflect = new VRay.Color(0.8f, 0.8f, 0.8f);
        diffuse.ReflectGlossiness = 0.95f;
        diffuse.Fresnel = true;
        diffuse.FresnelIorLock = false;
        diffuse.FresnelIor = 1.2f;
        diffuse.Refract = new VRay.Color(0, 0, 0);
        diffuse.RefractIor = 1.6f;
        diffuse.RefractAffectShadows = true;
        break;
      case 2: // Paint
        diffuse.Diffuse = color.AddToRenderer(renderer, register, this, "diffuse");
        diffuse.Reflect = new VRay.Color(0.8f, 0.8f, 0.8f);
        diffuse.ReflectGlossiness = 0.7f;
        diffuse.Fresnel = true;
        diffuse.FresnelIorLock = false;
        diffuse.FresnelIor = 1.6f;
        diffuse.Refract = new VRay.Color(0, 0, 0);
        diffuse.RefractIor = 1.6f;
        diffuse.RefractAffectShadows = true;
        break;
      case 3: // Metal
        // Metal puts the input into Reflect instead of Diffuse, passing "reflect" as the slot name
        // so its plugins stay apart from the diffuse ones.
        diffuse.Diffuse = new VRay.Color(0, 0, 0);
        diffuse.Reflect = color.AddToRenderer(renderer, register, this, "reflect");
        diffuse.ReflectGlossiness = 0.95f;
        diffuse.Fresnel = true;
        diffuse.FresnelIorLock = false;
        diffuse.FresnelIor = 25f;
        diffuse.Refract = new VRay.Color(0, 0, 0);
        diffuse.RefractIor = 1.6f;
        diffuse.RefractAffectShadows = true;
        break;
      case 4: // Glass
        diffuse.Diffuse = new VRay.Color(0, 0, 0);
        diffuse.Reflect = new VRay.Color(0.82f, 0.82f, 0.82f);
        diffuse.ReflectGlossiness = 1f;
        diffuse.Fresnel = true;
        // Glass is the only preset that locks the Fresnel IOR. Its input colour drives Refract.
        diffuse.FresnelIorLock = true;
        diffuse.FresnelIor = 1.6f;
        diffuse.Refract = color.AddToRenderer(renderer, register, this, "refract");
        diffuse.RefractIor = 1.6f;
        diffuse.RefractAffectShadows = true;
        break;
      }
      var material = FetchPlugin<VRay.Plugins.MtlSingleBRDF>(renderer, register, "mtlSingle");
      material.Brdf = diffuse;
      PrincipalPluginName = material.GetName();
      EndAddToRenderer(renderer, register);
    }

    /// <summary>
    /// When the MtlSingleBRDF is missing or Type changed, this rebuilds through AddToRenderer and
    /// returns at once, so EndUpdateRenderer is skipped on that path. Otherwise only a Color change
    /// is written, to the slot matching the current type and with the same slot name used when the
    /// material was added.
    /// </summary>
    public override void UpdateRenderer(VRay.VRayRenderer renderer, PluginRegister register) {
      if (!BeginUpdateRenderer(renderer, register)) return;
      var materialCoords = GetPlugin<VRay.Plugins.MtlSingleBRDF>(renderer, register, "mtlSingle");
      if (materialCoords == null || IsParamChanged(VRayMaterialPresetComponent.Inputs.Type)) {
        AddToRenderer(renderer, register);
        return;
      } else {
        if (IsParamChanged(VRayMaterialPresetComponent.Inputs.Color)) {
          var diffuse = GetPlugin<VRay.Plugins.BRDFVRayMtl>(renderer, register, "brdfMtl");
          switch (type) {
          case 0:
          case 1:
          case 2:
            diffuse.Diffuse = color.UpdateRenderer(renderer, register, this, "diffuse");
            break;
          case 3:
            diffuse.Reflect = color.UpdateRenderer(renderer, register, this, "reflect");
            break;
          case 4:
            diffuse.Refract = color.UpdateRenderer(renderer, register, this, "refract");
            break;
          }
        }
      }
      EndUpdateRenderer(renderer, register);
    }

    public override IEnumerable<object> EnumParamHashSources { get {
      yield return type;
      yield return color;
    } }

    /// <summary>
    /// Also records the components behind the colour or texture input, and skips them when color is
    /// null.
    /// </summary>
    public override void FillActiveComponents(Dictionary<Guid, HashSet<int>> componentIterations) {
      base.FillActiveComponents(componentIterations);
      color?.FillActiveComponents(componentIterations);
    }

    public override string ToString() {
      // For example "Type: 3, Color: …" for a metal preset, with the colour formatted by its own
      // ToString.
      return string.Format("Type: {0}, Color: {1}", type, color);
    }
  }

  public class VRayMaterialPresetComponent : VRayComponent {
    private VRayOptionPicker<GH_Integer> typePicker;
    public enum Inputs {
      Type,
      Color
    }

    public VRayMaterialPresetComponent()
      : base("MtlPreset", "Materials", "{DA29591E-9443-4558-AB51-10719BA107FE}",
        Resource.Material, GH_Exposure.primary) {
    }

    protected override void PostConstructor() {
      // The option order gives the type numbers 0–4 used by the goo's switch, and Generic (0) is
      // the default. GH_Component's PostConstructor registers the parameters, so the picker must
      // exist before base.PostConstructor runs RegisterInputParams.
      typePicker = new VRayOptionPicker<GH_Integer>(new string[] {
             Resource.MtlPreset_Option_Type_Generic,
             Resource.MtlPreset_Option_Type_Plastic,
             Resource.MtlPreset_Option_Type_Paint,
             Resource.MtlPreset_Option_Type_Metal,
             Resource.MtlPreset_Option_Type_Glass }, 0);
      base.PostConstructor();
    }

    public override void AppendAdditionalMenuItems(ToolStripDropDown menu) {
      base.AppendAdditionalMenuItems(menu);
      Menu_AppendItem(menu, Resource.Generic_Menu_SaveVRMat, OnSaveAsVRMat, Resource.Save);
    }

    protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager) {
      // A goo built without a component supplies the default colour, so the input default always
      // matches the constructor.
      var defaults = new VRayMaterialPresetGoo(null);
      pManager.AddParameter(typePicker, Resource.MtlPreset_Type_Name,
      Resource.MtlPreset_Type_Nickname, Resource.MtlPreset_Type_Description, GH_ParamAccess.item);
      AddAColorTexParameter(pManager, Resource.MtlPreset_Color_Name, Resource.MtlPreset_Color_Nickname,
        Resource.MtlPreset_Color_Description, GH_ParamAccess.item, defaults.color);
      base.RegisterInputParams(pManager);
    }

    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager) {
      pManager.AddGenericParameter(Resource.MtlSimple_Material_Name,
        Resource.MtlSimple_Material_Nickname, Resource.MtlSimple_Material_Description,
        GH_ParamAccess.item);
    }

    protected override void SolveInstance(IGH_DataAccess DA) {
      // Type and Color keep the goo's defaults whenever their inputs supply no data, and
      // UpdateHashMatrix records the result after it is output.
      var material = new VRayMaterialPresetGoo(this, DA.Iteration);
      DA.GetData((int)Inputs.Type, ref material.type);
      DA.GetData((int)Inputs.Color, ref material.color);
      DA.SetData(0, material);
      UpdateHashMatrix(material);
    }
  }
}
