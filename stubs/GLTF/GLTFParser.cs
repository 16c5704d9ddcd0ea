// Stand-in for GLTF.GLTFParser (UnityGLTF's glTF/GLB reader, outside library, not rebuilt here):
// the members Utils calls to find the JSON chunk of a GLB.
using System;
using System.IO;

namespace GLTF
{
    public static class GLTFParser
    {
        // Whether the stream, from its current position, starts with a GLB header.
        public static bool IsGLB(Stream stream)
        {
            throw new NotImplementedException("[4/8]");
        }

        // Reads the GLB header and JSON chunk header found at startPosition and leaves the stream
        // at the start of the JSON chunk's data (Utils then reads the JSON from there).
        public static void ParseJsonChunk(Stream stream, long startPosition)
        {
            throw new NotImplementedException("[4/8]");
        }
    }
}
