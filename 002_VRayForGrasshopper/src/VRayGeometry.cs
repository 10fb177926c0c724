/*
 * Turns a Grasshopper shape, a material and a visibility flag into V-Ray plugins: a Node, a
 * GeomStaticMesh named "mesh" and, when the material carries displacement, a GeomDisplacedMesh
 * named "disp" that wraps that mesh. The component builds one goo per solve iteration and stamps
 * it with the meshing quality chosen in its menu. The goo then meshes its shape through
 * GeomMeshData.FromGHGeometry, copies the result into the mesh plugin with FillGeomStaticMesh and
 * hangs the plugins off the Node. The Export menu replays the current output goos into a scratch
 * renderer and writes either a scene file or one combined proxy mesh. The chosen quality is saved
 * under the "quality" key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Render;
using VRay;
using VRay.Plugins;
using static VRayForGrasshopper.VRayGlobal;
using Color = VRay.Color;
using System.Drawing;
using System.Windows.Forms;
using Rhino;

namespace VRayForGrasshopper
{
	/// <summary>
	/// Render-side value for one solve iteration. It is filled by
	/// VRayStaticGeometryComponent.SolveInstance and later pushed into a renderer either in full by
	/// AddToRenderer or in part by UpdateRenderer.
	/// </summary>
	public class VRayStaticGeometryGoo : VRayGeometryGoo, IScatterAreaModifier, IScatterModel
	{
		public IGH_GeometricGoo geometry;
		public VRayMaterialGoo material;
		public bool visible;
		/// <summary>
		/// Copied from the component menu at solve time; it controls how surfaces, breps and SubDs
		/// are tessellated.
		/// </summary>
		public VRayStaticGeometryComponent.MeshingQuality meshingQuality;

		public VRayStaticGeometryGoo(VRayComponent component, int iteration = 0)
			: base(component, iteration)
		{
			geometry = null;
			material = null;
			visible = true;

			meshingQuality = VRayStaticGeometryComponent.MeshingQuality.Low;
		}

		public override void AddToRenderer(VRayRenderer renderer, PluginRegister register)
		{
			if (!BeginAddToRenderer(renderer, register))
				return;

			// The material is added first so that its principal plugin, and any displacement
			// settings plugin it names, exist before the node links to them.
			material.AddToRenderer(renderer, register);

			Node node = FetchPlugin<Node>(renderer, register, "node");

			node.Material = (IPluginRef)material.GetPrincipalPlugin(renderer);
			// CreateGeomStaticMesh returns null for geometry that meshes to no vertices, and
			// WrapInDisplacement passes that null on, so the node can end up with no geometry.
			node.Geometry = WrapInDisplacement(CreateGeomStaticMesh(renderer, register), renderer, register);
			node.Visible = visible;
			// Identity transform, because the mesh vertices are copied in the shape's own
			// coordinates with no placement applied.
			node.Transform = new VRay.Transform(1.0f);

			EndAddToRenderer(renderer, register);
		}

		public override void UpdateRenderer(VRayRenderer renderer, PluginRegister register)
		{
			if (!BeginUpdateRenderer(renderer, register))
				return;

			Node node = GetPlugin<Node>(renderer, register, "node");
			// With no node registered yet, an update becomes a full add.
			if (node == null) { AddToRenderer(renderer, register); return; }
			// Restores the node's link to the registered "mesh" plugin if the geometry reference
			// was lost.
			if (node.Geometry == null) node.Geometry = GetPlugin<GeomStaticMesh>(renderer, register, "mesh");

			if (IsParamChanged(VRayStaticGeometryComponent.Inputs.Material))
			{
				material.UpdateRenderer(renderer, register);
				node.Material = (IPluginRef)material.GetPrincipalPlugin(renderer);

				// Material changed but the shape did not, so the mesh is not rebuilt. An existing
				// displacement wrapper is peeled back to its inner mesh, which is then rewrapped
				// to match the new material. A plain mesh is wrapped directly.
				if (!IsParamChanged(VRayStaticGeometryComponent.Inputs.Geometry))
				{
					// Just the type of displacement changed, wrap mesh in another geometry
					IPluginRef mesh = node.Geometry;
					GeomDisplacedMesh disp = node.Geometry as GeomDisplacedMesh;
					if (disp is GeomDisplacedMesh)
					{
						if (disp.Mesh == null) disp.Mesh = GetPlugin<GeomStaticMesh>(renderer, register, "mesh");
						mesh = disp.Mesh;
					}

					node.Geometry = WrapInDisplacement(mesh, renderer, register);
				}
			}

			if (IsParamChanged(VRayStaticGeometryComponent.Inputs.Geometry))
			{
				Plugin mesh = GetPlugin<GeomStaticMesh>(renderer, register, "mesh");
				// In interactive mode the old mesh plugin is unregistered before a new one is
				// fetched under the same "mesh" name.
				if (mesh != null && renderer.IsInteractive())
					register.Unregister(OwnerGuid, new string[] { (mesh as Plugin).GetName() }, renderer);

				node.Geometry = WrapInDisplacement(CreateGeomStaticMesh(renderer, register), renderer, register);
			}

			if (IsParamChanged(VRayStaticGeometryComponent.Inputs.Visible))
				node.Visible = visible;

			EndUpdateRenderer(renderer, register);
		}

		public void UpdateProxy(VRayRenderer renderer, PluginRegister register)
		{
			GeomStaticMesh mesh = CreateGeomStaticMesh(renderer, register);
			if (mesh == null) return;

			// Position of the mesh plugin's name among all plugins of this component. It is used
			// as the material ID for every face of the proxy.
			int matIndex = register.EnumPerComponent(OwnerGuid).ToList().IndexOf((mesh as Plugin).GetName());

			// Faces holds three vertex indices per triangle, so 12 indices give 4 triangles, each
			// tagged with matIndex.
			mesh.FaceMtlIDs = Enumerable.Repeat(matIndex, mesh.Faces.Count / 3).ToArray();
			// Normals are stored one per vertex in vertex order, so the face vertex indices also
			// index the normals.
			mesh.FaceNormals = mesh.Faces;
		}

		private GeomStaticMesh CreateGeomStaticMesh(VRayRenderer renderer, PluginRegister register)
		{
			GeomMeshData geomData = GeomMeshData.FromGHGeometry(geometry, meshingQuality);
			// Shapes that cannot be meshed, and null shapes, give empty data, which ends here as a
			// null mesh.
			if (!geomData.Vertices.Any())
				return null;

			return geomData.FillGeomStaticMesh(FetchPlugin<GeomStaticMesh>(renderer, register, "mesh"));
		}

		private Plugin WrapInDisplacement(IPluginRef mesh, VRayRenderer renderer, PluginRegister register)
		{
			// A non-null name means the material is a displacement material and names a
			// GeomDisplacedMesh settings plugin in the renderer.
			string displacementPluginName = (material as VRayDispMaterialGoo)?.DisplacementPluginName;
			if (displacementPluginName == null)
			{
				// Plain old rgeometry, delete possible old displacement geometry
				foreach (string oldDispName in register.EnumPerComponent(OwnerGuid, m_iteration).Where(p => p.StartsWith("disp")).ToArray())
					register.Unregister(OwnerGuid, new string[] { oldDispName }, renderer);

				// Without displacement the bare mesh plugin is used, or null if no mesh was built.
				return mesh?.Plugin;
			}

			// Wrap mesh in displacement geometry
			if (mesh == null) return null;

			// The "disp" plugin is fetched for this goo, which lets it be found and unregistered
			// later by the "disp" prefix check above.
			GeomDisplacedMesh disp = FetchPlugin<GeomDisplacedMesh>(renderer, register, "disp");

			// Copy all params from settings plugin
			GeomDisplacedMesh dispSettings = renderer.GetPlugin<GeomDisplacedMesh>(displacementPluginName);
			foreach(string propName in renderer.GetPluginMeta("GeomDisplacedMesh").PropertyNames)
			{
				VRayParameterType type = dispSettings.GetPropertyRuntimeMeta(propName).Type;
				int typeCode = (int)type;
				// Parameters whose runtime type code lies in 1000–1005 or equals 10000 are not
				// copied. All others are copied by value from the settings plugin.
				if ((typeCode < 1000 || typeCode > 1005) && typeCode != 10000)
					disp.SetValue(propName, dispSettings.GetValue(propName));
			}

			// Set after the copy loop, so any mesh value copied from the settings plugin is
			// replaced by this goo's own mesh.
			disp.Mesh = mesh.Plugin;
			return disp;
		}

		public override BoundingBox BoundingBox
		{
			get
			{
				if (geometry == null)
					return base.BoundingBox;

				// Falls back to the base box only when no shape is set.
				return geometry.Boundingbox;
			}
		}

		public override PreviewCache UpdatePreviewCache()
		{
			// The cache is built only for shapes that can draw their own preview. Others return
			// null.
			if (!(geometry is IGH_PreviewData))
				return null;

			return new PreviewCache
			{
				boundingBox = geometry.Boundingbox
			};
		}

		public override void DrawViewportWires(GH_PreviewWireArgs args)
		{
			IGH_PreviewData preview = geometry as IGH_PreviewData;
			preview?.DrawViewportWires(args);
		}

		public override void DrawViewportMeshes(GH_PreviewMeshArgs args)
		{
			IGH_PreviewData preview = geometry as IGH_PreviewData;
			preview?.DrawViewportMeshes(args);
		}

		public override void FillActiveComponents(Dictionary<Guid, HashSet<int>> componentIterations)
		{
			base.FillActiveComponents(componentIterations);

			// A nested V-Ray goo used as the shape also reports its own components, so those stay
			// active.
			if (geometry is VRayGeometryGoo geomVray)
				geomVray.FillActiveComponents(componentIterations);

			material.FillActiveComponents(componentIterations);
		}

		public IEnumerable<Node> EnumScatterModifierObjects(VRayRenderer renderer, PluginRegister register)
		{
			// Scatter tools see every Node this component registered for this iteration.
			return register.EnumPluginsPerComponent<Node>(OwnerGuid, m_iteration, renderer);
		}

		public virtual IEnumerable<Plugin> EnumScatterObjects(VRayRenderer renderer, PluginRegister register)
		{
			return EnumScatterModifierObjects(renderer, register);
		}

		public override IEnumerable<Object> EnumParamHashSources
		{
			get
			{
				// Meshing quality is hashed together with the shape, so changing the menu quality
				// changes the first hash just as a new shape would. The three yields follow the
				// order of the Inputs enum.
				yield return VRayGlobal.GetHashCodeFromObjects(geometry, meshingQuality);
				yield return material;
				yield return visible;
			}
		}
	}

	public class VRayStaticGeometryComponent : VRayComponent
	{
		/// <summary>
		/// Static, so it is shared by every instance. The first component constructed creates it,
		/// and any solve without a usable material falls back to it.
		/// </summary>
		private static VRayMaterialSimpleGoo m_defaultMaterial;
		private MeshingQuality m_meshingQuality;

		/// <summary>
		/// The enum values are also the input parameter indices used by DA.GetData in
		/// SolveInstance, so their order must match the order of registration.
		/// </summary>
		public enum Inputs
		{
			Geometry,
			Material,
			Visible,
		}

		// Menu options
		public enum MeshingQuality
		{
			Low,
			Medium,
			High,
			RhinoDefault,
		}

		public VRayStaticGeometryComponent()
			: base("VRayGeometry", "Geometry", "CE60A7D7-6561-450F-9218-A266005D230B", Resource.Geometry, GH_Exposure.primary)
		{
			if (m_defaultMaterial == null)
			{
				m_defaultMaterial = new VRayMaterialSimpleGoo(this);
				m_defaultMaterial.UseAsDefault();
			}

			m_meshingQuality = MeshingQuality.Low;
		}

		protected override void RegisterInputParams(GH_InputParamManager pManager)
		{
			// A throwaway goo with no component, used only to read the default visibility (true)
			// for the Visible input.
			VRayStaticGeometryGoo defaults = new VRayStaticGeometryGoo(null);

			pManager.AddGenericParameter(Resource.VRayGeometry_GeoIn_Name, Resource.VRayGeometry_GeoIn_Nickname, Resource.VRayGeometry_GeoIn_Description, GH_ParamAccess.item);
			pManager.AddGenericParameter(Resource.VRayGeometry_MtlIn_Name, Resource.VRayGeometry_MtlIn_Nickname, Resource.VRayGeometry_MtlIn_Description, GH_ParamAccess.item);
			pManager.AddBooleanParameter(Resource.VRayGeometry_Visible_Name, Resource.VRayGeometry_Visible_Nickname, Resource.VRayGeometry_Visible_Description, GH_ParamAccess.item, defaults.visible);

			base.RegisterInputParams(pManager);
		}

		protected override void RegisterOutputParams(GH_OutputParamManager pManager)
		{
			pManager.AddGenericParameter(Resource.VRayGeometry_VGeometry_Name, Resource.VRayGeometry_VGeometry_Nickname, Resource.VRayGeometry_VGeometry_Description, GH_ParamAccess.item);
		}

		public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
		{
			base.AppendAdditionalMenuItems(menu);

			IGH_Param outputParam = Params.Output[0];

			// Meshing quality
			ToolStripMenuItem qualityItem = Menu_AppendItem(menu, "Meshing Quality");
			qualityItem.ToolTipText = "Meshing quality for breps and surfices";
			Menu_AppendItem(qualityItem.DropDown, "&Low", OnMeshingQuality, true, m_meshingQuality == MeshingQuality.Low).Tag = MeshingQuality.Low;
			Menu_AppendItem(qualityItem.DropDown, "&Medium", OnMeshingQuality, true, m_meshingQuality == MeshingQuality.Medium).Tag = MeshingQuality.Medium;
			Menu_AppendItem(qualityItem.DropDown, "&High", OnMeshingQuality, true, m_meshingQuality == MeshingQuality.High).Tag = MeshingQuality.High;
			Menu_AppendItem(qualityItem.DropDown, "&Rhino Document", OnMeshingQuality, true, m_meshingQuality == MeshingQuality.RhinoDefault).Tag = MeshingQuality.RhinoDefault;

			// Export is offered only while the output holds data. OnExport checks this again
			// because the data may have changed since the menu was built.
			Menu_AppendItem(menu, "&Export...", OnExport, Resource.Geometry_Export, outputParam != null && outputParam.VolatileDataCount > 0);
		}

		private void OnExport(object sender, EventArgs ea)
		{
			IGH_Param outputParam = Params.Output[0];
			if (outputParam == null || outputParam.VolatileDataCount == 0)
				return;

			// Ask for output file
			SaveFileDialog saveDialog = new SaveFileDialog()
			{
				AddExtension = true,
				Filter = Resource.FileTypeFilter_AllProxies,
				FilterIndex = 1,
				Title = "Choose output file",
			};

			bool confirmed = saveDialog.ShowDialog() == DialogResult.OK;
			string outputFile = saveDialog.FileName;
			saveDialog.Dispose();
			if (!confirmed)
				return;

			// Prepare renderer
			ExportTypes exportType = ExportType(outputFile);
			// A file extension that ExportType does not recognise ends the export silently.
			if (exportType == ExportTypes.None)
				return;

			Message = Resource.Generic_Message_Exporting;

			VRayRenderer renderer = GetVolatileRenderer();
			// The scratch renderer is cleared before and after, so the file contains only this
			// component's objects.
			renderer.ClearScene();

			// Add objects
			PluginRegister register = new PluginRegister();
			foreach (IGH_Goo goo in outputParam.VolatileData.AllData(true))
			{
				// Output items that do not cast to a static geometry goo are skipped.
				if (goo.CastTo(out VRayStaticGeometryGoo staticGoo) && staticGoo != null)
				{
					switch (exportType)
					{
						case ExportTypes.VRScene: staticGoo.AddToRenderer(renderer, register); break;
						// Proxy export needs only the mesh plugins with their face material IDs,
						// not nodes or materials.
						case ExportTypes.VRMesh: staticGoo.UpdateProxy(renderer, register); break;
					}
				}
			}

			// Export
			switch (exportType)
			{
				case ExportTypes.VRScene: renderer.Export(outputFile, ExportSettings(false)); break;
				// Every GeomStaticMesh in the scratch renderer is merged into one proxy file.
				case ExportTypes.VRMesh: Proxy.CreateCombinedMeshFile(renderer.GetPlugins<GeomStaticMesh>(), null, CreateParams(outputFile)); break;
			}

			renderer.ClearScene();
			Message = "";
		}

		private void OnMeshingQuality(object sender, EventArgs ea)
		{
			// Each menu item's Tag holds its MeshingQuality value. ExpireSolution reruns the solve
			// so the new quality reaches the output goos.
			m_meshingQuality = (MeshingQuality)(sender as ToolStripItem).Tag;

			ExpireSolution(true);
		}

		protected override void SolveInstance(IGH_DataAccess DA)
		{
			// Fetch parameters
			VRayStaticGeometryGoo geometry = new VRayStaticGeometryGoo(this, DA.Iteration);

			MaterialConverter mtlConv = new MaterialConverter();

			// The goo's fields are filled directly. Visible keeps its default of true when no
			// value arrives.
			DA.GetData((int)Inputs.Geometry, ref geometry.geometry);
			DA.GetData((int)Inputs.Material, ref mtlConv);
			DA.GetData((int)Inputs.Visible, ref geometry.visible);

			// If the material input does not convert to a material, the shared default material is
			// used.
			geometry.material = mtlConv.Convert(this, DA.Iteration) ?? m_defaultMaterial;

			geometry.meshingQuality = m_meshingQuality;

			// Output
			DA.SetData(0, geometry);

			// Records this iteration's parameter hashes, which UpdateRenderer later checks through
			// IsParamChanged.
			UpdateHashMatrix(geometry);
		}

		// Custom serialization
		public override bool Write(GH_IO.Serialization.GH_IWriter writer)
		{
			base.Write(writer);
			writer.SetInt32("quality", (int)m_meshingQuality);
			return true;
		}
		public override bool Read(GH_IO.Serialization.GH_IReader reader)
		{
			// Seeded with the current value, so a file without a "quality" entry keeps the
			// existing quality.
			int meshingQuality = (int)m_meshingQuality;
			base.Read(reader);
			if(reader.TryGetInt32("quality", ref meshingQuality))
				m_meshingQuality = (MeshingQuality)meshingQuality;

			return true;
		}

		protected override bool ShallExpirePreview()
		{
			// Only the shape and visibility affect the viewport preview, which draws the raw
			// shape, so material changes leave the preview in place.
			return ChangedInputs.HasAny(Inputs.Geometry, Inputs.Visible);
		}
	}

	/// <summary>
	/// Flat mesh arrays in the layout GeomStaticMesh expects. Vertices and Normals hold one entry
	/// per vertex across all sub-meshes, and Faces holds three global vertex indices per triangle.
	/// </summary>
	public class GeomMeshData
	{
		public IList<Vector> Vertices { get; set; } = new List<Vector>();
		public IList<int> Faces { get; set; } = new List<int>();
		public IList<object> MapChannels { get; set; } = new List<object>();
		public IList<string> MapChannelsNames { get; set; } = new List<string>();
		public IList<Vector> Normals { get; set; } = new List<Vector>();

		public static GeomMeshData FromGHGeometry(IGH_GeometricGoo geometry, VRayStaticGeometryComponent.MeshingQuality meshingQuality = VRayStaticGeometryComponent.MeshingQuality.Low)
		{
			if (geometry == null)
				return new GeomMeshData();

			RhinoDoc activeDoc = RhinoDoc.ActiveDoc;
			MeshingParameters meshingParams;
			int approxCurveSegments;
			switch (meshingQuality)
			{
				case VRayStaticGeometryComponent.MeshingQuality.RhinoDefault:
					// Uses the active Rhino document's meshing settings, or the library defaults
					// when no document is open.
					meshingParams = activeDoc != null ? activeDoc.GetCurrentMeshingParameters() : MeshingParameters.Default;
					// The approxCurveSegments value is used only when converting a SubD.
					approxCurveSegments = 4;
					break;

				case VRayStaticGeometryComponent.MeshingQuality.High:
					meshingParams = MeshingParameters.QualityRenderMesh;
					approxCurveSegments = 6;
					break;

				case VRayStaticGeometryComponent.MeshingQuality.Medium:
					meshingParams = MeshingParameters.DefaultAnalysisMesh;
					approxCurveSegments = 4;
					break;

				default:
					meshingParams = MeshingParameters.Default;
					approxCurveSegments = 3;
					break;
			}

			Mesh[] geomMeshes = null;
			int[] textureChannels = null;
			// A shape that refers to a Rhino document object uses that object's render mesh and
			// texture channels in preference to converting the shape itself.
			RhinoObject ro = activeDoc?.Objects.FindId(geometry.ReferenceID);
			if (ro != null)
			{
				// RH-58252 Make sure renderMesh is not null or empty.
				geomMeshes = ro.GetMeshes(MeshType.Render);
				if (geomMeshes == null || geomMeshes.Length == 0)
				{
					// Try to create a render mesh for this object
					if (ro.CreateMeshes(MeshType.Render, meshingParams, false) > 0)
						geomMeshes = ro.GetMeshes(MeshType.Render);
				}

				textureChannels = ro.GetTextureChannels();
				// An empty channel list is treated as no channels, so the single default UV
				// channel is used below.
				if (textureChannels != null && textureChannels.Length == 0)
					textureChannels = null;
			}

			if (geomMeshes == null || geomMeshes.Length == 0)
			{
				// Convert geometry to mesh
				if (geometry is GH_Mesh mesh)
					geomMeshes = new Mesh[] { mesh.Value };

				else if (geometry is GH_Surface surf)
					geomMeshes = Mesh.CreateFromBrep(surf.Value, meshingParams);

				else if (geometry is GH_Brep brep)
					geomMeshes = Mesh.CreateFromBrep(brep.Value, meshingParams);

				else if (geometry is GH_Box cube)
					geomMeshes = new Mesh[] { Mesh.CreateFromBox(cube.Value, 1, 1, 1) };

				else if (geometry is GH_SubD subd)
					geomMeshes = new Mesh[] { Mesh.CreateFromSubD(subd.Value, approxCurveSegments) };
				
				// Shape types outside mesh, surface, brep, box and SubD yield empty data.
				if (geomMeshes == null || geomMeshes.Length == 0)
					return new GeomMeshData();
			}

			Rhino.Geometry.Transform cachedTextureCoordinatesFromId = new Rhino.Geometry.Transform(1.0);

			List<int> mtlIDs = new List<int>();
			List<Vector> vertices = new List<Vector>();
			List<Vector> normals = new List<Vector>();
			Dictionary< int, List<Vector> > texCoords = new Dictionary<int, List<Vector>>();

			foreach (Mesh sourceMesh in geomMeshes)
			{
				if (sourceMesh == null)
					continue;

				Mesh geomMesh = sourceMesh.DuplicateMesh();

				// Meshes without vertex colours are compacted, and meshes with colours are left as
				// they are.
				if (geomMesh.VertexColors.Count == 0)
					geomMesh.Compact();

				List<Vector> geomCoords = null;
				// Splitting quads ensures that every face yields exactly the three indices A, B
				// and C read below.
				geomMesh.Faces.ConvertQuadsToTriangles();

				if (textureChannels == null)
				{
					// Faster path, use the first/standard texture coordinates
					if (geomMesh.TextureCoordinates.Count == 0)
					{
						// No texture, project simple box mapping
						Interval iv = new Interval(-1.0, 1.0);
						// A mesh without UVs gets box-mapped coordinates over −1..1 on the world
						// XY plane.
						geomMesh.SetTextureCoordinates(TextureMapping.CreateBoxMapping(Plane.WorldXY, iv, iv, iv, true), cachedTextureCoordinatesFromId, false);
					}

					// Not sure it's possible not to have texture coordinates, even after SetTextureCoordinates call but just to be sure
					if (!texCoords.TryGetValue(1, out geomCoords))
						texCoords[1] = geomCoords = new List<Vector>();

					for (int i = 0; i < geomMesh.TextureCoordinates.Count; ++i)
					{
						Point2f frUV = geomMesh.TextureCoordinates[i];
						Vector uvw = new Vector(frUV.X, frUV.Y, 0.0f);
						geomCoords.Add(uvw);
					}
				}
				else
				{
					foreach (int texChannel in textureChannels)
					{
						if (!texCoords.TryGetValue(texChannel, out geomCoords))
							texCoords[texChannel] = geomCoords = new List<Vector>();

						// This is only faster, if the source mesh has many faces, and uses only few texture mappings
						TextureMapping tm = ro.GetTextureMapping(texChannel);
						// This branch runs only when textureChannels is non-null, which happens
						// only when the Rhino object was found, so ro is set here.
						geomMesh.SetCachedTextureCoordinates(tm, ref cachedTextureCoordinatesFromId);
						Point3d[] reordedTexCoords = geomMesh.GetCachedTextureCoordinates(tm.Id);

						for (int i = 0; i < reordedTexCoords.Length; ++i)
						{
							Point3d tmp = reordedTexCoords[i];
							geomCoords.Add(new Vector(tmp.X, tmp.Y, tmp.Z));
						}
					}
				}

				// The vertex colour channel is always created. It is dropped later if no sub-mesh
				// added any colours.
				if (!texCoords.TryGetValue(0, out geomCoords))
					texCoords[0] = geomCoords = new List<Vector>();

				for (int j = 0; j < geomMesh.VertexColors.Count; ++j)
				{
					System.Drawing.Color srColor = geomMesh.VertexColors[j];
					Color frColor = (Color)srColor.ToVRay();
					geomCoords.Add(new Vector(frColor.R, frColor.G, frColor.B));
				}

				// Offset that turns this sub-mesh's local indices into indices into the combined
				// vertex list.
				int vertexOffset = vertices.Count;
				for (int j = 0; j < geomMesh.Vertices.Count; ++j)
				{
					Point3f rtPt = geomMesh.Vertices[j];
					Vector vtPt = new Vector(rtPt.X, rtPt.Y, rtPt.Z);
					vertices.Add(vtPt);
				}

				// Faces and normals
				for (int j = 0; j < geomMesh.Faces.Count; ++j)
				{
					MeshFace rtFace = geomMesh.Faces[j];
					// For example, with 8 vertices already added from an earlier sub-mesh, local
					// index 0 becomes 8.
					int mtIDA = rtFace.A + vertexOffset;
					int mtIDB = rtFace.B + vertexOffset;
					int mtIDC = rtFace.C + vertexOffset;
					mtlIDs.Add(mtIDA);
					mtlIDs.Add(mtIDB);
					mtlIDs.Add(mtIDC);
				}

				// Just compute flat normals
				geomMesh.Normals.ComputeNormals();
				// One normal per vertex is appended, which keeps normal indices aligned with
				// vertex indices.
				for (int j = 0; j < geomMesh.Normals.Count; ++j)
				{
					Vector3f rtNorm = geomMesh.Normals[j];
					Vector vtNorm = new Vector(rtNorm.X, rtNorm.Y, rtNorm.Z);
					normals.Add(vtNorm);
				}
			}

			List<object> mapChannels = new List<object>();
			List<string> mapChNames = new List<string>();
			foreach (var kv in texCoords)
			{
				if (kv.Value.Count == 0)
					continue;

				// Channel 0 is named as vertex colour, the single default UV set as "texture", and
				// document channels as "channel_" plus the channel ID.
				if (kv.Key == 0) // Vertex color
					mapChNames.Add("vertex_color");
				else if (textureChannels == null)
					mapChNames.Add("texture");
				else
					mapChNames.Add("channel_" + kv.Key);

				// Each channel entry is [ID, coordinates, faces]. The geometry face list is reused
				// as the UV face list, relying on one coordinate per vertex in vertex order.
				mapChannels.Add(new List<object> { kv.Key, kv.Value, mtlIDs });
			}

			return new GeomMeshData
			{
				Vertices = vertices,
				Faces = mtlIDs,
				MapChannels = mapChannels,
				MapChannelsNames = mapChNames,
				Normals = normals
			};
		}

		// Update VRay object
		public GeomStaticMesh FillGeomStaticMesh(GeomStaticMesh staticMesh)
		{
			if (staticMesh == null)
				return null;

			staticMesh.WeldThreshold = 0.000001f;
			// Faces counts indices, so 900000 indices equal 300000 triangles. A mesh with 300001
			// triangles has 900003 indices and is marked dynamic.
			staticMesh.DynamicGeometry = (Faces.Count > 900000) ? 1 : 0;
			staticMesh.Vertices = Vertices;
			staticMesh.Faces = Faces;
			staticMesh.MapChannels = MapChannels;
			staticMesh.MapChannelsNames = MapChannelsNames;

			// Normals are assigned only when some were collected.
			if (Normals.Count > 0)
				staticMesh.Normals = Normals;

			return staticMesh;
		}

		// Get the texture map channel with lowest ID. To be used with some VFB controls which will get the correct map channel
		public IList<Vector> FirstTextureMapChannel
		{
			get
			{
				int lowestChanID = int.MaxValue;
				IList<Vector> firstMapChannel = new List<Vector>();
				foreach (object mapChanObj in MapChannels)
				{
					if (mapChanObj is IList<object> mapChan)
					{
						object chID = mapChan[0];
						// Channel 0 holds vertex colours and is skipped, and the smallest positive
						// ID wins. For channels 0, 3 and 1 the result is channel 1. With no
						// texture channel the result is an empty list.
						if (chID is int && (int)chID > 0 && (int)chID < lowestChanID)
						{
							// Found texture map channel
							if (mapChan[1] is IList<Vector> Vvalues && Vvalues != null)
							{
								firstMapChannel = Vvalues;
								lowestChanID = (int)chID;
							}
						}
					}
				}

				return firstMapChannel;
			}
		}
	}
}
