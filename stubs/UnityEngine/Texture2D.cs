// Stand-in for the Unity engine's textures: Texture, Texture2D (pixels kept in memory), TextureFormat, FilterMode.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine {
    public enum TextureFormat {
        Alpha8 = 1,
        ARGB4444 = 2,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        RGB565 = 7
    }

    public enum FilterMode {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2
    }

    public class Texture : Object {
        public virtual int width { get { return 0; } }
        public virtual int height { get { return 0; } }
        public FilterMode filterMode { get; set; }

        public Texture() {
            filterMode = FilterMode.Bilinear;
        }
    }

    public class Texture2D : Texture {
        readonly int m_Width;
        readonly int m_Height;
        readonly TextureFormat m_Format;
        // Row-major from the bottom row, as Unity's GetPixels; null until a pixel is written.
        Color[] m_Pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) {
        }

        /// <summary>
        /// mipmap is ignored and a single level is kept, where Unity allocates a full mip chain
        /// when it is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) {
            m_Width = width;
            m_Height = height;
            m_Format = format;
        }

        public override int width {
            get { return m_Width; }
        }

        public override int height {
            get { return m_Height; }
        }

        public TextureFormat format {
            get { return m_Format; }
        }

        bool HasAlpha {
            get { return m_Format != TextureFormat.RGB24 && m_Format != TextureFormat.RGB565; }
        }

        Color[] Pixels {
            get {
                if (m_Pixels == null) {
                    m_Pixels = new Color[m_Width * m_Height];
                    if (!HasAlpha) {
                        for (int i = 0; i < m_Pixels.Length; i++) {
                            m_Pixels[i].a = 1f;
                        }
                    }
                }
                return m_Pixels;
            }
        }

        Color Stored(Color c) {
            if (!HasAlpha) {
                c.a = 1f;
            }
            return c;
        }

        // Coordinates outside the texture repeat, as with Unity's default wrap mode.
        static int Wrap(int v, int size) {
            int r = v % size;
            return r < 0 ? r + size : r;
        }

        public Color GetPixel(int x, int y) {
            if (m_Width == 0 || m_Height == 0) {
                return new Color(0f, 0f, 0f, 0f);
            }
            if (m_Pixels == null) {
                return HasAlpha ? new Color(0f, 0f, 0f, 0f) : new Color(0f, 0f, 0f, 1f);
            }
            return m_Pixels[Wrap(y, m_Height) * m_Width + Wrap(x, m_Width)];
        }

        /// Bilinear sample at normalized coordinates (0..1 across the texture).
        public Color GetPixelBilinear(float u, float v) {
            float fx = u * m_Width - 0.5f;
            float fy = v * m_Height - 0.5f;
            int x0 = (int)Math.Floor(fx);
            int y0 = (int)Math.Floor(fy);
            float tx = fx - x0;
            float ty = fy - y0;
            Color c00 = GetPixel(x0, y0);
            Color c10 = GetPixel(x0 + 1, y0);
            Color c01 = GetPixel(x0, y0 + 1);
            Color c11 = GetPixel(x0 + 1, y0 + 1);
            return Lerp(Lerp(c00, c10, tx), Lerp(c01, c11, tx), ty);
        }

        static Color Lerp(Color a, Color b, float t) {
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }

        public Color[] GetPixels() {
            return (Color[])Pixels.Clone();
        }

        public void SetPixel(int x, int y, Color color) {
            // Out-of-range coordinates are dropped here, where Unity clamps or repeats them by the
            // texture's wrap mode.
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) {
                return;
            }
            Pixels[y * m_Width + x] = Stored(color);
        }

        public void SetPixels(Color[] colors) {
            if (colors.Length != m_Width * m_Height) {
                throw new ArgumentException("Array size must be at least width*height");
            }
            Color[] pixels = Pixels;
            for (int i = 0; i < pixels.Length; i++) {
                pixels[i] = Stored(colors[i]);
            }
        }

        /// Copies a screen rect into the texture at (destX, destY). The stand-in has no frame buffer,
        /// so the screen reads as opaque black.
        public void ReadPixels(Rect source, int destX, int destY) {
            int w = (int)source.width;
            int h = (int)source.height;
            for (int y = 0; y < h; y++) {
                for (int x = 0; x < w; x++) {
                    SetPixel(destX + x, destY + y, new Color(0f, 0f, 0f, 1f));
                }
            }
        }

        /// Uploads to the GPU in Unity; the stand-in keeps everything in memory.
        public void Apply() {
        }

        public void Apply(bool updateMipmaps) {
        }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) {
        }

        /// The pixels as an 8-bit RGBA (or RGB for formats without alpha) PNG file.
        public byte[] EncodeToPNG() {
            int channels = HasAlpha ? 4 : 3;
            byte[] raw = new byte[m_Height * (1 + m_Width * channels)];
            int o = 0;
            for (int row = m_Height - 1; row >= 0; row--) {
                raw[o++] = 0;
                for (int x = 0; x < m_Width; x++) {
                    Color c = GetPixel(x, row);
                    raw[o++] = ToByte(c.r);
                    raw[o++] = ToByte(c.g);
                    raw[o++] = ToByte(c.b);
                    if (channels == 4) {
                        raw[o++] = ToByte(c.a);
                    }
                }
            }
            byte[] compressed;
            using (MemoryStream ms = new MemoryStream()) {
                using (ZLibStream z = new ZLibStream(ms, CompressionLevel.Optimal, true)) {
                    z.Write(raw, 0, raw.Length);
                }
                compressed = ms.ToArray();
            }
            using (MemoryStream png = new MemoryStream()) {
                png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
                byte[] ihdr = new byte[13];
                WriteBigEndian(ihdr, 0, (uint)m_Width);
                WriteBigEndian(ihdr, 4, (uint)m_Height);
                ihdr[8] = 8;
                ihdr[9] = (byte)(channels == 4 ? 6 : 2);
                WriteChunk(png, "IHDR", ihdr);
                WriteChunk(png, "IDAT", compressed);
                WriteChunk(png, "IEND", new byte[0]);
                return png.ToArray();
            }
        }

        static byte ToByte(float v) {
            return (byte)Math.Round(Math.Clamp(v, 0f, 1f) * 255f);
        }

        static void WriteBigEndian(byte[] buffer, int offset, uint value) {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        static void WriteChunk(Stream s, string type, byte[] data) {
            byte[] header = new byte[8];
            WriteBigEndian(header, 0, (uint)data.Length);
            for (int i = 0; i < 4; i++) {
                header[4 + i] = (byte)type[i];
            }
            s.Write(header, 0, 8);
            s.Write(data, 0, data.Length);
            uint crc = Crc32(header, 4, 4, 0xFFFFFFFFu);
            crc = Crc32(data, 0, data.Length, crc) ^ 0xFFFFFFFFu;
            byte[] tail = new byte[4];
            WriteBigEndian(tail, 0, crc);
            s.Write(tail, 0, 4);
        }

        static uint[] s_CrcTable;

        static uint Crc32(byte[] data, int offset, int count, uint crc) {
            if (s_CrcTable == null) {
                uint[] table = new uint[256];
                for (uint n = 0; n < 256; n++) {
                    uint c = n;
                    for (int k = 0; k < 8; k++) {
                        c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    }
                    table[n] = c;
                }
                s_CrcTable = table;
            }
            for (int i = offset; i < offset + count; i++) {
                crc = s_CrcTable[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
            }
            return crc;
        }

        /// A texture for an image file: its size is read from the PNG or JPEG header, its pixels are not decoded.
        internal static Texture2D FromImageFile(byte[] data, string name) {
            int w = 0;
            int h = 0;
            if (data.Length >= 24 && data[0] == 0x89 && data[1] == 0x50 && data[2] == 0x4E && data[3] == 0x47) {
                w = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
                h = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            } else if (data.Length >= 4 && data[0] == 0xFF && data[1] == 0xD8) {
                int i = 2;
                while (i + 9 < data.Length) {
                    if (data[i] != 0xFF) {
                        i++;
                        continue;
                    }
                    byte marker = data[i + 1];
                    int length = (data[i + 2] << 8) | data[i + 3];
                    bool sof = marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC;
                    if (sof) {
                        h = (data[i + 5] << 8) | data[i + 6];
                        w = (data[i + 7] << 8) | data[i + 8];
                        break;
                    }
                    i += 2 + length;
                }
            }
            Texture2D texture = new Texture2D(w, h);
            texture.name = name;
            return texture;
        }
    }
}
