/*
 * Estimates the sun from an equirectangular HDR bitmap whose data points to width×height Vec4
 * pixels in row-major order. CalcSunData finds the brightest pixel by RGB sum, flood-fills the
 * 4-connected region around it whose sums exceed 0.3 times the intensity, and takes the centre of
 * that region's bounding box as the sun direction. The distance from that direction to the
 * direction of the box's top-edge midpoint sizes a disc, and the disc's share of the unit sphere
 * becomes AreaFactor.
 */
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;
using float3 = Unity.Mathematics.float3;
using SelratiaBitmap = selratia.ColibriBitmap;

namespace selratia
{
	public class SunFromHDR
	{
		SelratiaBitmap lastBitmap;
		SunData sunDataCache;
		struct IntVector2
		{
			public int x, y;
			public IntVector2(int x, int y)
			{
				this.x = x;
				this.y = y;
			}
		}
		
		/// <summary>
		/// BrightestPixel is the peak colour divided by Intensity and then gamma-converted.
		/// Direction is a unit vector, and AreaFactor is the sun's fraction of the full sphere.
		/// </summary>
		public struct SunData
		{
			public Color BrightestPixel;
			public Vector3 Direction;
			public float Intensity;
			public float AreaFactor;
		}

		public SunData CalcSunData(SelratiaBitmap bitmap)
		{
			// Repeated calls with an equal bitmap return the cached result without rescanning.
			if (lastBitmap.Equals(bitmap)) return sunDataCache;
			lastBitmap = bitmap;

			var textureSize = new Vector2 (bitmap.width, bitmap.height);

			var newAlgoBrightestPixelCoords = GetBrightestPixel(bitmap.data, (int)textureSize.x, (int)textureSize.y, out Vec3 brightestPixel3);
			var intensity = brightestPixel3.Value();

			// The threshold passed here is a tenth of the intensity; GetSunRect triples it to
			// compare with three-channel sums.
			var rect = GetSunRect(bitmap.data, (int)textureSize.x, (int)textureSize.y, newAlgoBrightestPixelCoords.x, newAlgoBrightestPixelCoords.y, intensity * 0.1f);
			var sunCenter = new Vector2(rect.x + rect.width / 2f, rect.y + rect.height / 2f) ;
			// Midpoint of the box's top edge, used as a point on the sun's rim.
			var extreem1 = new Vector2 (rect.x + rect.width / 2f, rect.y);
			var sunCenterVector = GetWorldVectorFromHDR(sunCenter, textureSize);
			var sunBounderyVector = GetWorldVectorFromHDR(extreem1, textureSize);

			// For a small sun, the chord between two unit vectors is close to the angular radius.
			// For example, 0.02 gives an area of π·0.0004 ≈ 0.00126 and an AreaFactor of 0.0001.
			var dirDiffMag = Vector3.Distance(sunCenterVector, sunBounderyVector);
			var sunArea = Mathf.PI * dirDiffMag * dirDiffMag;
			var fullSphereArea = 4 * Mathf.PI;
			var areaFactor = sunArea / fullSphereArea;


			sunDataCache = new SunData
			{
				BrightestPixel = (Convert.Color(brightestPixel3) / intensity).gamma,
				Intensity = intensity,
				AreaFactor = areaFactor,
				Direction = sunCenterVector,
			};

			return sunDataCache;
		}

		/// <summary>
		/// Scans row by row and keeps the first pixel with the largest R+G+B sum. Only sums above 0
		/// replace the starting value, so an all-dark image returns (0,0) and a zero pixelValue.
		/// The data must hold at least width*height Vec4 entries.
		/// </summary>
		unsafe IntVector2 GetBrightestPixel(System.IntPtr colorsObj, int width, int height, out Vec3 pixelValue)
		{
			Vec4* colors = (Vec4*)colorsObj;
			IntVector2 pos = new IntVector2();
			float intensity = 0;

			pixelValue = new Vec3();
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					var pixelIndex = y * width + x;
					var color = colors[pixelIndex];
					float sum = color.x + color.y + color.z;
					if (intensity.CompareTo(sum) < 0)
					{
						pos.x = x;
						pos.y = y;
						intensity = sum;
						pixelValue = new Vec3(color);
					}
				}
			}
			return pos;
		}

		/// <summary>
		/// Accepts a neighbour only if it lies inside the image, excluding column 0 and row 0, is
		/// unvisited, and has an R+G+B sum strictly above sumThreshold. The &amp;&amp; chain checks
		/// the bounds before the array and pixel reads.
		/// </summary>
		unsafe bool PointsValid(IntVector2 point, int width, int height, bool[] visitedPoints, float sumThreshold, Vec4* colors)
		{
			int index = point.y * width + point.x;
			if (point.x > 0 && point.y > 0 && point.x < width && point.y < height && !visitedPoints[index])
			{
				if (sumThreshold.CompareTo(colors[index].x + colors[index].y + colors[index].z) < 0)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Marking at enqueue time rather than dequeue keeps an accepted pixel from being queued
		/// twice.
		/// </summary>
		static void MarkAsVisited(bool[] visited, IntVector2 point, int width, int height)
		{
			int index = point.y * width + point.x;
			visited[index] = true;
		}

		/// <summary>
		/// Breadth-first flood fill from the given point that returns how many points were
		/// dequeued, which counts the seed plus every accepted neighbour.
		/// </summary>
		unsafe int FindAreaOfSun(System.IntPtr colorsObj, int width, int height, int pointX, int pointY, float intensityThreshold)
		{
			Vec4* colors = (Vec4*)colorsObj;
			Queue<IntVector2> positionsToCheck = new Queue<IntVector2>();
			positionsToCheck.Enqueue(new IntVector2(pointX, pointY));
			float sumThreshold = intensityThreshold * 3;
			bool[] visited = new bool[width * height];

			int itterations = 0;
			while (positionsToCheck.Count != 0)
			{
				var point = positionsToCheck.Dequeue();

				var topPoint = new IntVector2(point.x, point.y + 1);
				if (PointsValid(topPoint, width, height, visited, sumThreshold, colors))
				{
					positionsToCheck.Enqueue(topPoint);
					MarkAsVisited(visited, topPoint, width, height);
				}

				var bottomPoint = new IntVector2(point.x, point.y - 1);
				if (PointsValid(bottomPoint, width, height, visited, sumThreshold, colors))
				{
					positionsToCheck.Enqueue(bottomPoint);
					MarkAsVisited(visited, bottomPoint, width, height);
				}

				var leftPoint = new IntVector2(point.x - 1, point.y);
				if (PointsValid(leftPoint, width, height, visited, sumThreshold, colors))
				{
					positionsToCheck.Enqueue(leftPoint);
					MarkAsVisited(visited, leftPoint, width, height);
				}

				var rightPoint = new IntVector2(point.x + 1, point.y);
				if (PointsValid(rightPoint, width, height, visited, sumThreshold, colors))
				{
					positionsToCheck.Enqueue(rightPoint);
					MarkAsVisited(visited, rightPoint, width, height);
				}
				itterations++;
			}
			return itterations;
		}

		/// <summary>
		/// Converts pixel coordinates to whole degrees by truncation, e.g. x=1024 of width 2048
		/// gives azimuth 180, and y=256 of height 1024 gives polar 45.
		/// </summary>
		IntVector2 ToSpericalCords(IntVector2 point, int width, int height)
		{
			var azimuth = (int)(360f * point.x / width);
			var polar = (int)(180f * point.y / height);
			return new IntVector2(azimuth, polar);
		}

		unsafe int FindAreaOfSunInSphericalCordinates(System.IntPtr colorsObj, int width, int height, int pointX, int pointY, float intensityThreshold)
		{
			Vec4* colors = (Vec4*)colorsObj;
			Queue<IntVector2> positionsToCheck = new Queue<IntVector2>();
			var point = new IntVector2(pointX, pointY);
			point = ToSpericalCords(point, width, height);
			positionsToCheck.Enqueue(point);
			float sumThreshold = intensityThreshold * 3;
			bool[] visited = new bool[width * height];

			int itterations = 0;

			// The steps are pixels per degree, truncated, so a 4096×2048 image gives 11 for both.
			int yOffset = (int)(height / 180f);
			int xOffeset = (int)(width / 360f);

			while (positionsToCheck.Count != 0)
			{
				var currentPoint = positionsToCheck.Dequeue();

				var topPoint = new IntVector2(currentPoint.x, currentPoint.y + yOffset);
				topPoint = ToSpericalCords(topPoint, width, height);
				if (PointsValid(topPoint, width, height, visited, sumThreshold, colors))
				{
					positionsToCheck.Enqueue(topPoint);
					MarkAsVisited(visited, topPoint, width, height);
				}

				var bottomPoint = new IntVector2(currentPoint.x, currentPoint.y - yOffset);
				bottomPoint = ToSpericalCords(bottomPoint, width, height);
				if (PointsValid(bottomPoint, width, height, visited, sumThreshold, colors))
				{
					positionsToCheck.Enqueue(bottomPoint);
					MarkAsVisited(visited, bottomPoint, width, height);
				}

				var leftPoint = new IntVector2(currentPoint.x - xOffeset, currentPoint.y);
				leftPoint = ToSpericalCords(leftPoint, width, height);
				if (PointsValid(leftPoint, width, height, visited, sumThreshold, colors))
				{
					positionsToCheck.Enqueue(leftPoint);
					MarkAsVisited(visited, leftPoint, width, height);
				}

				var rightPoint = new IntVector2(currentPoint.x + xOffeset, currentPoint.y);
				rightPoint = ToSpericalCords(rightPoint, width, height);
				if (PointsValid(rightPoint, width, height, visited, sumThreshold, colors))
				{
					positionsToCheck.Enqueue(rightPoint);
					MarkAsVisited(visited, rightPoint, width, height);
				}
				itterations++;
			}


			return itterations;
		}

		/// <summary>
		/// Same flood fill as FindAreaOfSun, but it tracks the region's extreme x and y. The seed
		/// is dequeued first, so the bounds always include it.
		/// </summary>
		unsafe Rect GetSunRect(System.IntPtr colorsObj, int width, int height, int pointX, int pointY, float intensityThreshold)
		{
			Vec4* colors = (Vec4*)colorsObj;
			Queue<IntVector2> positionsToCheck = new Queue<IntVector2>();
			positionsToCheck.Enqueue(new IntVector2(pointX, pointY));
			float sumThreshold = intensityThreshold * 3;
			bool[] visited = new bool[width * height];

			// The bounds start inverted so the first dequeued point sets all four.
			var minX = width;
			var maxX = 0;
			var minY = height;
			var maxY = 0;

			while (positionsToCheck.Count != 0)
			{
				var point = positionsToCheck.Dequeue();

				minX = point.x < minX ? point.x : minX;
				maxX = point.x > maxX ? point.x : maxX;

				minY = point.y < minY ? point.y : minY;
				maxY = point.y > maxY ? point.y : maxY;

				var topPoint = new IntVector2(point.x, point.y + 1);
				if (PointsValid(topPoint, width, height, visited, sumThreshold, colors))
				{
					positionsToCheck.Enqueue(topPoint);
					MarkAsVisited(visited, topPoint, width, height);
				}

				var bottomPoint = new IntVector2(point.x, point.y - 1);
				if (PointsValid(bottomPoint, width, height, visited, sumThreshold, colors))
				{
					positionsToCheck.Enqueue(bottomPoint);
					MarkAsVisited(visited, bottomPoint, width, height);
				}

				var leftPoint = new IntVector2(point.x - 1, point.y);
				if (PointsValid(leftPoint, width, height, visited, sumThreshold, colors))
				{
					positionsToCheck.Enqueue(leftPoint);
					MarkAsVisited(visited, leftPoint, width, height);
				}

				var rightPoint = new IntVector2(point.x + 1, point.y);
				if (PointsValid(rightPoint, width, height, visited, sumThreshold, colors))
				{
					positionsToCheck.Enqueue(rightPoint);
					MarkAsVisited(visited, rightPoint, width, height);
				}
			}
			// Width and height are max minus min, so a region spanning x 100 to 104 gives x 100,
			// width 4 and a centre of 102, while a single pixel gives zero size.
			return new Rect(minX, minY, maxX - minX, maxY - minY);
		}

		/// <summary>
		/// Maps image coordinates to a unit direction: u spans azimuth 0 to 2π, v spans the polar
		/// angle 0 to π from +z, and x is negated. The image centre (u=v=0.5) gives (1,0,0), and
		/// the top row gives (0,0,1).
		/// </summary>
		Vector3 GetWorldVectorFromHDR(Vector2 coords, Vector2 size)
		{
			var u = coords.x / size.x;
			var v = coords.y / size.y;

			var phi = u * 2 * Mathf.PI;
			var theta = v * Mathf.PI;

			float x = Mathf.Cos(phi) * Mathf.Sin(theta);
			float y = Mathf.Sin(phi) * Mathf.Sin(theta);
			float z = Mathf.Cos(theta);
			return new Vector3(-x,y,z);
		}
	}
}
