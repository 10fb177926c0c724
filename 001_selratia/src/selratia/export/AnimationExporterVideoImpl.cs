/*
 * Feeds frames to a native video encoder. Each frame is gamma-converted and packed into a reused
 * 8-bit RGB buffer of the configured size. A failure to start or to add a frame records or logs
 * the native error and calls Finish.
 */
using UnityEngine;

namespace selratia.export
{
	internal class AnimationExporterVideoImpl : IAnimationExporterImpl
	{
		System.IntPtr videoHandle;
		CbVideoConfig cfg;
		byte[] rgbData;
		public string Error;
		bool ended;

		public AnimationExporterVideoImpl(CbVideoConfig videoConfig)
		{
			cfg = videoConfig;
			rgbData = new byte[cfg.width * cfg.height * 3];

			var result = NativeAPI.VideoStart(videoConfig, out videoHandle);
			if (result != CbResult.OK)
			{
				Error = NativeAPI.VideoGetLastError(videoHandle);
				Finish();
			}
		}

		public void Finish()
		{
			if (ended)
				return;
			ended = true;
			NativeAPI.VideoEnd(videoHandle);
		}

		public bool WriteFrame(CameraFrame frame, int currentFrame)
		{
			var colors = frame.Texture.GetPixels();

			// The loops cover the configured size but index the source by the texture's width, so
			// the texture must be at least cfg.width by cfg.height.
			for (int h = 0; h < cfg.height; h++)
			{
				for (int w = 0; w < cfg.width; w++)
				{
					int srcPixel = h * frame.Texture.width + w;
					// Rows are flipped: with a height of 720, source row 0 goes to destination row
					// 719.
					int dstPixel = (cfg.height - 1 - h) * cfg.width + w;
					var color = colors[srcPixel].gamma;

					rgbData[dstPixel * 3] = (byte)(255 * color.r);
					rgbData[dstPixel * 3 + 1] = (byte)(255 * color.g);
					rgbData[dstPixel * 3 + 2] = (byte)(255 * color.b);
				}
			}

			var result = NativeAPI.VideoAddFrame(videoHandle, rgbData);
			if (result != CbResult.OK)
			{
				Debug.LogError(NativeAPI.VideoGetLastError(videoHandle));
				Finish();
				return false;
			}
			return true;
		}
	}
}
