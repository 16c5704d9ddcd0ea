// Stand-in for UnityEngine's rendering objects (Unity engine, not rebuilt here): Material, Shader,
// the renderers, Mesh and Camera. No renderer is rebuilt: Camera.Render clears its target texture to
// the background colour.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a new shader here; Unity's Shader.Find returns null for a shader it
        /// cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
        /// <summary>
        /// Ids come from the string's hash code, so two names can share an id; Unity gives each
        /// name its own id.
        /// </summary>
        public static int PropertyToID(string name) => name.GetHashCode();
    }

    public class Material : Object
    {
        internal readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        internal readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        internal readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            foreach (var pair in source.colors) colors[pair.Key] = pair.Value;
            foreach (var pair in source.textures) textures[pair.Key] = pair.Value;
            foreach (var pair in source.floats) floats[pair.Key] = pair.Value;
        }

        public Shader shader { get; set; }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

        /// <summary>
        /// Only properties set on this material count here; Unity answers from the shader's
        /// properties, whether set or not.
        /// </summary>
        public bool HasProperty(string name) => colors.ContainsKey(name) || textures.ContainsKey(name) || floats.ContainsKey(name);
        public void SetColor(string name, Color value) => colors[name] = value;
        public Color GetColor(string name) => colors.TryGetValue(name, out var c) ? c : default;
        public void SetTexture(string name, Texture value) => textures[name] = value;
        public Texture GetTexture(string name) => textures.TryGetValue(name, out var t) ? t : null;
        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out var f) ? f : 0f;
    }

    public class Renderer : Component
    {
        Material[] sharedMaterials_ = new Material[0];
        bool instanced;

        public bool enabled { get; set; } = true;
        /// <summary>
        /// Here this is only enabled and active in the hierarchy; in Unity it is true only while
        /// some camera renders the renderer.
        /// </summary>
        public bool isVisible => enabled && gameObject.activeInHierarchy;
        public Bounds bounds { get; set; }
        public Bounds localBounds { get; set; }

        public Material[] sharedMaterials
        {
            get => (Material[])sharedMaterials_.Clone();
            set
            {
                sharedMaterials_ = (Material[])value.Clone();
                instanced = false;
            }
        }

        public Material sharedMaterial
        {
            get => sharedMaterials_.Length > 0 ? sharedMaterials_[0] : null;
            set => sharedMaterials = new[] { value };
        }

        /// <summary>Hands out this renderer's own instances, named "name (Instance)", as Unity does.</summary>
        public Material[] materials
        {
            get
            {
                if (!instanced)
                {
                    for (int i = 0; i < sharedMaterials_.Length; i++)
                    {
                        if (sharedMaterials_[i] != null)
                        {
                            sharedMaterials_[i] = new Material(sharedMaterials_[i]) { name = sharedMaterials_[i].name + " (Instance)" };
                        }
                    }
                    instanced = true;
                }
                return (Material[])sharedMaterials_.Clone();
            }
            set => sharedMaterials = value;
        }

        public Material material
        {
            get
            {
                var all = materials;
                return all.Length > 0 ? all[0] : null;
            }
            set => sharedMaterials = new[] { value };
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        public Transform rootBone { get; set; }
        public bool updateWhenOffscreen { get; set; }

        float[] blendShapeWeights = new float[0];

        public float GetBlendShapeWeight(int index) => index < blendShapeWeights.Length ? blendShapeWeights[index] : 0f;

        /// <summary>An index the mesh has no blend shape for is ignored.</summary>
        public void SetBlendShapeWeight(int index, float value)
        {
            if (sharedMesh != null && index < sharedMesh.blendShapeCount)
            {
                Array.Resize(ref blendShapeWeights, Math.Max(index + 1, blendShapeWeights.Length));
                blendShapeWeights[index] = value;
            }
        }

        /// <summary>The mesh as the bones now pose it, in this renderer's space (linear blend skinning).</summary>
        public void BakeMesh(Mesh mesh)
        {
            // Blend shape weights are not applied here, and normals are recomputed rather than
            // skinned; Unity's BakeMesh applies both.
            var source = sharedMesh;
            var skin = new Matrix4x4[bones.Length];
            for (int i = 0; i < skin.Length; i++)
            {
                skin[i] = bones[i] != null && i < source.bindposes.Length
                    ? transform.worldToLocalMatrix * bones[i].localToWorldMatrix * source.bindposes[i] : Matrix4x4.identity;
            }
            var vertices = new Vector3[source.vertexCount];
            for (int v = 0; v < vertices.Length; v++)
            {
                var w = v < source.boneWeights.Length ? source.boneWeights[v] : new BoneWeight { weight0 = 1f };
                var p = source.vertices[v];
                vertices[v] = w.weight0 == 0f && w.weight1 == 0f && w.weight2 == 0f && w.weight3 == 0f || skin.Length == 0 ? p
                    : skin[w.boneIndex0].MultiplyPoint3x4(p) * w.weight0 + skin[w.boneIndex1].MultiplyPoint3x4(p) * w.weight1
                    + skin[w.boneIndex2].MultiplyPoint3x4(p) * w.weight2 + skin[w.boneIndex3].MultiplyPoint3x4(p) * w.weight3;
            }
            mesh.vertices = vertices;
            mesh.triangles = (int[])source.triangles.Clone();
            mesh.uv = (Vector2[])source.uv.Clone();
            mesh.RecalculateNormals();
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        /// <summary>
        /// Hands out the shared mesh itself; Unity's MeshFilter.mesh gives the filter its own copy
        /// on first use.
        /// </summary>
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }

    public sealed class Mesh : Object
    {
        /// <summary>
        /// The getters return the stored arrays themselves, so changing an element changes the
        /// mesh; Unity's getters return copies.
        /// </summary>
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector4[] tangents { get; set; } = new Vector4[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        /// <summary>
        /// Setting triangles leaves bounds as they were; Unity recalculates the bounds when
        /// triangles are assigned.
        /// </summary>
        public int[] triangles { get; set; } = new int[0];
        public BoneWeight[] boneWeights { get; set; } = new BoneWeight[0];
        public Matrix4x4[] bindposes { get; set; } = new Matrix4x4[0];
        public Bounds bounds { get; set; }
        public int vertexCount => vertices.Length;
        public int subMeshCount { get; set; } = 1;
        // Stand-in state: the blend shapes, each a name and its frames (weight, vertex, normal and tangent deltas).
        List<(string name, List<(float weight, Vector3[] vertices, Vector3[] normals, Vector3[] tangents)> frames)> shapes = new List<(string, List<(float, Vector3[], Vector3[], Vector3[])>)>();

        public int blendShapeCount => shapes.Count;

        /// <summary>The box around the vertices (empty at the origin without any).</summary>
        public void RecalculateBounds()
        {
            var box = new Bounds(vertexCount > 0 ? vertices[0] : Vector3.zero, Vector3.zero);
            foreach (var vertex in vertices)
            {
                box.Encapsulate(vertex);
            }
            bounds = box;
        }

        /// <summary>Each vertex normal is the normalized sum of its triangles' face normals.</summary>
        public void RecalculateNormals()
        {
            var sums = new Vector3[vertexCount];
            for (int t = 0; t + 2 < triangles.Length; t += 3)
            {
                int a = triangles[t], b = triangles[t + 1], c = triangles[t + 2];
                var face = Vector3.Cross(vertices[b] - vertices[a], vertices[c] - vertices[a]);
                sums[a] += face;
                sums[b] += face;
                sums[c] += face;
            }
            for (int i = 0; i < sums.Length; i++)
            {
                sums[i] = sums[i].normalized;
            }
            normals = sums;
        }

        /// <summary>Each vertex's tangent follows the uv's u over its triangles; w is the handedness.</summary>
        public void RecalculateTangents()
        {
            var u = new Vector3[vertexCount];
            var v = new Vector3[vertexCount];
            for (int t = 0; t + 2 < triangles.Length && uv.Length == vertexCount; t += 3)
            {
                int a = triangles[t], b = triangles[t + 1], c = triangles[t + 2];
                Vector3 e1 = vertices[b] - vertices[a], e2 = vertices[c] - vertices[a];
                Vector2 d1 = uv[b] - uv[a], d2 = uv[c] - uv[a];
                float r = d1.x * d2.y - d2.x * d1.y;
                r = r != 0f ? 1f / r : 0f;
                foreach (int i in new[] { a, b, c })
                {
                    u[i] += (e1 * d2.y - e2 * d1.y) * r;
                    v[i] += (e2 * d1.x - e1 * d2.x) * r;
                }
            }
            tangents = new Vector4[vertexCount];
            for (int i = 0; i < vertexCount; i++)
            {
                var n = i < normals.Length ? normals[i] : Vector3.zero;
                var k = (u[i] - n * Vector3.Dot(n, u[i])).normalized;
                tangents[i] = new Vector4(k.x, k.y, k.z, Vector3.Dot(Vector3.Cross(n, k), v[i]) < 0f ? -1f : 1f);
            }
        }

        /// <summary>Reorders the data for the GPU in Unity; without rendering there is nothing to do.</summary>
        public void Optimize()
        {
        }

        /// <summary>Appends the meshes' vertex data and triangles (moved by each transform when useMatrices); blend shapes are not taken.</summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
        {
            // subMeshIndex is ignored, and every triangle goes into one list even when
            // subMeshCount ends above one; Unity takes only the named submesh of each mesh and,
            // without merging, gives each its own submesh.
            var v = new List<Vector3>();
            var n = new List<Vector3>();
            var t = new List<Vector4>();
            var u = new List<Vector2>();
            var tris = new List<int>();
            foreach (var instance in combine)
            {
                var mesh = instance.mesh;
                int offset = v.Count;
                foreach (var vertex in mesh.vertices)
                {
                    v.Add(useMatrices ? instance.transform.MultiplyPoint3x4(vertex) : vertex);
                }
                foreach (var normal in mesh.normals)
                {
                    n.Add(useMatrices ? instance.transform.MultiplyVector(normal).normalized : normal);
                }
                t.AddRange(mesh.tangents);
                u.AddRange(mesh.uv);
                foreach (var index in mesh.triangles)
                {
                    tris.Add(index + offset);
                }
            }
            vertices = v.ToArray();
            normals = n.Count == v.Count ? n.ToArray() : new Vector3[0];
            tangents = t.Count == v.Count ? t.ToArray() : new Vector4[0];
            uv = u.Count == v.Count ? u.ToArray() : new Vector2[0];
            triangles = tris.ToArray();
            subMeshCount = mergeSubMeshes ? 1 : Math.Max(1, combine.Length);
        }

        public void ClearBlendShapes() => shapes.Clear();
        public string GetBlendShapeName(int shapeIndex) => shapes[shapeIndex].name;
        public int GetBlendShapeFrameCount(int shapeIndex) => shapes[shapeIndex].frames.Count;
        public float GetBlendShapeFrameWeight(int shapeIndex, int frameIndex) => shapes[shapeIndex].frames[frameIndex].weight;

        public void GetBlendShapeFrameVertices(int shapeIndex, int frameIndex, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents)
        {
            var frame = shapes[shapeIndex].frames[frameIndex];
            CopyInto(frame.vertices, deltaVertices);
            CopyInto(frame.normals, deltaNormals);
            CopyInto(frame.tangents, deltaTangents);
        }

        public void AddBlendShapeFrame(string shapeName, float frameWeight, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents)
        {
            int index = shapes.FindIndex(s => s.name == shapeName);
            if (index < 0)
            {
                shapes.Add((shapeName, new List<(float, Vector3[], Vector3[], Vector3[])>()));
                index = shapes.Count - 1;
            }
            shapes[index].frames.Add((frameWeight, (Vector3[])deltaVertices?.Clone(), (Vector3[])deltaNormals?.Clone(), (Vector3[])deltaTangents?.Clone()));
        }

        static void CopyInto(Vector3[] from, Vector3[] to)
        {
            if (to != null)
            {
                Array.Clear(to, 0, to.Length);
                if (from != null)
                {
                    Array.Copy(from, to, Math.Min(from.Length, to.Length));
                }
            }
        }
    }

    public struct BoneWeight
    {
        public int boneIndex0 { get; set; }
        public int boneIndex1 { get; set; }
        public int boneIndex2 { get; set; }
        public int boneIndex3 { get; set; }
        public float weight0 { get; set; }
        public float weight1 { get; set; }
        public float weight2 { get; set; }
        public float weight3 { get; set; }
    }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public int subMeshIndex { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public class Camera : Behaviour
    {
        public RenderTexture targetTexture { get; set; }
        public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public int cullingMask { get; set; } = -1;
        public float depth { get; set; }
        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public float aspect => (float)pixelWidth / pixelHeight;

        /// <summary>No renderer is rebuilt: the target texture is cleared to the background colour.</summary>
        public void Render()
        {
            if (targetTexture != null)
            {
                Array.Fill(targetTexture.pixels, (Color32)backgroundColor);
            }
        }
        /// <summary>The ray from the near plane through a screen point, perspective or orthographic.</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            float x = 2f * position.x / pixelWidth - 1f;
            float y = 2f * position.y / pixelHeight - 1f;
            if (orthographic)
            {
                var local = new Vector3(x * orthographicSize * aspect, y * orthographicSize, nearClipPlane);
                return new Ray(transform.TransformPoint(local), transform.forward);
            }
            float tan = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            var direction = transform.rotation * new Vector3(x * tan * aspect, y * tan, 1f);
            return new Ray(transform.position + direction * nearClipPlane, direction);
        }
    }

    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4,
    }
}
