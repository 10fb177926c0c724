/*
 * Writes each frame as a separate image file named fileName_NNNNN plus fileExt in folder. A gamma
 * of 1 is applied for .exr and 0.455 for every other extension.
 */
using UnityEngine;

namespace selratia.export
{
	internal class AnimationExporterSequenceImpl : IAnimationExporterImpl
	{
		private readonly string folder;
		private readonly string fileName;
		private readonly string fileExt;
		private readonly float gamma = 1f; // .exr

		public AnimationExporterSequenceImpl(string folder, string fileName, string fileExt)
		{
			this.folder = folder;
			this.fileName = fileName;
			this.fileExt = fileExt;
			gamma = fileExt != ".exr" ? 0.455f : 1f;
		}

		public void Finish()
		{
		}

		public bool WriteFrame(CameraFrame frame, int currentFrame)
		{
			switch (frame.Type)
			{
				case CameraFrame.FrameType.Single:
				case CameraFrame.FrameType.EquirectPanorama:
				case CameraFrame.FrameType.Cubemap6x1:
					frame.Texture.ApplyGamma(gamma);
					// Frame 42 becomes _00042; PadLeft never truncates, so indices above 99999
					// keep all their digits.
					ImageExporter.SaveTextureToFile(frame.Texture, folder + "/" + fileName + "_" + currentFrame.ToString().PadLeft(5, '0') + fileExt);
					break;

				// Returning false makes AnimationExporter abort the export.
				default:
					Debug.LogError($"Frame type {frame.Type} not supported as image sequence ");
					return false;
			}
			return true;
		}
	}
}
