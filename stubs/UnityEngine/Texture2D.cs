// Stand-in for UnityEngine.Texture2D and WebCamTexture. Sizes and formats are real; the pixels that
// SetPixel/SetPixels write are kept in memory. Otherwise content is blank, since the renderer is not
// rebuilt: ReadPixels reads the blank screen, EncodeToPNG writes a valid blank PNG of the texture's
// size, LoadImage reads the size from a PNG header, and the camera's frames are blank.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public class Texture2D : Texture
    {
        public TextureFormat format { get; private set; }

        Color[] m_Pixels;

        /// <summary>Row by row from the bottom, as Unity orders them; blank until written.</summary>
        Color[] pixels => m_Pixels ?? (m_Pixels = new Color[width * height]);

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        /// <summary>
        /// mipChain is ignored, so no mip levels are made, unlike Unity, which allocates them when
        /// it is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
        }

        /// <summary>
        /// Leaves the stored pixels as they were, unlike Unity, which copies the screen region into
        /// the texture at destX, destY.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true) { }

        public void Apply(bool updateMipmaps = true) { }

        public void SetPixel(int x, int y, Color color) => pixels[y * width + x] = color;

        public void SetPixels(Color[] colors) => colors.CopyTo(pixels, 0);

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var block = new Color[blockWidth * blockHeight];
            for (int row = 0; row < blockHeight; row++)
            {
                Array.Copy(pixels, (y + row) * width + x, block, row * blockWidth, blockWidth);
            }
            return block;
        }

        /// <summary>The colour at (u, v), 0 to 1 across the texture, mixed from the four nearest pixels; the edges clamp.</summary>
        public Color GetPixelBilinear(float u, float v)
        {
            float x = u * width - 0.5f, y = v * height - 0.5f;
            int x0 = (int)Math.Floor(x), y0 = (int)Math.Floor(y);
            Color[] near = { Pixel(x0, y0), Pixel(x0 + 1, y0), Pixel(x0, y0 + 1), Pixel(x0 + 1, y0 + 1) };
            float Lerp(float a, float b, float t) => a + (b - a) * t;
            float Mix(Func<Color, float> part) => Lerp(Lerp(part(near[0]), part(near[1]), x - x0), Lerp(part(near[2]), part(near[3]), x - x0), y - y0);
            return new Color(Mix(c => c.r), Mix(c => c.g), Mix(c => c.b), Mix(c => c.a));
        }

        Color Pixel(int x, int y) => pixels[Math.Max(0, Math.Min(y, height - 1)) * width + Math.Max(0, Math.Min(x, width - 1))];

        /// <summary>Reads the size of a PNG; false for anything else.</summary>
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length < 24 || data[0] != 0x89 || Encoding.ASCII.GetString(data, 1, 3) != "PNG")
            {
                return false;
            }
            width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            format = data[25] == 6 ? TextureFormat.RGBA32 : TextureFormat.RGB24;
            m_Pixels = null;
            return true;
        }

        /// <summary>
        /// Colours set through SetPixel or SetPixels never reach the output, because every image
        /// row is written as zero bytes; Unity encodes the texture's real contents.
        /// </summary>
        public byte[] EncodeToPNG()
        {
            bool alpha = format != TextureFormat.RGB24;
            int bpp = alpha ? 4 : 3;
            var raw = new byte[(width * bpp + 1) * height];
            byte[] compressed;
            using (var ms = new MemoryStream())
            {
                using (var deflate = new DeflateStream(ms, CompressionMode.Compress, true))
                {
                    deflate.Write(raw, 0, raw.Length);
                }
                compressed = ms.ToArray();
            }
            uint a = 1, b = 0;
            foreach (var x in raw)
            {
                a = (a + x) % 65521;
                b = (b + a) % 65521;
            }
            var idat = new MemoryStream();
            idat.WriteByte(0x78);
            idat.WriteByte(0x9C);
            idat.Write(compressed, 0, compressed.Length);
            WriteUInt(idat, (b << 16) | a);
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            var ihdr = new MemoryStream();
            WriteUInt(ihdr, (uint)width);
            WriteUInt(ihdr, (uint)height);
            ihdr.Write(new byte[] { 8, (byte)(alpha ? 6 : 2), 0, 0, 0 }, 0, 5);
            WriteChunk(png, "IHDR", ihdr.ToArray());
            WriteChunk(png, "IDAT", idat.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void WriteUInt(Stream s, uint v)
        {
            s.WriteByte((byte)(v >> 24));
            s.WriteByte((byte)(v >> 16));
            s.WriteByte((byte)(v >> 8));
            s.WriteByte((byte)v);
        }

        static void WriteChunk(Stream s, string type, byte[] data)
        {
            WriteUInt(s, (uint)data.Length);
            var body = new byte[4 + data.Length];
            Encoding.ASCII.GetBytes(type, 0, 4, body, 0);
            Array.Copy(data, 0, body, 4, data.Length);
            s.Write(body, 0, body.Length);
            uint crc = 0xFFFFFFFF;
            foreach (var x in body)
            {
                crc ^= x;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
                }
            }
            WriteUInt(s, ~crc);
        }
    }

    /// <summary>The device camera: plays at the requested size; its frames are blank.</summary>
    public class WebCamTexture : Texture
    {
        readonly int m_RequestedWidth;
        readonly int m_RequestedHeight;

        public WebCamTexture() : this(640, 480) { }
        public WebCamTexture(int requestedWidth, int requestedHeight) : this(null, requestedWidth, requestedHeight) { }

        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight)
        {
            this.deviceName = deviceName;
            m_RequestedWidth = requestedWidth;
            m_RequestedHeight = requestedHeight;
            width = 16;
            height = 16;
        }

        public string deviceName { get; set; }
        public bool isPlaying { get; private set; }

        /// <summary>
        /// Takes the requested size exactly, whereas Unity picks the nearest mode the device
        /// supports.
        /// </summary>
        public void Play()
        {
            isPlaying = true;
            width = m_RequestedWidth;
            height = m_RequestedHeight;
        }

        public void Stop() => isPlaying = false;

        public Color[] GetPixels() => new Color[width * height];
    }
}
