// Stand-in for UnityEngine's rendering objects (Unity engine, not rebuilt here): Material, Shader,
// the renderers, Mesh and Camera. No renderer is rebuilt: Camera.Render clears its target texture to
// the background colour.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        public static Shader Find(string name) => new Shader { name = name };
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

        public float GetBlendShapeWeight(int index) => throw new NotImplementedException("[8/8]");
        public void SetBlendShapeWeight(int index, float value) => throw new NotImplementedException("[8/8]");
        public void BakeMesh(Mesh mesh) => throw new NotImplementedException("[7/8]");
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }

    public sealed class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector4[] tangents { get; set; } = new Vector4[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public int[] triangles { get; set; } = new int[0];
        public BoneWeight[] boneWeights { get; set; } = new BoneWeight[0];
        public Matrix4x4[] bindposes { get; set; } = new Matrix4x4[0];
        public Bounds bounds { get; set; }
        public int vertexCount => vertices.Length;
        public int subMeshCount { get; set; } = 1;
        public int blendShapeCount => throw new NotImplementedException("[7/8]");

        public void RecalculateBounds() => throw new NotImplementedException("[8/8]");
        public void RecalculateNormals() => throw new NotImplementedException("[7/8]");
        public void RecalculateTangents() => throw new NotImplementedException("[8/8]");
        public void Optimize() => throw new NotImplementedException("[7/8]");
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices) => throw new NotImplementedException("[7/8]");
        public void ClearBlendShapes() => throw new NotImplementedException("[7/8]");
        public string GetBlendShapeName(int shapeIndex) => throw new NotImplementedException("[7/8]");
        public int GetBlendShapeFrameCount(int shapeIndex) => throw new NotImplementedException("[7/8]");
        public float GetBlendShapeFrameWeight(int shapeIndex, int frameIndex) => throw new NotImplementedException("[7/8]");
        public void GetBlendShapeFrameVertices(int shapeIndex, int frameIndex, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents) => throw new NotImplementedException("[7/8]");
        public void AddBlendShapeFrame(string shapeName, float frameWeight, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents) => throw new NotImplementedException("[7/8]");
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
