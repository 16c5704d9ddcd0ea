// Stand-in for UnityGLTF and UnityGLTF.Loader (outside library, not rebuilt here): the helper
// SaveManager calls; the project imports UnityGLTF.Loader but uses nothing from it.
using System.IO;

namespace UnityGLTF
{
    public static class URIHelper
    {
        // The directory part of a file path (SaveManager passes it to ModelExporter.Export); a
        // path without one gives "".
        public static string GetDirectoryName(string fullPath)
        {
            return Path.GetDirectoryName(fullPath) ?? "";
        }
    }
}

namespace UnityGLTF.Loader
{
    // Utils.cs has `using UnityGLTF.Loader;` but names no type from it; this internal marker only
    // makes the namespace exist.
    internal static class NamespaceMarker
    {
    }
}
