// Stand-in for Unity's textures and rendering objects. Texture2D keeps real pixels (rows bottom-up,
// as in Unity) and encodes/decodes PNG and JPG through SkiaSharp. Cameras, canvases and animators
// only keep their state: nothing is drawn here.
using System;
using SkiaSharp;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        internal Color32[] pixels;
        public TextureFormat format { get; private set; } = TextureFormat.RGBA32;

        public Texture2D() : this(2, 2) { }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width; this.height = height; format = textureFormat;
            pixels = new Color32[width * height];
        }

        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = color; }
        /// <summary>
        /// GetPixel always clamps coordinates that fall outside the texture in this stub, while
        /// Unity clamps or repeats them according to wrapMode.
        /// </summary>
        public Color GetPixel(int x, int y) => pixels[Math.Clamp(y, 0, height - 1) * width + Math.Clamp(x, 0, width - 1)];
        public void SetPixels(Color[] colors) { for (int i = 0; i < pixels.Length && i < colors.Length; i++) pixels[i] = colors[i]; }
        public void SetPixels32(Color32[] colors) { Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length)); }
        public Color[] GetPixels() => Array.ConvertAll(pixels, c => (Color)c);
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var block = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) block[j * blockWidth + i] = GetPixel(x + i, y + j);
            return block;
        }
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }
        public Color32[] GetPixels32() => (Color32[])pixels.Clone();
        /// <summary>
        /// Both Apply overloads are empty here, so pixel changes take effect as soon as they are
        /// set and there are no mipmaps, unlike Unity, where Apply uploads the pixels to the GPU.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public bool Reinitialize(int w, int h) { width = w; height = h; pixels = new Color32[w * h]; return true; }
        public void LoadRawTextureData(byte[] data)
        {
            for (int i = 0; i < pixels.Length && i * 4 + 3 < data.Length; i++)
                pixels[i] = new Color32(data[i * 4], data[i * 4 + 1], data[i * 4 + 2], data[i * 4 + 3]);
        }
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var rt = RenderTexture.active;
            if (rt == null) return;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    SetPixel(destX + x, destY + y, rt.texture.GetPixel((int)source.x + x, (int)source.y + y));
        }

        public bool LoadImage(byte[] data)
        {
            using var bmp = data == null || data.Length == 0 ? null : SKBitmap.Decode(data);
            if (bmp == null) return false;
            Reinitialize(bmp.Width, bmp.Height);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    var c = bmp.GetPixel(x, height - 1 - y);
                    pixels[y * width + x] = new Color32(c.Red, c.Green, c.Blue, c.Alpha);
                }
            return true;
        }
        public byte[] EncodeToPNG() => Encode(SKEncodedImageFormat.Png, 100);
        public byte[] EncodeToJPG() => Encode(SKEncodedImageFormat.Jpeg, 75);
        public byte[] EncodeToJPG(int quality) => Encode(SKEncodedImageFormat.Jpeg, quality);
        byte[] Encode(SKEncodedImageFormat f, int quality)
        {
            using var bmp = new SKBitmap(width, height, SKColorType.Rgba8888, SKAlphaType.Unpremul);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    var c = pixels[y * width + x];
                    bmp.SetPixel(x, height - 1 - y, new SKColor(c.r, c.g, c.b, c.a));
                }
            using var img = SKImage.FromBitmap(bmp);
            using var d = img.Encode(f, quality);
            return d.ToArray();
        }
    }

    public static class ImageConversion
    {
        public static bool LoadImage(Texture2D tex, byte[] data) => tex.LoadImage(data);
        public static byte[] EncodeToPNG(Texture2D tex) => tex.EncodeToPNG();
        public static byte[] EncodeToJPG(Texture2D tex, int quality = 75) => tex.EncodeToJPG(quality);
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; set; }
        public Rect rect { get; set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect };
    }

    public class Material : Object { public Color color { get; set; } = Color.white; }

    public class RenderTexture : Texture
    {
        internal Texture2D texture;
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; texture = new Texture2D(width, height); }
        public static RenderTexture active { get; set; }
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0) => new RenderTexture(width, height, depthBuffer);
        /// <summary>
        /// ReleaseTemporary does nothing here and GetTemporary always builds a new RenderTexture,
        /// unlike Unity, which pools temporary render textures for reuse.
        /// </summary>
        public static void ReleaseTemporary(RenderTexture temp) { }
        public void Release() { }
    }

    public static class Graphics
    {
        // Scales the source into the destination (nearest pixel).
        public static void Blit(Texture source, RenderTexture dest)
        {
            var src = source as Texture2D ?? (source as RenderTexture)?.texture;
            if (src == null || dest == null) return;
            for (int y = 0; y < dest.height; y++)
                for (int x = 0; x < dest.width; x++)
                    dest.texture.SetPixel(x, y, src.GetPixel(x * src.width / dest.width, y * src.height / dest.height));
        }
    }

    public class Camera : Behaviour
    {
        static Camera main_;
        /// <summary>
        /// When no camera is held, this stub creates a "Main Camera" object, while Unity returns
        /// the first enabled camera tagged MainCamera, or null if there is none.
        /// </summary>
        public static Camera main => main_ ? main_ : (main_ = new GameObject("Main Camera").AddComponent<Camera>());
    }

    public class Canvas : Behaviour
    {
        public float scaleFactor { get; set; } = 1;
        public static void ForceUpdateCanvases() { }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public class Animator : Behaviour
    {
        public string state { get; private set; } = "";
        public readonly System.Collections.Generic.Dictionary<string, bool> bools = new System.Collections.Generic.Dictionary<string, bool>();
        public void Play(string stateName) => state = stateName;
        public void Play(string stateName, int layer) => state = stateName;
        public void SetBool(string name, bool value) => bools[name] = value;
        /// <summary>
        /// SetTrigger ignores its argument in this stub, and Play only records the state name,
        /// while Unity's Animator runs the state machine.
        /// </summary>
        public void SetTrigger(string name) { }
    }

    // Android's Java bridge: no Java VM here, so every call answers the default.
    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args) { }
        public void Call(string methodName, params object[] args) { }
        public T Call<T>(string methodName, params object[] args) => default;
        public T CallStatic<T>(string methodName, params object[] args) => default;
        public void CallStatic(string methodName, params object[] args) { }
        public T GetStatic<T>(string fieldName) => default;
        public IntPtr GetRawObject() => IntPtr.Zero;
        public void Dispose() { }
    }
    public class AndroidJavaClass : AndroidJavaObject { public AndroidJavaClass(string className) : base(className) { } }
    public static class AndroidJNI { }
    public static class AndroidJNIHelper { public static T ConvertFromJNIArray<T>(IntPtr array) => default; }
}

// Imported by the scripts, never used: each namespace needs one type to exist.
namespace UnityEngine.Android { public static class AndroidGame { } }
namespace UnityEngine.Rendering { public enum ShadowCastingMode { Off, On } }
namespace UnityEngine.Animations { public enum Axis { None, X, Y, Z } }
namespace UnityEngine.SocialPlatforms { public interface ISocialPlatform { } }
namespace UnityEngine.UIElements { public enum DisplayStyle { Flex, None } }
namespace UnityEngine.Windows { public static class Directory { } }
namespace Unity.VisualScripting
{
    using System.Collections.Generic;
    public static class LinqUtility
    {
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items) { foreach (var i in items) collection.Add(i); }
    }
}
