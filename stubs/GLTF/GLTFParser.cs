// Stand-in for GLTF.GLTFParser (UnityGLTF's glTF/GLB reader, outside library, not rebuilt here):
// the members Utils calls to find the JSON chunk of a GLB.
// A GLB is a 12-byte header (magic "glTF", version 2, total length) and chunks, each an 8-byte
// header (data length, type "JSON" or "BIN\0") and its data, padded to 4 bytes.
using System;
using System.IO;

namespace GLTF
{
    public static class GLTFParser
    {
        internal const uint Magic = 0x46546C67;
        internal const uint JsonChunk = 0x4E4F534A;
        internal const uint BinChunk = 0x004E4942;
        internal const int HeaderLength = 12;
        internal const int ChunkHeaderLength = 8;

        // Whether the stream, from its current position, starts with a GLB header; the position is
        // left where it was.
        public static bool IsGLB(Stream stream)
        {
            long start = stream.Position;
            var magic = new byte[4];
            int read = stream.Read(magic, 0, 4);
            stream.Position = start;
            return read == 4 && BitConverter.ToUInt32(magic, 0) == Magic;
        }

        // Reads the GLB header and JSON chunk header found at startPosition and leaves the stream
        // at the start of the JSON chunk's data (Utils then reads the JSON from there).
        public static void ParseJsonChunk(Stream stream, long startPosition)
        {
            stream.Position = startPosition;
            var header = new byte[HeaderLength + ChunkHeaderLength];
            if (stream.Read(header, 0, header.Length) != header.Length)
            {
                throw new InvalidDataException("GLB header is truncated");
            }
            if (BitConverter.ToUInt32(header, 0) != Magic)
            {
                throw new InvalidDataException("not a GLB file");
            }
            uint version = BitConverter.ToUInt32(header, 4);
            if (version != 2)
            {
                throw new InvalidDataException("unsupported GLB version " + version);
            }
            uint length = BitConverter.ToUInt32(header, 8);
            uint chunkLength = BitConverter.ToUInt32(header, 12);
            if (BitConverter.ToUInt32(header, 16) != JsonChunk)
            {
                throw new InvalidDataException("the first GLB chunk is not JSON");
            }
            if (length > stream.Length - startPosition || HeaderLength + ChunkHeaderLength + chunkLength > length)
            {
                throw new InvalidDataException("GLB lengths do not fit the file");
            }
        }
    }
}
