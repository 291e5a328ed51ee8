// Stand-in for the Unity engine: Texture, Texture2D, Sprite and Mesh. A Texture2D keeps its pixels and
// encodes them as a real PNG; the screen is never drawn, so ReadPixels reads opaque black.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        private Color32[] _pixels;

        // For blank placeholder assets.
        public Texture2D() : this(0, 0)
        {
        }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color32[width * height];
        }

        /// <summary>Copies a screen rectangle to the pixels at (destX, destY); the undrawn screen is opaque black.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (var y = 0; y < (int) source.height; y++)
            {
                for (var x = 0; x < (int) source.width; x++)
                {
                    if (destX + x < width && destY + y < height)
                    {
                        _pixels[(destY + y) * width + destX + x] = new Color32(0, 0, 0, 255);
                    }
                }
            }
        }

        /// <summary>
        /// Empty here, while Unity uploads pixel changes to the GPU. This texture never draws, so
        /// skipping the call changes nothing in it.
        /// </summary>
        public void Apply()
        {
        }

        public byte[] EncodeToPNG()
        {
            using var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var header = new byte[13];
            WriteBigEndian(header, 0, (uint) width);
            WriteBigEndian(header, 4, (uint) height);
            header[8] = 8; // bits per channel
            header[9] = 6; // RGBA
            WriteChunk(png, "IHDR", header);
            using (var raw = new MemoryStream())
            {
                using (var zlib = new ZLibStream(raw, CompressionLevel.Optimal, true))
                {
                    // PNG rows run top to bottom; texture rows run bottom to top.
                    for (var y = height - 1; y >= 0; y--)
                    {
                        zlib.WriteByte(0);
                        for (var x = 0; x < width; x++)
                        {
                            var c = _pixels[y * width + x];
                            zlib.Write(new[] { c.r, c.g, c.b, c.a });
                        }
                    }
                }
                WriteChunk(png, "IDAT", raw.ToArray());
            }
            WriteChunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        private static void WriteChunk(Stream stream, string type, byte[] data)
        {
            var buffer = new byte[data.Length + 12];
            WriteBigEndian(buffer, 0, (uint) data.Length);
            for (var i = 0; i < 4; i++)
            {
                buffer[4 + i] = (byte) type[i];
            }
            data.CopyTo(buffer, 8);
            uint crc = 0xFFFFFFFF;
            for (var i = 4; i < data.Length + 8; i++)
            {
                crc ^= buffer[i];
                for (var k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
                }
            }
            WriteBigEndian(buffer, data.Length + 8, ~crc);
            stream.Write(buffer);
        }

        private static void WriteBigEndian(byte[] buffer, int offset, uint value)
        {
            buffer[offset] = (byte) (value >> 24);
            buffer[offset + 1] = (byte) (value >> 16);
            buffer[offset + 2] = (byte) (value >> 8);
            buffer[offset + 3] = (byte) value;
        }
    }

    public class Sprite : Object
    {
        public Rect rect { get; private set; }
        /// <summary>In pixels from the rect's bottom-left corner.</summary>
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;

        /// <summary>
        /// The texture argument is not kept, so this Sprite has no texture, unlike Unity's. Only
        /// the rect, the pivot converted to pixels and pixelsPerUnit are stored.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite
            {
                rect = rect,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                pixelsPerUnit = pixelsPerUnit
            };
        }
    }

    public class Mesh : Object
    {
    }
}
