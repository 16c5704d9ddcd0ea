// Stand-in for GLTF.Schema (UnityGLTF's glTF object model, outside library, not rebuilt here): the
// schema types, the extension contract and the extension registry this project uses.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace GLTF.Schema
{
    // An extension written into a glTF object's "extensions": Serialize gives its
    // `"name": value` pair.
    public interface IExtension
    {
        IExtension Clone(GLTFRoot root);
        JProperty Serialize();
    }

    // Reads one named extension; registered through GLTFProperty.RegisterExtension.
    public abstract class ExtensionFactory
    {
        public string ExtensionName;

        public abstract IExtension Deserialize(GLTFRoot root, JProperty extensionToken);
    }

    public class GLTFProperty
    {
        // Keyed by ExtensionName: registering a factory again under the same name replaces the
        // earlier one (the designer registers new factories before every export).
        static readonly Dictionary<string, ExtensionFactory> registeredExtensions = new Dictionary<string, ExtensionFactory>();

        public Dictionary<string, IExtension> Extensions { get; set; }

        public static void RegisterExtension(ExtensionFactory extensionFactory)
        {
            if (extensionFactory == null)
            {
                throw new ArgumentNullException(nameof(extensionFactory));
            }
            registeredExtensions[extensionFactory.ExtensionName] = extensionFactory;
        }

        // For the exporter and reader in this assembly.
        internal static IReadOnlyDictionary<string, ExtensionFactory> RegisteredExtensions => registeredExtensions;
    }

    // An entry of one of the root's arrays (scenes, nodes); Utils reads a scene's "name" into it.
    public class GLTFChildOfRootProperty : GLTFProperty
    {
        public string Name { get; set; }
    }

    public class GLTFScene : GLTFChildOfRootProperty
    {
        // Indices of the scene's root nodes in GLTFRoot.Nodes.
        public List<int> Nodes { get; set; } = new List<int>();
    }

    public class Node : GLTFChildOfRootProperty
    {
        // Indices of the child nodes in GLTFRoot.Nodes.
        public List<int> Children { get; set; } = new List<int>();
        // Local TRS as glTF stores them: translation [x, y, z], rotation [x, y, z, w], scale [x, y, z].
        public float[] Translation { get; set; }
        public float[] Rotation { get; set; }
        public float[] Scale { get; set; }
    }

    // The top of a glTF document; the root-level Extensions hold e.g. the "ConfigJson" extension.
    public class GLTFRoot : GLTFProperty
    {
        public List<string> ExtensionsUsed { get; set; } = new List<string>();
        // Index of the default scene in Scenes.
        public int? Scene { get; set; }
        public List<GLTFScene> Scenes { get; set; } = new List<GLTFScene>();
        public List<Node> Nodes { get; set; } = new List<Node>();
    }
}
