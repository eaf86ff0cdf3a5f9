// Stands in for the Unity engine: textures with real RGBA pixels, JPEG/PNG coding, sprites, render textures and the tablet's webcam.
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    // Pixels are RGBA bytes, rows bottom-up as in Unity (index = y * width + x).
    public class Texture : Object
    {
        internal int w, h;
        internal byte[] data = new byte[0];

        public virtual int width => w;
        public virtual int height => h;

        internal void Alloc(int width, int height)
        {
            w = Math.Max(width, 0); h = Math.Max(height, 0);
            data = new byte[w * h * 4];
        }

        internal Color GetAt(int x, int y)
        {
            int i = (y * w + x) * 4;
            return new Color32(data[i], data[i + 1], data[i + 2], data[i + 3]);
        }

        internal void SetAt(int x, int y, Color c)
        {
            Color32 p = c;
            int i = (y * w + x) * 4;
            data[i] = p.r; data[i + 1] = p.g; data[i + 2] = p.b; data[i + 3] = p.a;
        }

        internal void Fill(Color c) { for (int y = 0; y < h; y++) for (int x = 0; x < w; x++) SetAt(x, y, c); }
    }

    public class Texture2D : Texture
    {
        public TextureFormat format { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        /// <summary>
        /// mipChain is ignored and pixels are always stored as four RGBA bytes whatever the format,
        /// whereas Unity allocates mip levels and stores the chosen format.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            format = textureFormat;
            Alloc(width, height);
        }

        public Color GetPixel(int x, int y) => w == 0 || h == 0 ? Color.clear : GetAt(Mathf.Clamp(x, 0, w - 1), Mathf.Clamp(y, 0, h - 1));
        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < w && y < h) SetAt(x, y, color); }
        public Color[] GetPixels() => GetPixels(0, 0, w, h);

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            if (x < 0 || y < 0 || x + blockWidth > w || y + blockHeight > h) throw new ArgumentException("Texture rectangle is out of bounds");
            var c = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) c[j * blockWidth + i] = GetAt(x + i, y + j);
            return c;
        }

        public void SetPixels(Color[] colors) => SetPixels(0, 0, w, h, colors);

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            if (colors == null || colors.Length < blockWidth * blockHeight) throw new ArgumentException("SetPixels called with invalid number of pixels in the array");
            if (x < 0 || y < 0 || x + blockWidth > w || y + blockHeight > h) throw new ArgumentException("Texture rectangle is out of bounds");
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) SetAt(x + i, y + j, colors[j * blockWidth + i]);
        }

        public bool Resize(int width, int height) { Alloc(width, height); return true; }

        /// <summary>
        /// Does nothing here, as the byte array is already what every read uses; in Unity, Apply
        /// uploads the changed pixels to the GPU.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }

        // Copies a rectangle of RenderTexture.active (bottom-left origin) to (destX, destY).
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var src = RenderTexture.active;
            // With no active render texture this copies nothing; Unity reads from the screen in
            // that case.
            if (src == null) return;
            int sx = (int)source.x, sy = (int)source.y, sw = (int)source.width, sh = (int)source.height;
            for (int j = 0; j < sh; j++)
                for (int i = 0; i < sw; i++)
                {
                    int fx = sx + i, fy = sy + j, tx = destX + i, ty = destY + j;
                    if (fx >= 0 && fy >= 0 && fx < src.w && fy < src.h && tx >= 0 && ty >= 0 && tx < w && ty < h)
                        SetAt(tx, ty, src.GetAt(fx, fy));
                }
        }
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) => ReadPixels(source, destX, destY);

        // Stb works top-down; Unity's rows are bottom-up.
        internal static byte[] FlipRows(byte[] src, int width, int height)
        {
            var dst = new byte[src.Length];
            int row = width * 4;
            for (int y = 0; y < height; y++) Buffer.BlockCopy(src, y * row, dst, (height - 1 - y) * row, row);
            return dst;
        }
    }

    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data) => LoadImage(tex, data, false);

        /// <summary>
        /// markNonReadable is ignored, so the texture stays readable; in Unity, passing true frees
        /// the CPU copy and later pixel reads fail.
        /// </summary>
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            if (tex == null || data == null || data.Length == 0) return false;
            ImageResult img;
            try { img = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return false; }
            if (img == null || img.Data == null) return false;
            tex.w = img.Width; tex.h = img.Height;
            tex.data = Texture2D.FlipRows(img.Data, img.Width, img.Height);
            return true;
        }

        public static byte[] EncodeToJPG(this Texture2D tex) => EncodeToJPG(tex, 75);

        public static byte[] EncodeToJPG(this Texture2D tex, int quality)
        {
            using (var ms = new MemoryStream())
            {
                new ImageWriter().WriteJpg(Texture2D.FlipRows(tex.data, tex.w, tex.h), tex.w, tex.h, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms, Mathf.Clamp(quality, 1, 100));
                return ms.ToArray();
            }
        }

        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            using (var ms = new MemoryStream())
            {
                new ImageWriter().WritePng(Texture2D.FlipRows(tex.data, tex.w, tex.h), tex.w, tex.h, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
                return ms.ToArray();
            }
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            if (texture == null) throw new ArgumentNullException(nameof(texture));
            // Like Unity, pivot is given normalised and read back in pixels.
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        public int depth { get; set; }

        public RenderTexture(int width, int height, int depth)
        {
            this.depth = depth;
            Alloc(width, height);
        }
    }

    public struct WebCamDevice
    {
        internal WebCamDevice(string name) { this.name = name; isFrontFacing = false; }
        public string name { get; }
        public bool isFrontFacing { get; }
    }

    // A plain stand-in camera: while playing it gives a generated picture (a gradient with a bar that moves with time).
    public class WebCamTexture : Texture
    {
        /// <summary>
        /// One fixed device is always listed, while Unity lists the cameras actually present.
        /// </summary>
        static readonly WebCamDevice[] all = { new WebCamDevice("Stand-in Camera") };
        public static WebCamDevice[] devices => (WebCamDevice[])all.Clone();

        public string deviceName { get; set; }
        public bool isPlaying { get; private set; }
        public int requestedWidth { get; }
        public int requestedHeight { get; }
        public float requestedFPS { get; }

        public WebCamTexture() : this(all[0].name, 640, 480, 30) { }
        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight, int requestedFPS)
        {
            this.deviceName = deviceName;
            this.requestedWidth = requestedWidth > 0 ? requestedWidth : 640;
            this.requestedHeight = requestedHeight > 0 ? requestedHeight : 480;
            this.requestedFPS = requestedFPS;
            // Pixels are allocated at the requested size at once, so width and height report it
            // before Play; Unity's WebCamTexture reports a small placeholder size until the camera
            // delivers frames.
            Alloc(this.requestedWidth, this.requestedHeight);
        }

        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;

        public Color[] GetPixels()
        {
            if (isPlaying) Generate();
            var c = new Color[w * h];
            for (int y = 0; y < h; y++) for (int x = 0; x < w; x++) c[y * w + x] = GetAt(x, y);
            return c;
        }

        void Generate()
        {
            int bar = (int)(DateTime.UtcNow.TimeOfDay.TotalSeconds * 60 % Math.Max(w, 1));
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    int i = (y * w + x) * 4;
                    bool onBar = Math.Abs(x - bar) < Math.Max(w / 40, 2);
                    data[i] = onBar ? (byte)255 : (byte)(x * 255 / Math.Max(w - 1, 1));
                    data[i + 1] = onBar ? (byte)255 : (byte)(y * 255 / Math.Max(h - 1, 1));
                    data[i + 2] = onBar ? (byte)255 : (byte)128;
                    data[i + 3] = 255;
                }
        }
    }
}
