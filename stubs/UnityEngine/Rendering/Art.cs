// Stand-in for UnityEngine's art assets: Texture, Texture2D, RenderTexture, Sprite, Font, TextMesh.
// Resources.Load makes blank ones with the parameterless constructors; a Texture2D keeps its pixels.
using System;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4 }

    public enum RenderTextureFormat { ARGBFloat = 11 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        Color[] _pixels = new Color[0];

        public Texture2D() { }
        /// <summary>
        /// textureFormat and mipChain are ignored; pixels are always kept as Color values.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            base.width = width;
            base.height = height;
            _pixels = new Color[width * height];
        }

        public Color[] GetPixels() => (Color[])_pixels.Clone();

        public void SetPixels(Color[] colors)
        {
            if (colors.Length != _pixels.Length)
                throw new ArgumentException("Texture2D.SetPixels: " + colors.Length + " colours given for " + _pixels.Length + " pixels.");
            _pixels = (Color[])colors.Clone();
        }

        /// <summary>
        /// Nothing is uploaded; in Unity, Apply sends the pixels to the GPU.
        /// </summary>
        public void Apply() { }
    }

    public struct RenderTextureDescriptor
    {
        public int width;
        public int height;
        public RenderTextureFormat colorFormat;
        public int depthBufferBits;
        public int msaaSamples;
        public bool sRGB;
        public bool useMipMap;
        public bool autoGenerateMips;
        public bool enableRandomWrite;

        public RenderTextureDescriptor(int width, int height, RenderTextureFormat colorFormat)
        {
            this = default;
            this.width = width;
            this.height = height;
            this.colorFormat = colorFormat;
            msaaSamples = 1;
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTextureDescriptor descriptor { get; private set; }

        public RenderTexture() { }
        public RenderTexture(RenderTextureDescriptor desc)
        {
            descriptor = desc;
            width = desc.width;
            height = desc.height;
        }

        public void Release() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        /// <summary>
        /// pivot is ignored and not kept.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            new Sprite { texture = texture, rect = rect, name = texture != null ? texture.name : "" };
    }

    public class Font : Object
    {
        // No font files here: a placeholder named after the first wanted name.
        public static Font CreateDynamicFontFromOSFont(string[] fontnames, int size) =>
            new Font { name = fontnames.Length > 0 ? fontnames[0] : "" };
    }

    public class TextMesh : Component
    {
        public string text { get; set; } = "";
        public int fontSize { get; set; }
    }
}
