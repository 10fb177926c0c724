using System;
using System.IO;
using System.Diagnostics;
using System.Collections;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace selratia.export
{
	class ApplicationExporter
	{
		public delegate void OnProgress(string currentJobText, float state);
		public IEnumerator Export(OnProgress onProgress, CustomExporterData[] customExporterData, bool compression = false)
		{
#if UNITY_EDITOR_WIN || UNITY_STANDALONE_WIN
			var outputFile = NativeAPI.SaveFile(
				"Export project as standalone application",
				null, new string[] { "*.exe", "*.exe" }, true
			);

			if (outputFile != "")
#else
			var outputFile = NativeAPI.SaveFolder(
				"Export project as standalone application",
				null
				);
			if (outputFile != "")
#endif
			{
				onProgress("Exporting objects", 1f);
				yield return FPSController.WaitForNumFrames(5);

#if UNITY_EDITOR_WIN || UNITY_STANDALONE_WIN
				// ensure .exe extension
				if (Path.GetExtension(outputFile) != ".exe") outputFile += ".exe";
#endif
				var tempDir = Path.GetTempPath();
				Directory.CreateDirectory(tempDir + "/VRayVision");
				var sceneFile = Path.GetFullPath(tempDir + "/VRayVision/scene.bin");

				var exporter = NativeAPI.CreataExporter(sceneFile);

				if (customExporterData != null)
				{
					foreach (var exData in customExporterData)
					{
						NativeAPI.AddCustomSceneExporterData(exporter, exData);
					}
				}
				
				bool error = NativeAPI.ExportVisionScene(exporter);
				NativeAPI.DestroyExporter(exporter);

				if (error)
				{
					onProgress("Compressing data", 35f);
					yield return FPSController.WaitForNumFrames(5);
					try
					{
						DoExport(onProgress, outputFile, sceneFile);
					}
					catch (Exception e)
					{
						Debug.LogError(e.Message);
					}
					onProgress("", 100f);
				}
				else
				{
					Debug.LogError(String.Format("Failed to export the binary scene with error number: {0}", error));
				}
			}
		}

		private void DoExport(OnProgress onProgress, string outputFile, string sceneFile)
		{
#if UNITY_EDITOR_WIN || UNITY_STANDALONE_WIN
			DoExportWIN(onProgress, outputFile, sceneFile);
#else
			DoExportOSX(onProgress, outputFile, sceneFile);
#endif
		}

		void DoExportWIN(OnProgress onProgress, string outputFile, string sceneFile)
		{
			var makensisPath = Path.GetFullPath(Application.dataPath + "/StreamingAssets/bindeps-win/nsis/Bin/makensis.exe");
			var nsisScriptPath = Path.GetFullPath(Application.dataPath + "/StreamingAssets/exe-export/vision.nsi");
			var workDir = Path.GetFullPath(Application.dataPath + "/..");
			var process = new Process();
			process.StartInfo.WorkingDirectory = Path.GetFullPath(Application.dataPath);
			process.StartInfo.FileName = makensisPath;
			process.StartInfo.Arguments = "/X\"OutFile '" + outputFile + "'\" /X\"SetCompress off\" /DVISION_DIR=\"" + workDir + "\" /DSCENE_FILE=\"" + sceneFile + "\" \"" + nsisScriptPath + "\"";
			process.StartInfo.RedirectStandardInput = false;
			process.StartInfo.RedirectStandardOutput = true;
			process.StartInfo.RedirectStandardError = true;
			process.StartInfo.CreateNoWindow = true;
			process.StartInfo.UseShellExecute = false;

			process.OutputDataReceived += new DataReceivedEventHandler((sender, e) =>
			{
				if (e.Data != null)
				{
					Debug.Log(e.Data);
				}
			});

			process.ErrorDataReceived += new DataReceivedEventHandler((sender, e) =>
			{
				if (e.Data != null)
				{
					Debug.LogError(e.Data);
				}
			});
			process.Start();
			process.BeginOutputReadLine();
			process.BeginErrorReadLine();
			process.WaitForExit();
			process.Dispose();
		}

		void DoExportOSX(OnProgress onProgress, string outputAppPath, string sceneFile)
		{
			var workDir = Path.GetFullPath(Application.dataPath + "/..");
			var infoPlistPath = Path.GetFullPath(Application.dataPath + "/Resources/Data/StreamingAssets/osx-app-export/Info.plist");
			var outDir = new DirectoryInfo(outputAppPath);
			if (outDir.Exists)
			{
				outDir.Delete(true);
			}
			var sceneFI = new FileInfo(sceneFile);
			var infoPlestFI = new FileInfo(infoPlistPath);
			if (sceneFI.Exists && infoPlestFI.Exists)
			{
				SystemUtils.DirectoryCopy(workDir, outputAppPath, true);
				sceneFI.MoveTo(outputAppPath + "/Contents/scene.bin");
				infoPlestFI.CopyTo(outputAppPath + "/Contents/Info.plist", true);
			}
		}
	}
}
