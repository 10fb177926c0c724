/*
 * Small extensions: gamma applied to every pixel of a texture (alpha kept), a scene colour as an
 * engine colour, and filling an array with one value.
 */
using UnityEngine;

namespace selratia
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Raises r, g and b to the power gamma and uploads the result; a gamma of 1 changes
        /// nothing. For example 0.455 turns a linear 0.5 into about 0.73.
        /// </summary>
        public static void ApplyGamma(this Texture2D texture, float gamma)
        {
            if (gamma == 1f)
                return;
            var pixels = texture.GetPixels();
            for (int i = 0; i < pixels.Length; i++)
            {
                var c = pixels[i];
                pixels[i] = new Color(Mathf.Pow(c.r, gamma), Mathf.Pow(c.g, gamma), Mathf.Pow(c.b, gamma), c.a);
            }
            texture.SetPixels(0, 0, texture.width, texture.height, pixels);
            texture.Apply();
        }

        public static Color ToColor(this Vec3 v)
        {
            return new Color(v.x, v.y, v.z);
        }

        public static void Fill<T>(this T[] array, T value)
        {
            for (int i = 0; i < array.Length; i++)
                array[i] = value;
        }
    }
}
