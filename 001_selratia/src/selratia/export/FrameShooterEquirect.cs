/*
 * Captures one equirectangular panorama per call through ImageExporter and passes it to the
 * callback as an EquirectPanorama frame. The path argument of the write callback is ignored.
 */
using System.Collections;
using UnityEngine;

namespace selratia.export
{
	public class FrameShooterEquirect : IFrameShooter
	{
		private CameraController cameraController;
		private readonly int height;
		private readonly int frameAccum;

		public FrameShooterEquirect(int height, int frameAccum)
		{
			this.height = height;
			this.frameAccum = frameAccum;
			cameraController = GameObject.Find("Camera").GetComponent<CameraController>();
		}

		public IEnumerator Capture(CameraFrameCB cb)
		{
			yield return ImageExporter.CaptureSphericalScreen(
			new ImageExporter.TextureWriteCB(
			(Texture2D texture, string outputPath) =>
				{
					cb(new CameraFrame { Type = CameraFrame.FrameType.EquirectPanorama, Texture = texture });
				}
			),
			height, null, null, frameAccum);
		}

		public Vector2Int GetResolution()
		{
			// Panoramas are twice as wide as they are tall, e.g. height 1024 gives 2048×1024.
			return new Vector2Int(height * 2, height);
		}
	}
}
