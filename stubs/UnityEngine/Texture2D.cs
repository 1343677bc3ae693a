// Stand-in for UnityEngine.Texture2D: a 2D image whose pixels are kept as set and encoded to real PNG and EXR files.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public class Texture2D : Texture
    {
        [SerializeField] private Color[] _pixels;

        private Texture2D()
        {
        }

        /// <summary>
        /// The format and mipChain are ignored: pixels keep full float Colors whatever the format,
        /// where Unity stores RGBA32 at 8 bits a channel, and there are no mip levels.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>The pixels, row by row from the bottom row up, as the engine orders them.</summary>
        private Color[] Pixels
        {
            get
            {
                if (_pixels == null || _pixels.Length != width * height)
                {
                    _pixels = new Color[width * height];
                }
                return _pixels;
            }
        }

        public void SetPixel(int x, int y, Color color)
        {
            // Coordinates outside the texture are dropped here, whereas Unity clamps or repeats
            // them by the texture's wrap mode.
            if (x >= 0 && y >= 0 && x < width && y < height)
            {
                Pixels[y * width + x] = color;
            }
        }

        /// <summary>Uploads the pixels to the graphics card; there is none, so the pixels stay as they are.</summary>
        public void Apply()
        {
        }

        /// <summary>Copies a region of the active render texture; nothing is ever drawn, so the region becomes clear.</summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            // Only the region's size counts: its x, y and recalculateMipMaps are ignored, whereas
            // Unity reads from that position of the active render target.
            for (int y = 0; y < (int)source.height; y++)
            {
                for (int x = 0; x < (int)source.width; x++)
                {
                    SetPixel(destX + x, destY + y, Color.clear);
                }
            }
        }

        public byte[] EncodeToPNG()
        {
            var raw = new MemoryStream();
            for (int row = height - 1; row >= 0; row--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < width; x++)
                {
                    Color32 c = Pixels[row * width + x];
                    raw.WriteByte(c.r);
                    raw.WriteByte(c.g);
                    raw.WriteByte(c.b);
                    raw.WriteByte(c.a);
                }
            }
            var compressed = new MemoryStream();
            using (var zlib = new ZLibStream(compressed, CompressionLevel.Optimal, true))
            {
                raw.Position = 0;
                raw.CopyTo(zlib);
            }
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
            var header = new MemoryStream();
            WriteBigEndian(header, width);
            WriteBigEndian(header, height);
            header.Write(new byte[] { 8, 6, 0, 0, 0 });
            WriteChunk(png, "IHDR", header.ToArray());
            WriteChunk(png, "IDAT", compressed.ToArray());
            WriteChunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        /// <summary>An OpenEXR file with 32-bit float channels, one uncompressed scanline to a block (the flags' compression is not applied).</summary>
        public byte[] EncodeToEXR(EXRFlags flags)
        {
            var exr = new MemoryStream();
            var w = new BinaryWriter(exr);
            // Unity's encoder writes 16-bit halves unless given its OutputAsFloat flag, which this
            // stub's enum lacks; here the channels are always 32-bit floats.
            w.Write(20000630);
            w.Write(2);
            string[] channels = { "A", "B", "G", "R" };
            WriteAttribute(w, "channels", "chlist", 1 + channels.Length * 18, () =>
            {
                foreach (var name in channels)
                {
                    w.Write(Encoding.ASCII.GetBytes(name + "\0"));
                    w.Write(2);
                    w.Write(0);
                    w.Write(1);
                    w.Write(1);
                }
                w.Write((byte)0);
            });
            WriteAttribute(w, "compression", "compression", 1, () => w.Write((byte)0));
            foreach (var window in new[] { "dataWindow", "displayWindow" })
            {
                WriteAttribute(w, window, "box2i", 16, () =>
                {
                    w.Write(0);
                    w.Write(0);
                    w.Write(width - 1);
                    w.Write(height - 1);
                });
            }
            WriteAttribute(w, "lineOrder", "lineOrder", 1, () => w.Write((byte)0));
            WriteAttribute(w, "pixelAspectRatio", "float", 4, () => w.Write(1f));
            WriteAttribute(w, "screenWindowCenter", "v2f", 8, () =>
            {
                w.Write(0f);
                w.Write(0f);
            });
            WriteAttribute(w, "screenWindowWidth", "float", 4, () => w.Write(1f));
            w.Write((byte)0);
            int lineSize = width * channels.Length * 4;
            long firstLine = exr.Position + 8L * height;
            for (int line = 0; line < height; line++)
            {
                w.Write(firstLine + (long)line * (8 + lineSize));
            }
            for (int line = 0; line < height; line++)
            {
                w.Write(line);
                w.Write(lineSize);
                int row = height - 1 - line;
                for (int channel = 0; channel < channels.Length; channel++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        var c = Pixels[row * width + x];
                        w.Write(channel == 0 ? c.a : channel == 1 ? c.b : channel == 2 ? c.g : c.r);
                    }
                }
            }
            w.Flush();
            return exr.ToArray();
        }

        private static void WriteAttribute(BinaryWriter w, string name, string type, int size, Action value)
        {
            w.Write(Encoding.ASCII.GetBytes(name + "\0" + type + "\0"));
            w.Write(size);
            value();
        }

        private static void WriteChunk(Stream png, string type, byte[] data)
        {
            var typeBytes = Encoding.ASCII.GetBytes(type);
            WriteBigEndian(png, data.Length);
            png.Write(typeBytes);
            png.Write(data);
            uint crc = Crc32(Crc32(0xFFFFFFFFu, typeBytes), data) ^ 0xFFFFFFFFu;
            WriteBigEndian(png, (int)crc);
        }

        private static void WriteBigEndian(Stream stream, int value)
        {
            stream.WriteByte((byte)(value >> 24));
            stream.WriteByte((byte)(value >> 16));
            stream.WriteByte((byte)(value >> 8));
            stream.WriteByte((byte)value);
        }

        private static uint Crc32(uint crc, byte[] data)
        {
            foreach (var b in data)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
                }
            }
            return crc;
        }

        [Flags]
        public enum EXRFlags
        {
            None = 0,
            CompressZIP = 2
        }
    }
}
