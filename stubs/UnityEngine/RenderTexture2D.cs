// Stand-in for Unity's Texture2D and ImageConversion: real pixel arrays, real PNG and baseline JPEG files.
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    // Pixels are kept bottom row first, as Unity hands them out.
    public class Texture2D : Texture
    {
        int w, h;
        Color[] pixels;

        // Used for the blank placeholder that Resources hands out for missing art.
        Texture2D() : this(1, 1) { }

        public Texture2D(int width, int height)
        {
            w = width; h = height;
            pixels = new Color[w * h];
        }

        public override int width => w;
        public override int height => h;

        public Color[] GetPixels() => (Color[])pixels.Clone();

        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length != w * h)
                throw new ArgumentException("Texture2D.SetPixels: " + (colors?.Length ?? 0) + " colors given for " + w + "x" + h + " pixels");
            pixels = (Color[])colors.Clone();
        }

        // The pixels are already the texture; there is no GPU copy to upload.
        public void Apply() { }

        internal void Replace(int width, int height, Color[] colors) { w = width; h = height; pixels = colors; }
    }

    // Files go through StbImageSharp / StbImageWriteSharp; they run top row first, textures bottom row first.
    public static class ImageConversion
    {
        static byte[] TopFirstRgba(Texture2D tex)
        {
            int w = tex.width, h = tex.height;
            var px = tex.GetPixels();
            var b = new byte[w * h * 4];
            for (int i = 0; i < px.Length; i++)
            {
                Color32 c = px[(h - 1 - i / w) * w + i % w];
                b[i * 4] = c.r; b[i * 4 + 1] = c.g; b[i * 4 + 2] = c.b; b[i * 4 + 3] = c.a;
            }
            return b;
        }

        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            var o = new MemoryStream();
            new ImageWriter().WritePng(TopFirstRgba(tex), tex.width, tex.height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, o);
            return o.ToArray();
        }

        // Alpha is dropped, as in Unity.
        public static byte[] EncodeToJPG(this Texture2D tex, int quality = 75)
        {
            var o = new MemoryStream();
            new ImageWriter().WriteJpg(TopFirstRgba(tex), tex.width, tex.height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, o, Mathf.Clamp(quality, 1, 100));
            return o.ToArray();
        }

        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable = false)
        {
            ImageResult img;
            try { img = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return false; }
            int w = img.Width, h = img.Height;
            var b = img.Data;
            var px = new Color[w * h];
            for (int i = 0; i < px.Length; i++)
            {
                int j = ((h - 1 - i / w) * w + i % w) * 4;
                px[i] = new Color(b[j] / 255f, b[j + 1] / 255f, b[j + 2] / 255f, b[j + 3] / 255f);
            }
            tex.Replace(w, h, px);
            return true;
        }
    }
}
