// Stand-in for Unity's Texture, Texture2D, RenderTexture and Sprite (not the engine): pixels and settings are held, nothing is drawn.
using System;

namespace UnityEngine
{
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum TextureFormat { RGBA32 = 4 }
    public enum RenderTextureFormat { Default = 7 }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        readonly Color[] _px;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        /// <summary>
        /// Format and mip chain are ignored: pixels are kept as one Color per texel with no mip
        /// levels, whatever format is asked for.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            _px = new Color[Math.Max(0, width * height)];
        }

        public void SetPixel(int x, int y, Color color) => _px[Index(x, y)] = color;

        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length != _px.Length) throw new ArgumentException("SetPixels32 needs width*height colours");
            for (int i = 0; i < _px.Length; i++) _px[i] = colors[i];
        }

        /// <summary>
        /// Empty here, as nothing is drawn; Unity uploads the written pixels to the GPU only on
        /// Apply.
        /// </summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

        // Coordinates clamp or repeat by wrapMode, as Unity's SetPixel does.
        int Index(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Clamp) { x = Math.Clamp(x, 0, width - 1); y = Math.Clamp(y, 0, height - 1); }
            else { x = ((x % width) + width) % width; y = ((y % height) + height) % height; }
            return y * width + x;
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { this.width = width; this.height = height; }
        public void Release() { }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }

        Sprite() { }

        // pivot is given normalised and kept in pixels, as Unity's Sprite.pivot reports it.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), name = texture != null ? texture.name : "" };
    }
}
