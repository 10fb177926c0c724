/*
 * Captures one camera image per call at a fixed width, height and accumulation count. The capture
 * runs inside the environment's temporal-effects reset callback, and the image is passed on as a
 * Single frame.
 */
using System.Collections;
using UnityEngine;

namespace selratia.export
{
	public class FrameShooterSimple : IFrameShooter
	{
		private CameraController cameraController;
		private EnvironmentController envController;
		private readonly int width;
		private readonly int height;
		private readonly int frameAccum;

		public FrameShooterSimple(int width, int height, int frameAccum)
		{
			this.width = width;
			this.height = height;
			this.frameAccum = frameAccum;
			// Both lookups need scene objects named Camera and Sun carrying these components when
			// the shooter is built.
			cameraController = GameObject.Find("Camera").GetComponent<CameraController>();
			envController = GameObject.Find("Sun").GetComponent<EnvironmentController>();
		}

		public IEnumerator Capture(CameraFrameCB cb)
		{
			yield return envController.ScheduleResetTemporalEffects(
				() =>
				{
					Texture2D texture = cameraController.Capture(width, height, frameAccum);
					cb(new CameraFrame { Type = CameraFrame.FrameType.Single, Texture = texture });
				}
			);
		}

		public Vector2Int GetResolution()
		{
			return new Vector2Int(width, height);
		}
	}
}
