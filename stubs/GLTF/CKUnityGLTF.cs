// Stand-in for CKUnityGLTF (the maker's GLB exporter on top of UnityGLTF, outside library, not rebuilt
// here): component extensions, the extension factories and ModelExporter as this project calls them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using GLTF;
using GLTF.Schema;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace CKUnityGLTF
{
    // An extension carrying a component's settings.
    public interface IComponentExtension : IExtension
    {
        // Applies the extension's values to a component of the type it was made from.
        void SetComponentParam(Component component);
    }

    // A factory for one component type. The project names its factory after the component's full
    // type name (DIYSpringBoneInfosExtensionFactory: "DIYAvatar.DIYSpringBoneInfos").
    public abstract class ComponentExtensionFactory : ExtensionFactory
    {
        public abstract IComponentExtension ConstructExtension(Component component);
    }

    // An extension kept as the JSON it was read from (the material and mesh-collider extensions:
    // nothing in this project reads their values).
    internal class JsonExtension : IExtension
    {
        readonly JProperty property;

        public JsonExtension(JProperty property)
        {
            this.property = property;
        }

        public IExtension Clone(GLTFRoot root)
        {
            return new JsonExtension((JProperty)property.DeepClone());
        }

        public JProperty Serialize()
        {
            return (JProperty)property.DeepClone();
        }
    }

    // The root-level "ConfigJson" extension: the resource's config JSON, as a JSON string.
    internal class ConfigJsonExtension : IExtension
    {
        public string Json;

        public ConfigJsonExtension(string json)
        {
            Json = json;
        }

        public IExtension Clone(GLTFRoot root)
        {
            return new ConfigJsonExtension(Json);
        }

        public JProperty Serialize()
        {
            return new JProperty(ConfigJsonExtensionFactory.Name, Json);
        }
    }

    // The root-level "ConfigJson" extension: the resource's config JSON (with "role"), stored as a
    // JSON string; Utils.GetSexFromConfigJson reads it back.
    public class ConfigJsonExtensionFactory : ExtensionFactory
    {
        internal const string Name = "ConfigJson";

        public ConfigJsonExtensionFactory()
        {
            ExtensionName = Name;
        }

        public override IExtension Deserialize(GLTFRoot root, JProperty extensionToken)
        {
            return new ConfigJsonExtension(extensionToken.Value.Type == JTokenType.String ? (string)extensionToken.Value : extensionToken.Value.ToString(Formatting.None));
        }
    }

    // A factory whose extension is kept as the JSON it was read from.
    public abstract class JsonExtensionFactory : ExtensionFactory
    {
        protected JsonExtensionFactory(string name)
        {
            ExtensionName = name;
        }

        public override IExtension Deserialize(GLTFRoot root, JProperty extensionToken)
        {
            return new JsonExtension(extensionToken);
        }
    }

    public class MToonMaterialExtensionFactory : JsonExtensionFactory
    {
        public MToonMaterialExtensionFactory() : base("MToonMaterial")
        {
        }
    }

    public class MToonClothingMaterialExtensionFactory : JsonExtensionFactory
    {
        public MToonClothingMaterialExtensionFactory() : base("MToonClothingMaterial")
        {
        }
    }

    public class StandardRoughnessMaterialExtensionFactory : JsonExtensionFactory
    {
        public StandardRoughnessMaterialExtensionFactory() : base("StandardRoughnessMaterial")
        {
        }
    }

    public class MeshFilterAndMeshColliderExtensionFactory : JsonExtensionFactory
    {
        public MeshFilterAndMeshColliderExtensionFactory() : base("MeshFilterAndMeshCollider")
        {
        }
    }

    // Writes a GLB of a transform tree: its nodes, the meshes present, the scene (named after the
    // resource), the registered component extensions of the components found, and the config JSON
    // in the "ConfigJson" extension. Unity's left-handed space becomes glTF's right-handed one by
    // negating Z (positions, normals, rotations' X and Y), reversing the triangles' winding and
    // flipping V.
    public class ModelExporter
    {
        const int Float = 5126;
        const int UnsignedInt = 5125;
        const int ArrayBuffer = 34962;
        const int ElementArrayBuffer = 34963;

        readonly Transform root;
        readonly string configJson;

        JArray nodes;
        JArray meshes;
        JArray accessors;
        JArray bufferViews;
        MemoryStream bin;
        List<string> extensionsUsed;
        Dictionary<Mesh, int> meshIndices;

        public ModelExporter(Transform root, string configJson)
        {
            this.root = root;
            this.configJson = configJson;
        }

        // Writes directory/fileName (fileName includes ".glb"); sceneName is the resource name.
        public void Export(string directory, string fileName, string sceneName)
        {
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }
            File.WriteAllBytes(Path.Combine(directory ?? "", fileName), Build(sceneName));
        }

        // Writes path/fileName.glb; the scene is named fileName.
        public void SaveGLB(string path, string fileName)
        {
            Export(path, fileName + ".glb", fileName);
        }

        byte[] Build(string sceneName)
        {
            nodes = new JArray();
            meshes = new JArray();
            accessors = new JArray();
            bufferViews = new JArray();
            bin = new MemoryStream();
            extensionsUsed = new List<string>();
            meshIndices = new Dictionary<Mesh, int>();

            int top = AddNode(root);
            var gltf = new JObject
            {
                ["asset"] = new JObject { ["version"] = "2.0", ["generator"] = "CKUnityGLTF" },
                ["scene"] = 0,
                // "name" last: Utils.GetClothesName2 reads the scenes up to the first `"}]`.
                ["scenes"] = new JArray(new JObject { ["nodes"] = new JArray(top), ["name"] = sceneName }),
                ["nodes"] = nodes,
            };
            if (meshes.Count > 0)
            {
                gltf["meshes"] = meshes;
                gltf["accessors"] = accessors;
                gltf["bufferViews"] = bufferViews;
                gltf["buffers"] = new JArray(new JObject { ["byteLength"] = bin.Length });
            }
            if (configJson != null)
            {
                Use(ConfigJsonExtensionFactory.Name);
            }
            if (extensionsUsed.Count > 0)
            {
                gltf["extensionsUsed"] = new JArray(extensionsUsed);
            }
            // Last, so the document ends in `"ConfigJson":"…"}}`: Utils.GetSexFromConfigJson reads
            // the string between those on the JSON's line.
            if (configJson != null)
            {
                gltf["extensions"] = new JObject(new ConfigJsonExtension(configJson).Serialize());
            }
            // One line; the newline ends it before the binary chunk (still JSON whitespace).
            return Glb(Encoding.UTF8.GetBytes(gltf.ToString(Formatting.None) + "\n"), bin.ToArray());
        }

        static byte[] Glb(byte[] json, byte[] data)
        {
            int jsonLength = Pad(json.Length);
            int dataLength = Pad(data.Length);
            int length = GLTFParser.HeaderLength + GLTFParser.ChunkHeaderLength + jsonLength;
            if (data.Length > 0)
            {
                length += GLTFParser.ChunkHeaderLength + dataLength;
            }
            var output = new MemoryStream(length);
            var writer = new BinaryWriter(output);
            writer.Write(GLTFParser.Magic);
            writer.Write(2u);
            writer.Write((uint)length);
            writer.Write((uint)jsonLength);
            writer.Write(GLTFParser.JsonChunk);
            writer.Write(json);
            for (int i = json.Length; i < jsonLength; i++)
            {
                writer.Write((byte)' ');
            }
            if (data.Length > 0)
            {
                writer.Write((uint)dataLength);
                writer.Write(GLTFParser.BinChunk);
                writer.Write(data);
                for (int i = data.Length; i < dataLength; i++)
                {
                    writer.Write((byte)0);
                }
            }
            writer.Flush();
            return output.ToArray();
        }

        // Negates without making a negative zero (written as -0.0).
        static float Negate(float value)
        {
            return 0f - value;
        }

        static int Pad(int length)
        {
            return (length + 3) & ~3;
        }

        void Use(string extensionName)
        {
            if (!extensionsUsed.Contains(extensionName))
            {
                extensionsUsed.Add(extensionName);
            }
        }

        // Adds the node of a transform and, after it, those of its children; returns its index.
        int AddNode(Transform transform)
        {
            var node = new JObject { ["name"] = transform.name };
            int index = nodes.Count;
            nodes.Add(node);

            var p = transform.localPosition;
            var r = transform.localRotation;
            var s = transform.localScale;
            node["translation"] = new JArray(p.x, p.y, Negate(p.z));
            node["rotation"] = new JArray(Negate(r.x), Negate(r.y), r.z, r.w);
            node["scale"] = new JArray(s.x, s.y, s.z);

            var mesh = MeshOf(transform.gameObject);
            if (mesh != null && mesh.vertices.Length > 0)
            {
                node["mesh"] = AddMesh(mesh);
            }

            var extensions = new JObject();
            foreach (var component in transform.GetComponents<Component>())
            {
                var name = component.GetType().FullName;
                if (GLTFProperty.RegisteredExtensions.TryGetValue(name, out var factory) && factory is ComponentExtensionFactory componentFactory)
                {
                    extensions.Add(componentFactory.ConstructExtension(component).Serialize());
                    Use(name);
                }
            }
            if (extensions.Count > 0)
            {
                node["extensions"] = extensions;
            }

            if (transform.childCount > 0)
            {
                var children = new JArray();
                node["children"] = children;
                for (int i = 0; i < transform.childCount; i++)
                {
                    children.Add(AddNode(transform.GetChild(i)));
                }
            }
            return index;
        }

        static Mesh MeshOf(GameObject gameObject)
        {
            var skinned = gameObject.GetComponent<SkinnedMeshRenderer>();
            if (skinned != null && skinned.sharedMesh != null)
            {
                return skinned.sharedMesh;
            }
            var filter = gameObject.GetComponent<MeshFilter>();
            return filter != null ? filter.sharedMesh : null;
        }

        int AddMesh(Mesh mesh)
        {
            if (meshIndices.TryGetValue(mesh, out int known))
            {
                return known;
            }
            var vertices = mesh.vertices;
            var positions = new float[vertices.Length * 3];
            var min = new[] { float.MaxValue, float.MaxValue, float.MaxValue };
            var max = new[] { float.MinValue, float.MinValue, float.MinValue };
            for (int i = 0; i < vertices.Length; i++)
            {
                var v = new[] { vertices[i].x, vertices[i].y, Negate(vertices[i].z) };
                for (int k = 0; k < 3; k++)
                {
                    positions[i * 3 + k] = v[k];
                    min[k] = Math.Min(min[k], v[k]);
                    max[k] = Math.Max(max[k], v[k]);
                }
            }
            var attributes = new JObject { ["POSITION"] = AddAccessor(positions, "VEC3", vertices.Length, min, max) };

            var normals = mesh.normals;
            if (normals.Length == vertices.Length)
            {
                var values = new float[normals.Length * 3];
                for (int i = 0; i < normals.Length; i++)
                {
                    values[i * 3] = normals[i].x;
                    values[i * 3 + 1] = normals[i].y;
                    values[i * 3 + 2] = Negate(normals[i].z);
                }
                attributes["NORMAL"] = AddAccessor(values, "VEC3", normals.Length, null, null);
            }
            var uv = mesh.uv;
            if (uv.Length == vertices.Length)
            {
                var values = new float[uv.Length * 2];
                for (int i = 0; i < uv.Length; i++)
                {
                    values[i * 2] = uv[i].x;
                    values[i * 2 + 1] = 1f - uv[i].y;
                }
                attributes["TEXCOORD_0"] = AddAccessor(values, "VEC2", uv.Length, null, null);
            }

            var primitive = new JObject { ["attributes"] = attributes, ["mode"] = 4 };
            var triangles = mesh.triangles;
            if (triangles.Length > 0)
            {
                var indices = new uint[triangles.Length - triangles.Length % 3];
                for (int i = 0; i < indices.Length; i += 3)
                {
                    indices[i] = (uint)triangles[i];
                    indices[i + 1] = (uint)triangles[i + 2];
                    indices[i + 2] = (uint)triangles[i + 1];
                }
                primitive["indices"] = AddIndices(indices);
            }
            int index = meshes.Count;
            meshes.Add(new JObject { ["name"] = mesh.name, ["primitives"] = new JArray(primitive) });
            meshIndices[mesh] = index;
            return index;
        }

        int AddAccessor(float[] values, string type, int count, float[] min, float[] max)
        {
            var bytes = new byte[values.Length * 4];
            Buffer.BlockCopy(values, 0, bytes, 0, bytes.Length);
            var accessor = new JObject
            {
                ["bufferView"] = AddBufferView(bytes, ArrayBuffer),
                ["componentType"] = Float,
                ["count"] = count,
                ["type"] = type,
            };
            if (min != null)
            {
                accessor["min"] = new JArray(min);
                accessor["max"] = new JArray(max);
            }
            accessors.Add(accessor);
            return accessors.Count - 1;
        }

        int AddIndices(uint[] indices)
        {
            var bytes = new byte[indices.Length * 4];
            Buffer.BlockCopy(indices, 0, bytes, 0, bytes.Length);
            accessors.Add(new JObject
            {
                ["bufferView"] = AddBufferView(bytes, ElementArrayBuffer),
                ["componentType"] = UnsignedInt,
                ["count"] = indices.Length,
                ["type"] = "SCALAR",
            });
            return accessors.Count - 1;
        }

        // Every view holds 4-byte values, so each starts 4-byte aligned in the binary chunk.
        int AddBufferView(byte[] bytes, int target)
        {
            bufferViews.Add(new JObject
            {
                ["buffer"] = 0,
                ["byteOffset"] = bin.Length,
                ["byteLength"] = bytes.Length,
                ["target"] = target,
            });
            bin.Write(bytes, 0, bytes.Length);
            return bufferViews.Count - 1;
        }
    }
}
