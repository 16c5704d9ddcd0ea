// Stand-in for UnityEngine's physics queries and colliders (Unity engine, not rebuilt here): rays
// against the colliders' world bounds.
using System;

namespace UnityEngine
{
    public struct Ray
    {
        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }

        public Vector3 origin { get; set; }
        public Vector3 direction { get; set; }
        public Vector3 GetPoint(float distance) => origin + direction * distance;
    }

    public struct RaycastHit
    {
        public Collider collider { get; set; }
        public Vector3 point { get; set; }
        public float distance { get; set; }
        public Transform transform => collider != null ? collider.transform : null;
    }

    public static class Physics
    {
        /// <summary>The nearest enabled collider of the scene, on a layer of the mask, whose world bounds the ray meets.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            bool hit = false;
            foreach (var root in StandIn.Scene.Roots.ToArray())
            {
                foreach (var collider in root.GetComponentsInChildren<Collider>())
                {
                    if (collider.enabled && (layerMask & (1 << collider.gameObject.layer)) != 0
                        && collider.bounds.IntersectRay(ray, out float distance) && distance >= 0f && distance <= maxDistance
                        && (!hit || distance < hitInfo.distance))
                    {
                        hit = true;
                        hitInfo = new RaycastHit { collider = collider, distance = distance, point = ray.GetPoint(distance) };
                    }
                }
            }
            return hit;
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Bounds bounds => WorldBounds(LocalBounds);

        internal virtual Bounds LocalBounds => new Bounds(Vector3.zero, Vector3.zero);

        Bounds WorldBounds(Bounds local)
        {
            var matrix = transform.localToWorldMatrix;
            var world = new Bounds(matrix.MultiplyPoint3x4(local.center), Vector3.zero);
            for (int i = 0; i < 8; i++)
            {
                var corner = local.center + Vector3.Scale(local.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
                world.Encapsulate(matrix.MultiplyPoint3x4(corner));
            }
            return world;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override Bounds LocalBounds => new Bounds(center, size);
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }

        internal override Bounds LocalBounds => sharedMesh != null ? sharedMesh.bounds : base.LocalBounds;
    }

    public struct LayerMask
    {
        /// <summary>The project's layers, as its tag manager names them.</summary>
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "3DModel", "ForExport" };

        public int value { get; set; }

        public static int NameToLayer(string layerName) => Array.IndexOf(names, layerName) is int i && i >= 0 && layerName != "" ? i : -1;
        public static string LayerToName(int layer) => layer >= 0 && layer < names.Length ? names[layer] : "";
        public static implicit operator int(LayerMask mask) => mask.value;
    }

    public static class JsonUtility
    {
        public static T FromJson<T>(string json) => Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json);
        public static object FromJson(string json, Type type) => Newtonsoft.Json.JsonConvert.DeserializeObject(json, type);
        public static string ToJson(object obj) => Newtonsoft.Json.JsonConvert.SerializeObject(obj);
    }
}
