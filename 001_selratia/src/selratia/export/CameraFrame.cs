/*
 * Carries one captured frame between frame shooters and exporters: its layout type, texture and
 * Fovs.
 */
using System;
using UnityEngine;

namespace selratia.export
{
	public class CameraFrame
	{
		public enum FrameType
		{
			Single,
			EquirectPanorama,
			Cubemap6x1,
			CubemapSeparateTextures
		};
		public FrameType Type;

		public Vector2 Fovs;
		public Texture2D Texture;
	}
}
