/*
 * Runs an animation export frame by frame as a coroutine. For each frame it updates the
 * controller's Progress, has the frame shooter capture an image, and hands that image to the
 * exporter with its index. A failed write calls Abort, which ends the loop after that capture.
 */
using System;
using System.Collections;
using UnityEngine;

namespace selratia.export
{
	public class AnimationExporter
	{
		public Action OnFinish;
		public int FPS;
		public int AccumulateFrames;

		IAnimationExporterImpl exporterImpl;
		IFrameShooter shooterImpl;
		AnimationController animationController;
		bool aborted;

		public AnimationExporter(AnimationController animationController)
		{
			this.animationController = animationController;
		}

		public void SetExporterImpl(IAnimationExporterImpl impl)
		{
			exporterImpl = impl;
		}

		public void SetFrameShooterImpl(IFrameShooter impl)
		{
			shooterImpl = impl;
		}

		public void Abort()
		{
			aborted = true;
		}

		public IEnumerator Export()
		{
			// For example, 30 FPS over 2.5 seconds gives 75 frames, numbered 0 to 74; the product
			// is truncated.
			int totalFrames = (int)(FPS * animationController.TotalTime.GetValue());
			int currentFrame = 0;

			while (currentFrame < totalFrames)
			{
				animationController.Progress.Value = (float)currentFrame / (float)totalFrames;

				yield return shooterImpl.Capture(new CameraFrameCB((CameraFrame frame) => { if (!exporterImpl.WriteFrame(frame, currentFrame)) Abort(); }));

				if (aborted) break;

				currentFrame++;
			}

			// Cleared so the next Export starts unaborted.
			aborted = false;

			animationController.Progress.Value = 0f;

			OnFinish?.Invoke();

			exporterImpl.Finish();

			yield return null;
		}
	}
}
