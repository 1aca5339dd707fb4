/*
 * Static helpers for Texture2D work: rotating by quarter or half turns, cropping by percentages
 * per side, loading from and saving to image files, changing pixel format, wrapping a texture in a
 * Sprite, downloading with retries, capping size and building a 256-step color gradient. The
 * rotate, crop and format helpers read a pixel array with GetPixels32 or GetPixels, where index 0
 * is the bottom-left pixel and rows run upward, and write the result into a new texture.
 * LimitTextureSize instead hands the same texture to TextureScale.Bilinear and returns it. Most
 * failures end in a null or false result, several with a logged error. DownloadTexture is a
 * coroutine that delivers its result through a callback.
 */
using System;
using UnityEngine;
using System.IO;
using System.Collections;

public static class TextureFunctions
{
     // Rotation of the given texture

    public enum Rotate
    {
        /// <summary>
        /// Left and Right are quarter turns that swap width and height; Deg180 keeps the size.
        /// </summary>
        Left = 0,
        Right = 1,
        Deg180 = 2
    }

    /// <summary>
    /// Needs a readable source, since GetPixels32 throws otherwise; that exception and any other
    /// are logged and yield null.
    /// </summary>
    public static Texture2D RotateTexture(Texture2D source, Rotate rotation)
    {
        try
        {
            Color32[] pic = source.GetPixels32();
            Color32[] rot = new Color32[pic.Length];
            int pos = 0;
            int width;
            int height;

            if (rotation == Rotate.Deg180)
            {
                for (int h = 0; h < source.height; h++)
                {
                    for (int w = 0; w < source.width; w++)
                    {
                        // Reverses the whole pixel array: for a 3x2 source, pos 0 (h 0, w 0) reads
                        // index 5 and pos 5 reads index 0.
                        int index = source.width * source.height - 1 - w - h * source.width;
                        rot[pos] = pic[index];
                        pos++;
                    }
                }
                width = source.width;
                height = source.height;
            }
            else
            {
                // Width is the outer loop, so each source column becomes one row of the output,
                // whose width is the source height.
                for (int w = 0; w < source.width; w++)
                {
                    for (int h = 0; h < source.height; h++)
                    {
                        int index;
                        if (rotation == Rotate.Left)
                        {
                            // Reads source row height-1-h, column w: for a 3x2 source, w 0 and h 0
                            // give 3*2-3+0 = 3, the top-left pixel.
                            index = source.width * (source.height - h) - source.width + w;
                        }
                        else
                        {
                            // Reads source row h, column width-1-w: for a 3x2 source, w 0 and h 0
                            // give 3*1-1 = 2, the bottom-right pixel.
                            index = source.width * (h + 1) - (w + 1);
                        }

                        rot[pos] = pic[index];
                        pos++;
                    }
                }
                width = source.height;
                height = source.width;
            }

            // rot holds exactly width*height pixels because pic.Length is the same product with
            // the sides swapped, which SetPixels32 requires.
            Texture2D rotatedTexture = new Texture2D(width, height, TextureFormat.RGBA32, false);
            rotatedTexture.SetPixels32(rot);
            rotatedTexture.Apply();

            return rotatedTexture;
        }
        catch (Exception e)
        {
            Debug.LogError(e + "; at TextureFunctions.RotateTexture");
        }
        return null;
    }


    /// <summary>
    /// Percentages are fractions of the texture size for each side, expected in 0..100. Returns
    /// null for a null texture, when two opposite sides together reach 100, or when rounding leaves
    /// no pixels.
    /// </summary>
    public static Texture2D CutTexture(Texture2D tex, float percentFromTop, float percentFromRight, float percentFromBottom, float percentFromLeft)
    {
        // Clamp negative values to 0 (if the user gives negative values, in this case we do nothing)
        if (percentFromTop < 0)
        {
            percentFromTop = 0;
        }
        if (percentFromRight < 0)
        {
            percentFromRight = 0;
        }
        if (percentFromBottom < 0)
        {
            percentFromBottom = 0;
        }
        if (percentFromLeft < 0)
        {
            percentFromLeft = 0;
        }

        if (tex == null ||
            (percentFromTop + percentFromBottom) >= 100.0f ||
            (percentFromRight + percentFromLeft) >= 100.0f
            )
        {
            return null;
        }

         // Get the pixel values of the actual image
        int firstCol = Mathf.RoundToInt(tex.width * percentFromLeft / 100.0f);
        // Example for a 200x100 texture with left 10, right 20, bottom 30 and top 0: columns
        // 20..159 and rows 30..99, giving 140x70. Bottom sets firstRow because row 0 is the bottom
        // of the pixel array.
        int lastCol = tex.width - Mathf.RoundToInt(tex.width * percentFromRight / 100.0f);
        int firstRow = Mathf.RoundToInt(tex.height * percentFromBottom / 100.0f);
        int lastRow = tex.height - Mathf.RoundToInt(tex.height * percentFromTop / 100.0f);

        // Get the new size of the final image
        int width = lastCol - firstCol;
        int height = lastRow - firstRow;
        // Rounding can empty a side that passed the percentage check: a 1-pixel-wide texture with
        // left 60 and right 39 gets firstCol 1 and lastCol 1.
        if (width <= 0 || height <= 0)
        {
            return null;
        }

         // Array to get the pixels data from the actual image
        Color32[] pixels = tex.GetPixels32();
        // Array to set the new pixel data
        Color32[] cutTexturePixels = new Color32[width * height];

         // Copy only the necessary pixels data
        int count = 0;
        for (int row = firstRow; row < lastRow; row++)
        {
            for (int col = firstCol; col < lastCol; col++)
            {
                // Row-major index into the source, with rows counted from the bottom.
                int index = tex.width * row + col;
                cutTexturePixels[count++] = pixels[index];
            }
        }

         // Create a new texture, set the pixels in it and apply the changes
        Texture2D cuttedTexture = new Texture2D(width, height);
        // The two-argument constructor gives Unity's default RGBA32 format with mipmaps, unlike
        // the no-mipmap textures made elsewhere here.
        cuttedTexture.SetPixels32(cutTexturePixels);
        cuttedTexture.Apply();

         // Return the cropped image
        return cuttedTexture;
    }


    /// <summary>
    /// Returns null after logging when the path is empty, the file is missing, decoding fails or
    /// reading throws.
    /// </summary>
    public static Texture2D LoadFromFile(string path)
    {
        if (string.IsNullOrEmpty(path) || !File.Exists(path))
        {
            Debug.LogError("load texture: filename is empty or does'nt exists " + path);
            return null;
        }

        try
        {
            // The 2x2 size is a placeholder: LoadImage resizes the texture to the decoded image's
            // dimensions.
            Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            byte[] data = File.ReadAllBytes(path);
            if (!texture.LoadImage(data))
            {
                Debug.LogError(string.Format("Texture2D.LoadImage failed for file {0}, {1} kb of data", path, data.Length / 1024));
                return null;
            }
            texture.Apply();
            return texture;
        }
        catch (Exception ex)
        {
            Debug.LogError(ex.Message + "; can't load texture from file " + path);
            return null;
        }
    }

    /// <summary>
    /// Returns null for a null or zero-sized texture; GetPixels needs a readable source, and
    /// newFormat must be one that SetPixels can write.
    /// </summary>
    public static Texture2D ChangeTextureFormat(Texture2D oldTexture, TextureFormat newFormat)
    {
        if (oldTexture == null || oldTexture.width == 0 || oldTexture.height == 0)
        {
            return null;
        }

        Debug.Log(string.Format("Changing texture format from {0} to {1}", oldTexture.format.ToString(), newFormat.ToString()));

         // Create a new (empty) texture
        Texture2D newTexture = new Texture2D(oldTexture.width, oldTexture.height, newFormat, false);
        // Set the pixels
        newTexture.SetPixels(oldTexture.GetPixels());
        // Apply the changes
        newTexture.Apply();

        return newTexture;
    }

    /// <summary>
    /// Writes JPG unless toPNG is true, creating missing directories first; returns false after
    /// logging on bad input or on any I/O or encoding exception.
    /// </summary>
    public static bool SaveToFile(Texture2D tex, string path, bool toPNG = false)
    {
        if (string.IsNullOrEmpty(path) || tex == null)
        {
            Debug.LogError("save texture: texture or filename is empty");
            return false;
        }

        try
        {
            // For a bare file name this is empty, so no directory is created and the file lands in
            // the current working directory.
            string directory = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }
            if (toPNG)
            {
                File.WriteAllBytes(path, tex.EncodeToPNG());
            }
            else
            {
                File.WriteAllBytes(path, tex.EncodeToJPG());
            }

            return true;
        }
        catch (Exception ex)
        {
            Debug.LogError(ex.Message + "; can't save texture from file " + path);
            return false;
        }
    }

    public static Sprite GetSprite(Texture2D tex)
    {
        if (tex == null)
        {
            return null;
        }

        // The sprite covers the whole texture, has its pivot at the center and takes the texture's
        // name.
        Sprite newSpr = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
        newSpr.name = tex.name;
        return newSpr;
    }

    public static Sprite GetSprite(string path)
    {
        // A failed load gives null, which the Texture2D overload passes straight through.
        return GetSprite(LoadFromFile(path));
    }

    /// <summary>
    /// Must be run with StartCoroutine. It retries every 20 seconds for as long as the request
    /// reports an error, with no attempt limit, so an unreachable URL keeps it running.
    /// </summary>
    public static IEnumerator DownloadTexture(string fromURL, Action<Texture2D> callback)
    {
        WWW www;
        bool wwwFailed;
        do
        {
            www = new WWW(fromURL);
            yield return www;
            wwwFailed = !string.IsNullOrEmpty(www.error);
            if (wwwFailed)
            {
                Debug.Log(string.Format("error: DownloadTexture or URL {0} failed (error message: {1}), retrying: ", fromURL, www.error));
                yield return new WaitForSeconds(20f);
            }
        } while (wwwFailed);

        Texture2D downloaded = www.texture;
        Texture2D texTexture = new Texture2D(downloaded.width, downloaded.height, TextureFormat.RGBA32, false);
        UnityEngine.Object.Destroy(downloaded);
        www.LoadImageIntoTexture(texTexture);
        www.Dispose();

        if (callback != null && texTexture != null)
        {
            callback(texTexture);
        }
    }

    /// <summary>
    /// Scales only when a side exceeds maxSize, keeping the aspect ratio with integer division:
    /// 4000x3000 at 2048 becomes 2048x1536. Returns the reference it was given, null included.
    /// </summary>
    public static Texture2D LimitTextureSize(Texture2D aTex, int maxSize = 2048)
    {
        if (aTex != null)
        {
            if (aTex.width > maxSize || aTex.height > maxSize)
            {
                int newW = maxSize;
                int newH = maxSize;
                if (aTex.width > aTex.height)
                {
                    newH = aTex.height * newW / aTex.width;
                }
                else
                {
                    newW = aTex.width * newH / aTex.height;
                }
                TextureScale.Bilinear(aTex, newW, newH);
            }
        }
        return aTex;
    }

    public static Texture2D CreateColorGradient(Color fromColor, Color toColor, bool horizontal)
    {
        try
        {
            // With 256 colors each step is a 255th of the difference, so index 0 is fromColor and
            // index 255 lands on toColor.
            int rgbaRanges = 256;
            Color colorStep;
            colorStep.r = (toColor.r - fromColor.r) / (rgbaRanges - 1);
            colorStep.g = (toColor.g - fromColor.g) / (rgbaRanges - 1);
            colorStep.b = (toColor.b - fromColor.b) / (rgbaRanges - 1);
            colorStep.a = (toColor.a - fromColor.a) / (rgbaRanges - 1);

            Color32[] colorArr = new Color32[rgbaRanges];
            Texture2D gradient1pxTex = null;

            for (int x = 0; x < rgbaRanges; x++)
            {
                Color temp = fromColor;
                temp.r += x * colorStep.r;
                temp.g += x * colorStep.g;
                temp.b += x * colorStep.b;
                temp.a += x * colorStep.a;
                // Color converts to Color32 here, clamping each channel to 0..255.
                colorArr[x] = temp;
            }

            if (horizontal)
            {
                gradient1pxTex = new Texture2D(rgbaRanges, 1, TextureFormat.RGBA32, false);
                gradient1pxTex.name = "ColorGradientHorizontal";
            }
            else
            {
                gradient1pxTex = new Texture2D(1, rgbaRanges, TextureFormat.RGBA32, false);
                gradient1pxTex.name = "ColorGradientVertical";
            }

            gradient1pxTex.SetPixels32(colorArr);
            gradient1pxTex.Apply();
            // Point filtering keeps every sample on one of the 256 steps instead of blending
            // neighbours.
            gradient1pxTex.filterMode = FilterMode.Point;

            return gradient1pxTex;
        }
        catch (Exception e)
        {
            Debug.LogError(e.Message + "; at TextureFunctions.CreateColorGradient");
        }
        return null;
    }
}
