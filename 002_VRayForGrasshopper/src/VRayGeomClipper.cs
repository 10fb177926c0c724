/*
 * Builds a V-Ray clipper object from eight Grasshopper inputs and feeds it to the renderer, which
 * cuts scene geometry with a plane or a mesh. SolveInstance fills one VRayGeomClipperGoo per
 * iteration and wraps any non-plane geometric clip input in a VRayStaticGeometryGoo that uses a
 * shared default material. AddToRenderer creates the "clipper" plugin and first adds the clip
 * mesh, material and exclusion objects it refers to. UpdateRenderer rewrites only the plugin
 * properties whose input changed. Every time the clip mesh or material is set, SetClipMeshMaterial
 * then makes the mesh node's material agree with the chosen material source.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Parameters;
using VRay;
using VRay.Plugins;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using STATIC = VRayForGrasshopper.VRayGeomClipperComponent.Inputs;


namespace VRayForGrasshopper
{
	public class VRayGeomClipperGoo : VRayGeometryGoo
	{
		/// <summary>
		/// Index from the clip-mode picker, written unchanged to InvertInside; the default of 1
		/// matches the picker's default option.
		/// </summary>
		public int clipMode;
		/// <summary>
		/// After SolveInstance this is a GH_Plane, a VRayStaticGeometryGoo wrapping other geometry,
		/// null, or some other goo; the last two give an identity transform and no clip mesh.
		/// </summary>
		public IGH_Goo clipMesh;
		public bool useObjMtl;
		public VRayMaterialGoo material;
		/// <summary>
		/// Picker index, where 0 is the first option; AddToRenderer and UpdateRenderer turn it into
		/// ExclusionMode true only when it is 0.
		/// </summary>
		public int exclusionMode;
		public List<VRayGeometryGoo> exclusionNodes;
		public bool affectLight;
		public bool onlyCamRays;

		/// <summary>
		/// RegisterInputParams also builds one of these with a null component, only to read these
		/// defaults for the boolean inputs.
		/// </summary>
		public VRayGeomClipperGoo(VRayComponent component, int iteration = 0) : base(component, iteration)
		{
			clipMode = 1;
			clipMesh = null;
			material = null;
			exclusionMode = 0;
			exclusionNodes = new List<VRayGeometryGoo>();
			useObjMtl = true;
			affectLight = true;
			onlyCamRays = false;
		}

		public override void AddToRenderer(VRayRenderer renderer, PluginRegister register)
		{
			if( !BeginAddToRenderer(renderer, register) )
				return;

			// Passing true makes the helpers below add dependencies with AddToRenderer; the update
			// path mostly passes false and uses UpdateRenderer.
			VRayClipper clipper = FetchPlugin<VRayClipper>(renderer, register, "clipper", true);
			clipper.InvertInside = clipMode;
			clipper.UseObjMtl = useObjMtl;
			clipper.Material = FetchMaterial(renderer, register, true);
			clipper.Transform = PlaneTransform;
			clipper.ClipMesh = FetchClipMesh(renderer, register, true);
			clipper.ExclusionMode = exclusionMode == 0;
			clipper.ExclusionNodes = FetchExclusionNodes(renderer, register, true);
			clipper.AffectLight = affectLight;
			clipper.OnlyCameraRays = onlyCamRays;
			// Must come after ClipMesh and Material are set, because it reads both back from the
			// plugin.
			SetClipMeshMaterial(clipper);

			EndAddToRenderer(renderer, register);
		}

		public override void UpdateRenderer(VRayRenderer renderer, PluginRegister register)
		{
			if( !BeginUpdateRenderer(renderer, register) )
				return;

			VRayClipper clipper = GetPlugin<VRayClipper>(renderer, register, "clipper", true);
			if( IsParamChanged(STATIC.ClipMode) )
			{
				clipper.InvertInside = clipMode;
			}
			// The three inputs are grouped so SetClipMeshMaterial runs once when any of them
			// changed.
			if( IsParamChanged(STATIC.Geometry, STATIC.Material, STATIC.UseObjMaterial) )
			{
				if( IsParamChanged(STATIC.Geometry) )
				{
					// The transform and the mesh are refreshed together because one input can
					// switch between a plane and a mesh.
					clipper.Transform = PlaneTransform;
					clipper.ClipMesh = FetchClipMesh(renderer, register, true);
				}
				if( IsParamChanged(STATIC.Material) )
				{
					clipper.Material = FetchMaterial(renderer, register, false);
				}
				if( IsParamChanged(STATIC.UseObjMaterial) )
				{
					clipper.UseObjMtl = useObjMtl;
				}
				SetClipMeshMaterial(clipper);
			}
			if( IsParamChanged(STATIC.AffectLight) )
			{
				clipper.AffectLight = affectLight;
			}
			if( IsParamChanged(STATIC.CamRaysOnly) )
			{
				clipper.OnlyCameraRays = onlyCamRays;
			}
			if( IsParamChanged(STATIC.ExcludeMode) )
			{
				clipper.ExclusionMode = exclusionMode == 0;
			}
			if( IsParamChanged(STATIC.Exclude) )
			{
				clipper.ExclusionNodes = FetchExclusionNodes(renderer, register, false);
			}

			EndUpdateRenderer(renderer, register);
		}

		/// <summary>
		/// Returns null for planes and unwrapped goo; SingleOrDefault throws if the owner component
		/// registered more than one Node.
		/// </summary>
		IPluginRef FetchClipMesh(VRayRenderer renderer, PluginRegister register, bool addOrUpdate)
		{
			VRayStaticGeometryGoo meshNode = clipMesh as VRayStaticGeometryGoo;
			if( meshNode == null )
				return null;

			AddOrUpdate(meshNode, renderer, register, addOrUpdate);

			return register.EnumPluginsPerComponent<Node>(meshNode.OwnerGuid, renderer).SingleOrDefault();
		}

		IPluginRef FetchMaterial(VRayRenderer renderer, PluginRegister register, bool addOrUpdate)
		{
			if( material == null )
				return null;

			AddOrUpdate(material, renderer, register, addOrUpdate);

			return material.GetPrincipalPlugin(renderer);
		}

		/// <summary>
		/// Each excluded object is added or updated before it is looked up, so its plugins exist by
		/// then; an empty list yields an empty list.
		/// </summary>
		List<object> FetchExclusionNodes(VRayRenderer renderer, PluginRegister register, bool addOrUpdate)
		{
			List<object> nodes = new List<object>();

			foreach( VRayGeometryGoo node in exclusionNodes )
			{
				AddOrUpdate(node, renderer, register, addOrUpdate);

				// Instancer and scatter objects register Instancer plugins rather than Node
				// plugins, so they are looked up by that type.
				if( node is VRayInstancerGoo || node is VRayScatterGoo )
				{
					nodes.AddRange(register.EnumPluginsPerComponent<Instancer>(node.OwnerGuid, renderer));
				}
				else
				{
					nodes.AddRange(register.EnumPluginsPerComponent<Node>(node.OwnerGuid, renderer));
				}
			}

			return nodes;
		}

		/// <summary>
		/// Objects already rendered in this register are skipped, so a dependency shared by several
		/// clippers is processed once.
		/// </summary>
		void AddOrUpdate(VRayGoo node, VRayRenderer renderer, PluginRegister register, bool addOrUpdate)
		{
			if( register.IsRendered(node) )
				return;

			if( addOrUpdate )
				node.AddToRenderer(renderer, register);
			else
				node.UpdateRenderer(renderer, register);
		}

		Transform PlaneTransform
		{
			get
			{
				// Only a plane input moves the clipper; it is converted with scale 1, and mesh
				// input keeps the identity transform.
				var planeGoo = clipMesh as GH_Plane;
				if( planeGoo == null )
					return Transform.Identity;

				return VRayGlobal.ToVRay(planeGoo.Value, 1d);
			}
		}

		/// <summary>
		/// Works only when the clip mesh is a Node; the equality checks leave the node's material
		/// alone when it already matches.
		/// </summary>
		void SetClipMeshMaterial(VRayClipper clipper)
		{
			var meshNode = clipper.ClipMesh as Node;
			if( meshNode == null )
				return;

			if( useObjMtl )
			{
				// For geometry wrapped in SolveInstance this is m_defaultMaterial; if it is null,
				// the node material is set to null.
				var objMtl = (clipMesh as VRayStaticGeometryGoo)?.material;
				var objMtlPlugin = objMtl?.GetPrincipalPlugin(clipper.GetRenderer());
				if( meshNode.Material != objMtlPlugin )
					meshNode.Material = objMtlPlugin;
			}
			else if( meshNode.Material != clipper.Material )
			{
				meshNode.Material = clipper.Material;
			}
		}

		/// <summary>
		/// The clip mesh and material are reported as active too, since this clipper uses them.
		/// </summary>
		public override void FillActiveComponents(Dictionary<Guid, HashSet<int>> componentIterations)
		{
			base.FillActiveComponents(componentIterations);

			VRayStaticGeometryGoo meshNode = clipMesh as VRayStaticGeometryGoo;
			if( meshNode != null )
			{
				meshNode.FillActiveComponents(componentIterations);
			}
			if( material != null )
			{
				material.FillActiveComponents(componentIterations);
			}
		}

		/// <summary>
		/// Taken from the clip mesh only; a plane or a missing input gives BoundingBox.Empty.
		/// </summary>
		public override Rhino.Geometry.BoundingBox BoundingBox
		{
			get {
				var meshNode = clipMesh as VRayStaticGeometryGoo;
				if( meshNode != null )
				{
					return meshNode.BoundingBox;
				}
				return Rhino.Geometry.BoundingBox.Empty;
			}
		}

		/// <summary>
		/// Every input-derived field is yielded here, so a change to any of them changes the values
		/// produced.
		/// </summary>
		public override IEnumerable<object> EnumParamHashSources
		{
			get {
				yield return this.clipMode;
				yield return this.clipMesh;
				yield return this.useObjMtl;
				yield return this.material;
				yield return this.exclusionMode;
				yield return this.exclusionNodes;
				yield return this.affectLight;
				yield return this.onlyCamRays;
			}
		}
	}

	public class VRayGeomClipperComponent : VRayComponent
	{
		/// <summary>
		/// The order must match the order of the AddParameter calls in RegisterInputParams, because
		/// the values are cast to input indices.
		/// </summary>
		public enum Inputs
		{
			ClipMode,
			Geometry,
			UseObjMaterial,
			Material,
			ExcludeMode,
			Exclude,
			AffectLight,
			CamRaysOnly,
		}

		private VRayOptionPicker<GH_Integer> clipModePicker;
		private VRayOptionPicker<GH_Integer> excludeModePicker;

		/// <summary>
		/// Static, so all clipper components share the one material created by the first
		/// constructor.
		/// </summary>
		private static VRayMaterialSimpleGoo m_defaultMaterial;

		public VRayGeomClipperComponent()
			: base("Clipper", "Geometry", "0992854D-09AC-453C-AE97-D94EFA08A20F", Resource.Clipper, GH_Exposure.secondary)
		{
			if( m_defaultMaterial == null )
			{
				m_defaultMaterial = new VRayMaterialSimpleGoo(this);
				m_defaultMaterial.UseAsDefault(true);
			}
		}

		protected override void PostConstructor()
		{
			// The second argument is the default index: subtract for the clip mode and exclude for
			// the exclusion mode, matching the goo defaults.
			clipModePicker = new VRayOptionPicker<GH_Integer>(new string[] { Resource.Clipper_Option_Mode_Intersect, Resource.Clipper_Option_Mode_Subtract }, 1);
			excludeModePicker = new VRayOptionPicker<GH_Integer>(new string[] { Resource.Clipper_Option_Exclude_Exclude, Resource.Clipper_Option_Exclude_Include }, 0);

			base.PostConstructor();
		}

		protected override void RegisterInputParams(GH_InputParamManager pManager)
		{
			VRayGeomClipperGoo defaults = new VRayGeomClipperGoo(null);
			pManager.AddParameter(clipModePicker, Resource.Clipper_ClipMode_Name, Resource.Clipper_ClipMode_Nickname, Resource.Clipper_ClipMode_Description, GH_ParamAccess.item);
			pManager.AddGenericParameter(Resource.Clipper_Geo_Name, Resource.Clipper_Geo_Nickname, Resource.Clipper_Geo_Description, GH_ParamAccess.item);
			pManager.AddBooleanParameter(Resource.Clipper_UseObjMtl_Name, Resource.Clipper_UseObjMtl_Nickname, Resource.Clipper_UseObjMtl_Description, GH_ParamAccess.item, defaults.useObjMtl);
			pManager.AddGenericParameter(Resource.Clipper_Material_Name, Resource.Clipper_Material_Nickname, Resource.Clipper_Material_Description, GH_ParamAccess.item);
			pManager.AddParameter(excludeModePicker, Resource.Clipper_ExclMode_Name, Resource.Clipper_ExclMode_Nickname, Resource.Clipper_ExclMode_Description, GH_ParamAccess.item);
			pManager.AddGenericParameter(Resource.Clipper_Exclude_Name, Resource.Clipper_Exclude_Nickname, Resource.Clipper_Exclude_Description, GH_ParamAccess.list);
			pManager.AddBooleanParameter(Resource.Clipper_AffectLight_Name, Resource.Clipper_AffectLight_Nickname, Resource.Clipper_AffectLight_Description, GH_ParamAccess.item, defaults.affectLight);
			pManager.AddBooleanParameter(Resource.Clipper_CamRaysOnly_Name, Resource.Clipper_CamRaysOnly_Nickname, Resource.Clipper_CamRaysOnly_Description, GH_ParamAccess.item, defaults.onlyCamRays);
			base.RegisterInputParams(pManager);
		}

		protected override void RegisterOutputParams(GH_OutputParamManager pManager)
		{
			pManager.AddGenericParameter(Resource.Clipper_VGeo_Name, Resource.Clipper_VGeo_Nickname, Resource.Clipper_VGeo_Description, GH_ParamAccess.item);
		}

		protected override void SolveInstance(IGH_DataAccess DA)
		{
			VRayGeomClipperGoo clipper = new VRayGeomClipperGoo(this, DA.Iteration);
			MaterialConverter materialConverter = new MaterialConverter();

			DA.GetData((int)STATIC.ClipMode, ref clipper.clipMode);
			DA.GetData((int)STATIC.Geometry, ref clipper.clipMesh);
			DA.GetData((int)STATIC.UseObjMaterial, ref clipper.useObjMtl);
			// The material input is read into a MaterialConverter and converted after all other
			// inputs are read.
			DA.GetData((int)STATIC.Material, ref materialConverter);
			DA.GetData((int)STATIC.ExcludeMode, ref clipper.exclusionMode);
			DA.GetDataList((int)STATIC.Exclude, clipper.exclusionNodes);
			DA.GetData((int)STATIC.AffectLight, ref clipper.affectLight);
			DA.GetData((int)STATIC.CamRaysOnly, ref clipper.onlyCamRays);

			clipper.material = materialConverter.Convert(this, DA.Iteration);

			// to facilitate mesh conversion, convert static geometry to VRayStaticGeometryGoo
			bool isMesh = clipper.clipMesh is IGH_GeometricGoo && !(clipper.clipMesh is GH_Plane);
			// Planes are left as GH_Plane so PlaneTransform can use them; other geometric goo
			// becomes a mesh node.
			if( isMesh )
			{
				var meshNode = new VRayStaticGeometryGoo(this, DA.Iteration);
				meshNode.UseAsDefault(true);
				meshNode.geometry = clipper.clipMesh as IGH_GeometricGoo;
				// The wrapped mesh gets the shared default material, which SetClipMeshMaterial
				// applies when useObjMtl is true.
				meshNode.material = m_defaultMaterial;
				clipper.clipMesh = meshNode;
			}

			// The single output at index 0 carries the goo that the renderer later adds or
			// updates.
			DA.SetData(0, clipper);
			UpdateHashMatrix(clipper);
		}
	}
}
