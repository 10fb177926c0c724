/*
 * Exports a scene to a file chosen with a save-file picker, and picks the writer from the file's
 * export type. SolveInstance only records hashes of its inputs in hashMatrix. The export itself
 * runs in AfterSolveInstance when auto export is on, or from the context menu. Both paths read the
 * scene straight from the first input's volatile data and look up the renderer component that owns
 * it. That component writes the file, and its return value is kept in lastExported for the Open
 * item. The auto export flag is saved and restored with the document.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using Grasshopper.Kernel;

using GH_IO.Serialization;

using Rhino;

namespace VRayForGrasshopper {
	public class VRayExporterComponent : VRayComponent {
		/// <summary>
		/// These values index both the inputs and hashMatrix, so their order must match the
		/// registration order in RegisterInputParams.
		/// </summary>
		public enum Inputs {
			Scene,
			OutputFile
		}

		VRayDefaultFilePicker fileNamePicker;

		public VRayExporterComponent() :
			base (
				"VRayExporter", "Render",
				"{203846F0-2859-44DC-BBEF-4D16620A485E}",
				Resource.Export,
				GH_Exposure.primary
			)
		{ }

		/// <summary>
		/// Creates the output file picker parameter.
		/// </summary>
		protected override void PostConstructor () {
			// Must be assigned before base.PostConstructor, because that call leads to
			// RegisterInputParams, which adds this picker as the second input.
			fileNamePicker = new VRayDefaultFilePicker (FilePickerType.Save, Resource.FileTypeFilter_AllProxies, false);

			base.PostConstructor ();
		}

		/// <summary>
		/// Registers all the input parameters for this component.
		/// </summary>
		protected override void RegisterInputParams (GH_InputParamManager pManager) {
			pManager.AddGenericParameter (Resource.VRayExporter_Scene_Name,    Resource.VRayExporter_Scene_Nickname,    Resource.VRayExporter_Scene_Description,    GH_ParamAccess.item);
			pManager.AddParameter        (fileNamePicker, Resource.VRayExporter_File_Name, Resource.VRayExporter_File_Nickname, Resource.VRayExporter_File_Description, GH_ParamAccess.item);
			
			base.RegisterInputParams (pManager);

			// Runs after the base call, which may add further inputs after these two.
			pManager[(int)Inputs.Scene].Optional = false;
		}

		/// <summary>
		/// This is the method that actually does the work.
		/// </summary>
		/// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
		protected override void SolveInstance (IGH_DataAccess DA) {
			// Only the first iteration is processed. Every later item or branch produces an error
			// instead.
			if (DA.Iteration > 0) {
				AddRuntimeMessage (GH_RuntimeMessageLevel.Error, "Single iteration only");
				return;
			}
			
			VRayRendererGoo scene = null;
			
			string fileName = null;

			DA.GetData (0, ref scene);
			DA.GetData (1, ref fileName);

			hashMatrix [(int)Inputs.Scene].Add      (VRayGlobal.GetHashCodeFromObjects (scene));
			// A missing file name hashes as 0.
			hashMatrix [(int)Inputs.OutputFile].Add (fileName == null ? 0 : fileName.GetHashCode ());
		}

		/// <summary>
		/// This method is called on component recompute
		/// </summary>
		protected override void AfterSolveInstance () {
			base.AfterSolveInstance ();
			
			if (autoExport) {
				// Uses the picker's FilePath rather than the value read in SolveInstance.
				// Path.GetDirectoryName returns null for a root path, and Directory.Exists(null)
				// is false, so such a path skips the export.
				string fileName = fileNamePicker.FilePath;
				if (Scene != null && !string.IsNullOrEmpty (fileName) && Directory.Exists (Path.GetDirectoryName (fileName)))
					Export (false);

			}
		}

		public override void AppendAdditionalMenuItems (ToolStripDropDown menu) {
			base.AppendAdditionalMenuItems (menu);

			string fileName = fileNamePicker.FilePath;
			VRayRendererGoo scene = Scene;

			// Tests only the export type. hasValidScene adds the scene and directory checks.
			bool isVRSceneExportAndValidPath = VRayGlobal.ExportType (fileName) == VRayGlobal.ExportTypes.VRScene;
			bool hasValidScene = scene != null && !string.IsNullOrEmpty (fileName) && Directory.Exists (Path.GetDirectoryName (fileName));

			// Open is enabled only if the last written file still exists and the current path is
			// of the VRScene type. Because File.Exists(null) is false, Open stays disabled before
			// the first export.
			bool hasLastExported = File.Exists (lastExported) && isVRSceneExportAndValidPath;

			// Animation needs a scene timeline. Sequence additionally needs the VRScene type.
			bool isAnimated = hasValidScene && scene.timeline != null;
			bool isSequence = isAnimated && isVRSceneExportAndValidPath;

			ToolStripMenuItem item = Menu_AppendItem (menu, "Auto Export",		OnAutoExport,		hasValidScene, autoExport);
			item.ToolTipText = Resource.VRayExporter_MlAutoExport_ToolTip;


			item = Menu_AppendItem (menu, "Export", OnExport, Resource.Export, hasValidScene, false);
			item.ToolTipText = Resource.VRayExporter_MIExport_ToolTip;
			item = Menu_AppendItem (menu, "Export Animation", OnExportAnimated, Resource.Export_Animation, isAnimated, false);
			item.ToolTipText = Resource.VRayExporter_MIExportAnimation_ToolTip;
			item = Menu_AppendItem (menu, "Export Sequence", OnExportSequence, Resource.Export_Animation, isSequence, false);
			item.ToolTipText = Resource.VRayExporter_MIExportSequence_ToolTip;


			item = Menu_AppendItem (menu, "Open",         OnOpen,         Resource.Open,      hasLastExported, false);
			item.ToolTipText = Resource.VRayExporter_MIOpen_ToolTip;
		}

		/// <summary>
		/// Returns without a message when the path is unusable. A type matching neither case writes
		/// nothing and keeps the previous lastExported. Any exception, including a null
		/// RendererComponent, becomes an error message, and the status message is cleared
		/// afterwards in every case.
		/// </summary>
		void Export (bool animated, bool sequence = false) {
			string fileName = fileNamePicker.FilePath;
			if (string.IsNullOrEmpty (fileName) || !Directory.Exists (Path.GetDirectoryName (fileName)))
				return;

			SetMessage (Resource.Generic_Message_Exporting);
			try {
				switch (VRayGlobal.ExportType (fileName)) {
					case VRayGlobal.ExportTypes.VRScene:
						// The sequence flag is honoured only here. For VRMesh, only animated is
						// passed on.
						if (sequence)
							lastExported = RendererComponent.ExportSequence (fileName);
						else
							lastExported = RendererComponent.ExportScene (fileName, animated, false);
						break;

					case VRayGlobal.ExportTypes.VRMesh: {
							lastExported = RendererComponent.ExportProxies (fileName, animated);
						}
						break;
				}

			} catch (Exception e) {
				AddRuntimeMessage (GH_RuntimeMessageLevel.Error, e.Message);
			}
			SetMessage ("");
		}

		void OnExport        (object sender, EventArgs args) { Export (false, false); }
		/// <summary>
		/// Passes animated as true as well, but the VRScene branch ignores animated once sequence
		/// is set.
		/// </summary>
		void OnExportSequence(object sender, EventArgs args) { Export (true,  true);  }
		void OnExportAnimated(object sender, EventArgs args) { Export (true,  false); }
		/// <summary>
		/// Only flips the flag. No export happens until the next recompute reaches
		/// AfterSolveInstance.
		/// </summary>
		void OnAutoExport    (object sender, EventArgs args) { autoExport = !autoExport; }

		void OnOpen (object sender, EventArgs args) {
			if (File.Exists (lastExported))
				VRayGlobal.ShellExecite (lastExported);
		}

		/// <summary>
		/// Component save sub data
		/// </summary>
		override public bool Write (GH_IWriter writer) {
			base.Write (writer);

			writer.SetBoolean ("AutoExport", autoExport);
			return true;
		}

		/// <summary>
		/// Component read sub data
		/// </summary>
		override public bool Read (GH_IReader reader) {
			base.Read (reader);

			// When the key is absent, autoExport keeps its default of false.
			reader.TryGetBoolean ("AutoExport", ref autoExport);
			return true;
		}

		#region Private Members

		/// <summary>
		/// Reads volatile data directly, so it also works outside SolveInstance, for example from
		/// the menu. It takes the first item across all branches. It returns null when there are no
		/// inputs or no data, or when the cast fails.
		/// </summary>
		VRayRendererGoo Scene {
			get {
				if (Params.Input.Count == 0) { return null; }
				VRayRendererGoo scene = null;
				Grasshopper.Kernel.Data.IGH_Structure dataStructure = Params.Input[0].VolatileData;
				if (dataStructure != null && !dataStructure.IsEmpty) {
					var data = dataStructure.AllData(true).First();
					data.CastTo (out scene);
				}
				return scene;
			}
		}

		/// <summary>
		/// Finds the renderer that owns the scene through the scene's OwnerGuid. It is null when
		/// there is no scene.
		/// </summary>
		VRayRendererComponent RendererComponent {
			get {
				VRayRendererGoo scene = Scene;
				if (scene == null) { return null; }
				return VRayGlobal.FindComponentInstance<VRayRendererComponent> (scene.OwnerGuid);
			}
		}

		string lastExported;
		bool autoExport = false;

		#endregion
	}
}
