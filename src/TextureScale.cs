/*
 * Resamples a texture to a new size in place. Each target pixel maps back to a fractional source
 * position and is blended from the four nearest source pixels, first across x, then across y. The
 * texture is then resized and refilled with the result.
 */
using UnityEngine;

/// <summary>
/// Scales a texture in place with bilinear filtering.
/// </summary>
public static class TextureScale
{
    public static void Bilinear(Texture2D tex, int newWidth, int newHeight)
    {
        Color[] source = tex.GetPixels();
        int width = tex.width;
        int height = tex.height;
        Color[] scaled = new Color[newWidth * newHeight];
        // Maps corner to corner: width 4 to 7 gives (4-1)/(7-1) = 0.5, so x 3 samples source 1.5,
        // halfway between pixels 1 and 2. A target size of 1 gives 0 and samples only pixel 0.
        float ratioX = newWidth > 1 ? (width - 1f) / (newWidth - 1f) : 0f;
        float ratioY = newHeight > 1 ? (height - 1f) / (newHeight - 1f) : 0f;
        for (int y = 0; y < newHeight; y++)
        {
            float sourceY = y * ratioY;
            int y0 = (int)sourceY;
            // Clamped so the last row reads itself instead of going past the edge; there the blend
            // weight has no effect.
            int y1 = Mathf.Min(y0 + 1, height - 1);
            for (int x = 0; x < newWidth; x++)
            {
                float sourceX = x * ratioX;
                int x0 = (int)sourceX;
                int x1 = Mathf.Min(x0 + 1, width - 1);
                Color bottom = Color.Lerp(source[y0 * width + x0], source[y0 * width + x1], sourceX - x0);
                Color top = Color.Lerp(source[y1 * width + x0], source[y1 * width + x1], sourceX - x0);
                scaled[y * newWidth + x] = Color.Lerp(bottom, top, sourceY - y0);
            }
        }
        // The pixels were read before resizing, because Reinitialize replaces the texture's
        // contents; Apply uploads the result to the GPU.
        tex.Reinitialize(newWidth, newHeight);
        tex.SetPixels(scaled);
        tex.Apply();
    }
}
