/*
 * Small numeric helpers for clamping, linear range remapping, tolerant float comparison and a
 * throwing null check.
 */
using System;
using UnityEngine;

namespace selratia
{
    public class MathUtils
    {
        /// <summary>
        /// Multiply a byte count by this to get mebibytes, e.g. 3145728 bytes gives 3.0.
        /// </summary>
        public const double MEGABYTE = 1.0 / (1024.0 * 1024.0);

		// https://forum.unity.com/threads/clamping-a-value-c-equivalent-to-mathf-clamp.374131/
		public static float Clamp(float x, float minval, float maxval)
		{
			return Math.Min(Math.Max(x, minval), maxval);
		}

		// https://forum.unity.com/threads/re-map-a-number-from-one-range-to-another.119437/
		public static float Remap(float value, float istart, float istop, float ostart, float ostop)
		{
			// The input is clamped first, so Remap(15, 10, 20, 0, 100) gives 50 and Remap(25, 10,
			// 20, 0, 100) gives 100.
			return ostart + (ostop - ostart) * ((Clamp(value, istart, istop) - istart) / (istop - istart));
		}

        /// <summary>
        /// Uses an inclusive absolute tolerance.
        /// </summary>
        public static bool Equals(float a, float b, float e = 0.000001f)
        {
            return Mathf.Abs(a - b) <= e;
        }

        public static void NullCheck(System.Object o, string errorMessage)
        {
            if (o == null)
            {
                throw new System.Exception("Could not find scene object: " + errorMessage);
            }
        }

        public static bool NullOrWhitespace(string s)
        {
            return string.IsNullOrWhiteSpace(s);
        }
    }
}
