// Stand-in for Unity's textures, sprites, lights, lines, LOD groups, reflection probes, RenderSettings, Graphics and GL (see README).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14,
        PVRTC_RGBA2 = 31, PVRTC_RGBA4 = 33, ATC_RGBA8 = 36, ETC2_RGBA8 = 47,
    }

    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum SpriteMeshType { FullRect = 0, Tight = 1 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public int anisoLevel { get; set; } = 1;
    }

    /// <summary>Keeps its pixels (row 0 at the bottom, as in Unity).</summary>
    public class Texture2D : Texture
    {
        Color[] pixels;

        Texture2D() : this(1, 1) { }  // a blank asset (asset bundles, Resources)
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height, format, mipmap, false) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear)
        {
            name = "";
            this.format = format;
            Resize(width, height);
        }

        public TextureFormat format { get; private set; }

        void Resize(int width, int height)
        {
            base.width = Math.Max(1, width);
            base.height = Math.Max(1, height);
            pixels = new Color[base.width * base.height];
        }

        int Index(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Clamp) { x = Mathf.Clamp(x, 0, width - 1); y = Mathf.Clamp(y, 0, height - 1); }
            else { x = ((x % width) + width) % width; y = ((y % height) + height) % height; }
            return y * width + x;
        }

        public void SetPixel(int x, int y, Color color) => pixels[Index(x, y)] = color;
        public Color[] GetPixels() => (Color[])pixels.Clone();
        public void SetPixels(Color[] colors)
        {
            if (colors.Length != pixels.Length) throw new ArgumentException("Array size must be at least width*height");
            pixels = (Color[])colors.Clone();
        }
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) pixels[(y + j) * width + x + i] = colors[j * blockWidth + i];
        }

        /// <summary>
        /// Pixels set here can be read back at once; Unity's Apply uploads them to the GPU, which
        /// has no counterpart here.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

        /// <summary>Takes the size from a PNG or JPEG header and, as Unity does, turns the format to
        /// ARGB32 (PNG) or RGB24 (JPEG); the pixels are not decoded.</summary>
        public bool LoadImage(byte[] data)
        {
            if (data == null || !ImageSize(data, out int w, out int h, out bool png)) return false;
            format = png ? TextureFormat.ARGB32 : TextureFormat.RGB24;
            // Resize replaces the pixel array, so after a successful load every pixel is the
            // default Color with all channels 0, not the image's colours.
            Resize(w, h);
            return true;
        }

        static bool ImageSize(byte[] d, out int w, out int h, out bool png)
        {
            w = h = 0;
            png = d.Length >= 4 && d[0] == 0x89;
            if (d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
            {
                w = d[16] << 24 | d[17] << 16 | d[18] << 8 | d[19];
                h = d[20] << 24 | d[21] << 16 | d[22] << 8 | d[23];
                return true;
            }
            if (d.Length >= 4 && d[0] == 0xFF && d[1] == 0xD8)
            {
                for (int i = 2; i + 9 < d.Length;)
                {
                    if (d[i] != 0xFF) { i++; continue; }
                    byte marker = d[i + 1];
                    int len = d[i + 2] << 8 | d[i + 3];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        h = d[i + 5] << 8 | d[i + 6];
                        w = d[i + 7] << 8 | d[i + 8];
                        return true;
                    }
                    i += 2 + len;
                }
            }
            return false;
        }
    }

    public class RenderTexture : Texture { }

    public sealed class Sprite : Object
    {
        Sprite() { }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        /// <summary>pivot is given normalised (0..1 of the rect) and kept in pixels, as in Unity.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0,
            SpriteMeshType meshType = SpriteMeshType.Tight, Vector4 border = default) =>
            new Sprite
            {
                name = texture != null ? texture.name : "", texture = texture, rect = rect,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit,
            };
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3 }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
    }

    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[2];

        public int positionCount { get => points.Length; set => Array.Resize(ref points, value); }
        /// <summary>
        /// An index outside positionCount throws here, whereas Unity logs an out-of-bounds error
        /// and carries on.
        /// </summary>
        public void SetPosition(int index, Vector3 position) => points[index] = position;
        public Vector3 GetPosition(int index) => points[index];
    }

    public class LODGroup : Component { }

    public static class RenderSettings
    {
        static RenderSettings() => EngineLoop.Resetting += () => skybox = null;

        public static Material skybox { get; set; }
    }

    /// <summary>Drawing is not done here: the calls return without effect.</summary>
    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
    }

    public static class GL
    {
        public const int QUADS = 7;
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadOrtho() { }
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Color(Color c) { }
        public static void TexCoord(Vector3 v) { }
        public static void Vertex3(float x, float y, float z) { }
    }
}

namespace UnityEngine.Rendering
{
    public enum ReflectionProbeMode { Baked = 0, Realtime = 1, Custom = 2 }
    public enum ReflectionProbeRefreshMode { OnAwake = 0, EveryFrame = 1, ViaScripting = 2 }
    public enum ReflectionProbeClearFlags { Skybox = 1, SolidColor = 2 }
    public enum ReflectionProbeTimeSlicingMode { AllFacesAtOnce = 0, IndividualFaces = 1, NoTimeSlicing = 2 }
}

namespace UnityEngine
{
    public class ReflectionProbe : Behaviour
    {
        int renders;

        public Rendering.ReflectionProbeMode mode { get; set; } = Rendering.ReflectionProbeMode.Baked;
        public Rendering.ReflectionProbeRefreshMode refreshMode { get; set; }
        public Rendering.ReflectionProbeClearFlags clearFlags { get; set; } = Rendering.ReflectionProbeClearFlags.Skybox;
        public Rendering.ReflectionProbeTimeSlicingMode timeSlicingMode { get; set; }
        public Color backgroundColor { get; set; }
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public int resolution { get; set; } = 128;
        public bool hdr { get; set; } = true;
        public int cullingMask { get; set; } = -1;

        /// <summary>Returns a new render id; nothing is drawn.</summary>
        public int RenderProbe() => ++renders;
    }
}
