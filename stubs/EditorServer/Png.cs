// Stands in for the shop's editor server's images (not rebuilt here): a one-colour PNG for each
// user's head image, and the CRC-32 that PNG chunks and S3's x-amz-checksum-crc32 both use.
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace EditorServer
{
    public static class Png
    {
        static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        public static bool IsPng(byte[] data)
        {
            if (data.Length < Signature.Length)
            {
                return false;
            }
            for (int i = 0; i < Signature.Length; i++)
            {
                if (data[i] != Signature[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>An opaque RGBA image of one colour given as #RRGGBB.</summary>
        public static byte[] Solid(int width, int height, string color)
        {
            string hex = color.TrimStart('#');
            byte r = byte.Parse(hex.Substring(0, 2), NumberStyles.HexNumber);
            byte g = byte.Parse(hex.Substring(2, 2), NumberStyles.HexNumber);
            byte b = byte.Parse(hex.Substring(4, 2), NumberStyles.HexNumber);

            var pixels = new MemoryStream();
            using (var zlib = new ZLibStream(pixels, CompressionLevel.Optimal, true))
            {
                var row = new byte[1 + width * 4];
                for (int x = 0; x < width; x++)
                {
                    row[1 + x * 4] = r;
                    row[2 + x * 4] = g;
                    row[3 + x * 4] = b;
                    row[4 + x * 4] = 255;
                }
                for (int y = 0; y < height; y++)
                {
                    zlib.Write(row, 0, row.Length);
                }
            }

            var header = new byte[13];
            WriteBigEndian(header, 0, (uint)width);
            WriteBigEndian(header, 4, (uint)height);
            header[8] = 8;
            header[9] = 6;

            var png = new MemoryStream();
            png.Write(Signature, 0, Signature.Length);
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", pixels.ToArray());
            Chunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        static void Chunk(Stream png, string type, byte[] data)
        {
            var length = new byte[4];
            WriteBigEndian(length, 0, (uint)data.Length);
            png.Write(length, 0, 4);
            var typed = new byte[4 + data.Length];
            Encoding.ASCII.GetBytes(type, 0, 4, typed, 0);
            Array.Copy(data, 0, typed, 4, data.Length);
            png.Write(typed, 0, typed.Length);
            var crc = new byte[4];
            WriteBigEndian(crc, 0, Crc32.Final(Crc32.Update(Crc32.Start, typed, 0, typed.Length)));
            png.Write(crc, 0, 4);
        }

        public static void WriteBigEndian(byte[] buffer, int offset, uint value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }
    }

    /// <summary>CRC-32 (polynomial 0xEDB88320), computed in steps.</summary>
    public static class Crc32
    {
        public const uint Start = 0xFFFFFFFF;
        static readonly uint[] Table = MakeTable();

        static uint[] MakeTable()
        {
            var table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                }
                table[n] = c;
            }
            return table;
        }

        public static uint Update(uint crc, byte[] data, int offset, int count)
        {
            for (int i = offset; i < offset + count; i++)
            {
                crc = Table[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
            }
            return crc;
        }

        public static uint Final(uint crc) => crc ^ 0xFFFFFFFF;
    }
}
