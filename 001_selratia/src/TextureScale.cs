/*
 * Resizes a texture by bilinear filtering into a texture kept between calls (one per size, so
 * repeated captures of the same size reuse it); ClearCache releases it. Halving samples exactly
 * between source pixels, so each result pixel is the average of a 2x2 block. Without opacity the
 * alpha of the result is 1.
 */
using UnityEngine;

public static class TextureScale
{
    private static Texture2D cached;

    public static Texture2D Bilinear(Texture2D source, int width, int height, bool hasOpacity)
    {
        if (cached == null || cached.width != width || cached.height != height || cached.format != source.format)
        {
            ClearCache();
            cached = new Texture2D(width, height, source.format, false);
        }

        var src = source.GetPixels();
        int sw = source.width, sh = source.height;
        var dst = new Color[width * height];
        float xRatio = (float)sw / width, yRatio = (float)sh / height;
        for (int y = 0; y < height; y++)
        {
            float sy = Mathf.Clamp((y + 0.5f) * yRatio - 0.5f, 0, sh - 1);
            int y0 = (int)sy, y1 = Mathf.Min(y0 + 1, sh - 1);
            float ty = sy - y0;
            for (int x = 0; x < width; x++)
            {
                float sx = Mathf.Clamp((x + 0.5f) * xRatio - 0.5f, 0, sw - 1);
                int x0 = (int)sx, x1 = Mathf.Min(x0 + 1, sw - 1);
                float tx = sx - x0;
                var top = src[y0 * sw + x0] * (1 - tx) + src[y0 * sw + x1] * tx;
                var bottom = src[y1 * sw + x0] * (1 - tx) + src[y1 * sw + x1] * tx;
                var c = top * (1 - ty) + bottom * ty;
                if (!hasOpacity)
                    c.a = 1;
                dst[y * width + x] = c;
            }
        }
        cached.SetPixels(0, 0, width, height, dst);
        cached.Apply();
        return cached;
    }

    public static void ClearCache()
    {
        if (cached != null)
            Object.Destroy(cached);
        cached = null;
    }
}
