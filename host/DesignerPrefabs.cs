// Stands in for Unity's part: the prefabs the editor built into Resources and the asset bundles.
// OnePartGroup is the UV editor's group for one part (a Part on the UI side, the followers that copy
// it into the render texture on the RT side); the clothes models are placeholders: a root with one
// child per UV part, each with a renderer (a material with the resource's texture) and a collider.
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using static Host.SceneKit;

namespace Host
{
    public static class DesignerPrefabs
    {
        const FollowType RectImageColor = FollowType.Rect | FollowType.Image | FollowType.Color;

        /// <summary>Registers OnePartGroup and the three models of every catalog resource.</summary>
        public static void Register(List<ClothesResource> resources)
        {
            Prefabs.Register("OnePartGroup", OnePartGroup());
            foreach (var resource in resources)
            {
                var material = new Material(Shader.Find("Standard")) { name = resource.Name };
                material.mainTexture = Texture(resource);
                Prefabs.Register(resource.Name, Model(resource, resource.Name, material, true));
                Prefabs.Register(resource.Name + "_A", Model(resource, resource.Name + "_A", material, false));
                // The export model exists only for spring-bone versions, as the catalog lists it.
                if (resource.Springbone)
                {
                    var export = Model(resource, resource.Name + "_B", material, true);
                    // The export model carries its spring bones, as the art's prefab does.
                    export.AddComponent<DIYAvatar.DIYSpringBoneInfos>().infos = resource.SpringBones?.ToObject<DIYAvatar.DIYSpringBoneInfos.SpringBoneInfo[]>();
                    Prefabs.Register(resource.Name + "_B", export);
                }
            }
        }

        /// <summary>
        /// UI: the Part (background, mask with the layer template, inner line, AO); RT: one Follow for
        /// each of them, which Part.Update makes copy its BeFollow into the render texture canvas.
        /// </summary>
        public static GameObject OnePartGroup()
        {
            var group = new GameObject("OnePartGroup");

            var ui = Ui("UI", group.transform, 0f, 0f, 1024f, 1024f);
            var uiImage = AddImage(ui, null);
            uiImage.color = new Color(1f, 1f, 1f, 0f);
            uiImage.raycastTarget = false;
            var part = ui.AddComponent<Part>();

            var rt = Ui("RT", group.transform, 0f, 0f, 1024f, 1024f);

            var bg = Pair("Bg", ui.transform, rt.transform, RectImageColor);
            var mask = Pair("Mask", ui.transform, rt.transform, RectImageColor);
            mask.gameObject.AddComponent<Mask>();
            mask.follow.gameObject.AddComponent<Mask>();
            var findCenter = mask.gameObject.AddComponent<FindCenter>();

            var layerBe = Pair("Layer", mask.transform, mask.follow.transform, RectImageColor | FollowType.Active | FollowType.SiblingIndex);
            var layer = layerBe.gameObject.AddComponent<Layer>();
            var drag = layerBe.gameObject.AddComponent<MyDrag>();
            drag.parentRectTransform = (RectTransform)mask.transform;
            var cursor = layerBe.gameObject.AddComponent<SetCursor>();
            cursor.cursor = BlankTexture("MoveCursor", 32, 32, Color.white);
            cursor.hotspot = new Vector2(16f, 16f);

            var innerLine = Pair("InnerLine", ui.transform, rt.transform, FollowType.Rect | FollowType.Image | FollowType.Active);
            var ao = Pair("AO", ui.transform, rt.transform, FollowType.Rect | FollowType.Image | FollowType.Active);

            var flag = Ui("Flag", ui.transform, 0f, 0f, 8f, 8f);
            findCenter.flag = flag.transform;

            part.bgBeFollow = bg;
            part.maskBeFollow = mask;
            part.layerTemplate = layer;
            part.findCenter = findCenter;
            part.innerLineBeFollow = innerLine;
            part.aoBeFollow = ao;
            return group;
        }

        /// <summary>A BeFollow with an Image on the UI side and its Follow with an Image on the RT side.</summary>
        static BeFollow Pair(string name, Transform uiParent, Transform rtParent, FollowType type)
        {
            var uiObject = Ui(name, uiParent, 0f, 0f, 1024f, 1024f);
            AddImage(uiObject).raycastTarget = false;
            var beFollow = uiObject.AddComponent<BeFollow>();

            var rtObject = Ui(name, rtParent, 0f, 0f, 1024f, 1024f);
            AddImage(rtObject).raycastTarget = false;
            var follow = rtObject.AddComponent<Follow>();
            follow.followType = type;

            follow.beFollow = beFollow;
            beFollow.follow = follow;
            return beFollow;
        }

        /// <summary>
        /// A root with one child per UV part on layer 3DModel, side by side at the height the
        /// catalog's camera looks at; each child has a quad mesh, a renderer with the shared material
        /// and a box collider.
        /// </summary>
        public static GameObject Model(ClothesResource resource, string name, Material material, bool skinned)
        {
            int layer = LayerMask.NameToLayer("3DModel");
            var root = new GameObject(name) { layer = layer };
            int count = resource.Parts.Count;
            for (int i = 0; i < count; i++)
            {
                var child = new GameObject(resource.Parts[i]) { layer = layer };
                child.transform.SetParent(root.transform, false);
                var position = new Vector3((i - (count - 1) / 2f) * 0.35f, resource.Position.y, 0f);
                child.transform.localPosition = position;
                var mesh = Quad(resource.Parts[i]);
                Renderer renderer;
                if (skinned)
                {
                    var skin = child.AddComponent<SkinnedMeshRenderer>();
                    skin.sharedMesh = mesh;
                    skin.rootBone = child.transform;
                    renderer = skin;
                }
                else
                {
                    child.AddComponent<MeshFilter>().sharedMesh = mesh;
                    renderer = child.AddComponent<MeshRenderer>();
                }
                renderer.sharedMaterial = material;
                renderer.localBounds = mesh.bounds;
                renderer.bounds = new Bounds(position, mesh.bounds.size);
                var collider = child.AddComponent<BoxCollider>();
                collider.center = Vector3.zero;
                collider.size = new Vector3(0.3f, 0.4f, 0.2f);
            }
            return root;
        }

        static Mesh Quad(string name)
        {
            return new Mesh
            {
                name = name,
                vertices = new[] { new Vector3(-0.15f, -0.2f, 0f), new Vector3(0.15f, -0.2f, 0f), new Vector3(0.15f, 0.2f, 0f), new Vector3(-0.15f, 0.2f, 0f) },
                normals = new[] { Vector3.back, Vector3.back, Vector3.back, Vector3.back },
                uv = new[] { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(1f, 1f), new Vector2(0f, 1f) },
                triangles = new[] { 0, 2, 1, 0, 3, 2 },
                bounds = new Bounds(Vector3.zero, new Vector3(0.3f, 0.4f, 0.01f)),
            };
        }

        /// <summary>The resource's own UV texture as the model's material texture; blank when missing.</summary>
        static Texture2D Texture(ClothesResource resource)
        {
            var texture = new Texture2D(2, 2);
            if (resource.TextureFile != null && File.Exists(resource.TextureFile))
            {
                texture.LoadImage(File.ReadAllBytes(resource.TextureFile));
            }
            texture.name = resource.Name;
            return texture;
        }
    }
}
