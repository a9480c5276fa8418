// Stand-in for the Unity engine: Texture, Texture2D (a plain pixel buffer), RenderTexture and ImageConversion. Written from the project's callers; not Unity's code.
using System;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width { get; internal set; }

        public int height { get; internal set; }

        public Vector2 texelSize
        {
            get { return new Vector2(1f / width, 1f / height); }
        }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public class Texture2D : Texture
    {
        static Texture2D sWhite;

        // Row by row from the bottom-left, as Unity orders pixels.
        internal Color[] Pixels;

        public Texture2D(int width, int height)
        {
            Resize(width, height);
        }

        /// <summary>
        /// Format and mip chain are ignored, unlike Unity; pixels are always kept as Color values.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            Resize(width, height);
        }

        public static Texture2D whiteTexture
        {
            get
            {
                if ((object)sWhite == null)
                {
                    sWhite = new Texture2D(4, 4);
                    for (int i = 0; i < sWhite.Pixels.Length; i++)
                    {
                        sWhite.Pixels[i] = Color.white;
                    }
                }
                return sWhite;
            }
        }

        internal void Resize(int w, int h)
        {
            if (w <= 0 || h <= 0)
            {
                throw new ArgumentException("Texture2D size must be positive: " + w + "x" + h);
            }
            width = w;
            height = h;
            Pixels = new Color[w * h];
        }

        // Out-of-range coordinates wrap, as with the default Repeat wrap mode.
        public Color GetPixel(int x, int y)
        {
            x = ((x % width) + width) % width;
            y = ((y % height) + height) % height;
            return Pixels[y * width + x];
        }

        public void SetPixel(int x, int y, Color color)
        {
            // Out-of-range writes are dropped here, while Unity clamps or repeats them by wrap
            // mode.
            if (x >= 0 && x < width && y >= 0 && y < height)
            {
                Pixels[y * width + x] = color;
            }
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            if (x < 0 || y < 0 || blockWidth < 0 || blockHeight < 0 || x + blockWidth > width || y + blockHeight > height)
            {
                throw new ArgumentException("Texture rectangle is out of bounds");
            }
            var result = new Color[blockWidth * blockHeight];
            for (int row = 0; row < blockHeight; row++)
            {
                Array.Copy(Pixels, (y + row) * width + x, result, row * blockWidth, blockWidth);
            }
            return result;
        }

        public void SetPixels(Color[] colors)
        {
            if (colors.Length < Pixels.Length)
            {
                throw new ArgumentException("SetPixels needs " + Pixels.Length + " colors, got " + colors.Length);
            }
            Array.Copy(colors, Pixels, Pixels.Length);
        }

        /// <summary>
        /// Empty, unlike Unity, which uploads the pixels to the GPU; here the array is the only
        /// copy.
        /// </summary>
        public void Apply()
        {
        }

        // Nothing is ever rendered, so there is nothing to read back.
        public void ReadPixels(Rect source, int destX, int destY)
        {
        }
    }

    public class RenderTexture : Texture
    {
        bool mCreated;

        /// <summary>
        /// Depth and format are dropped, while Unity keeps them.
        /// </summary>
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth)
        {
        }

        public static RenderTexture active { get; set; }

        /// <summary>
        /// Only sets a flag and always succeeds, while Unity allocates the GPU resource and can
        /// fail.
        /// </summary>
        public bool Create()
        {
            mCreated = true;
            return true;
        }

        public bool IsCreated()
        {
            return mCreated;
        }

        internal static void Reset()
        {
            active = null;
        }
    }

    public static class ImageConversion
    {
        static readonly byte[] sPngSignature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

        // Reads only the size from the PNG's IHDR chunk; the pixels stay transparent.
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            // JPEG data, which Unity also decodes, fails the signature check and returns false
            // here.
            if (data == null || data.Length < 24)
            {
                return false;
            }
            for (int i = 0; i < sPngSignature.Length; i++)
            {
                if (data[i] != sPngSignature[i])
                {
                    return false;
                }
            }
            if (data[12] != 'I' || data[13] != 'H' || data[14] != 'D' || data[15] != 'R')
            {
                return false;
            }
            int w = ReadBigEndian(data, 16);
            int h = ReadBigEndian(data, 20);
            if (w <= 0 || h <= 0)
            {
                return false;
            }
            tex.Resize(w, h);
            return true;
        }

        static int ReadBigEndian(byte[] data, int at)
        {
            return (data[at] << 24) | (data[at + 1] << 16) | (data[at + 2] << 8) | data[at + 3];
        }
    }
}
