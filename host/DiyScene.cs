// Stands in for Unity's part: a game that loads the avatar SDK (001_DIYAvatar). Build() writes the
// example's asset bundles into <persistentDataPath>/DIYBundles (zips: manifest.json, "<id>_info.json",
// a PNG for a texture), registers their prefabs (made here, as the SDK's artists make them in Unity)
// under the bundle names, registers the links with DIYArtisan.AddAssetsInfo and puts a
// DIYCharacterSource with the avatar JSON on the root object "Avatar". DiyCommands takes the SDK
// calls as typed commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using DIYAvatar;
using UnityEngine;
using UnityEngine.StandIn;
using VRM;
using static Host.SceneKit;

namespace Host
{
    /// <summary>
    /// Builds the example's content in a fixed order: it writes one bundle zip per id into
    /// BundleFolder and registers each prefab under that same id. It then hands the id-to-link map
    /// to DIYArtisan and only after that creates the "Avatar" root that carries the avatar JSON.
    /// </summary>
    public static class DiyScene
    {
        /// <summary>
        /// These three values reach Application through SetIdentity, and Version also becomes the
        /// roleCfg version of both editor roots.
        /// </summary>
        public const string CompanyName = "UGC";
        public const string ProductName = "DIYAvatar";
        public const string Version = "1.0.0";
        /// <summary>The layer the DIYCharacterSource gives its character.</summary>
        public const int Layer = 8;

        /// <summary>
        /// Flat (bone, parent) pairs, 17 of them; an empty parent puts the bone straight under the
        /// body root. Body creates bones in this order and looks each parent up in what it has
        /// already made, so a parent must come before its children: "Spine","Hips" works only
        /// because "Hips" is the first pair. Every name here also needs an entry in Body's offsets.
        /// </summary>
        static readonly string[] BodyBones =
        {
            "Hips", "", "Spine", "Hips", "Chest", "Spine", "Neck", "Chest", "Head", "Neck",
            "LeftUpperArm", "Chest", "LeftLowerArm", "LeftUpperArm", "RightUpperArm", "Chest", "RightLowerArm", "RightUpperArm",
            "LeftUpperLeg", "Hips", "LeftLowerLeg", "LeftUpperLeg", "LeftFoot", "LeftLowerLeg",
            "RightUpperLeg", "Hips", "RightLowerLeg", "RightUpperLeg", "RightFoot", "RightLowerLeg", "LeftEye", "Head", "RightEye", "Head",
        };

        /// <summary>
        /// Recomputed on every access from persistentDataPath, so it follows whatever the
        /// Application values are at the time it is read.
        /// </summary>
        public static string BundleFolder => Path.Combine(Application.persistentDataPath, "DIYBundles");

        public static void SetIdentity()
        {
            Application.companyName = CompanyName;
            Application.productName = ProductName;
            Application.version = Version;
        }

        /// <summary>
        /// Writes and registers the bundles, then builds the scene: the object "Avatar" with a
        /// DIYCharacterSource holding the avatar JSON (it builds at Start). Returns the source.
        /// </summary>
        public static DIYCharacterSource Build(string avatarJson)
        {
            // The identity is set first, so Application's names and version are in place before
            // WriteBundles reads BundleFolder.
            SetIdentity();
            // The previous flag is kept and put back once the scene is made, so a caller that was
            // already building keeps its own value.
            bool building = Scene.Building;
            Scene.Building = true;
            // The links are registered before the source object exists, so the ids named in the
            // avatar JSON are known to DIYArtisan by the time the source builds at Start.
            var links = WriteBundles();
            DIYArtisan.AddAssetsInfo(ref links);

            var source = Go("Avatar", null).AddComponent<DIYCharacterSource>();
            // The avatar JSON and the layer go into the serialized fields by name before Start
            // runs.
            Set(source, "m_avatarStringData", avatarJson);
            Set(source, "m_layer", Layer);
            // One default controller plus one custom controller per sex, each with its own
            // trigger; the info command reports a trigger whose animator bool is set.
            source.CharacterAnimatorController = Controller("DIY_Default");
            source.CustomAnimatorList.Add(new DIYAvatarCustomAnimator { Gender = DIYSexType.Female, Animator = Controller("DIY_Female"), Trigger = "Greet" });
            source.CustomAnimatorList.Add(new DIYAvatarCustomAnimator { Gender = DIYSexType.Male, Animator = Controller("DIY_Male"), Trigger = "Wave" });
            Scene.Building = building;
            return source;
        }

        /// <summary>
        /// A controller that carries nothing but its name, which the info command prints as the
        /// animator.
        /// </summary>
        static RuntimeAnimatorController Controller(string name) => new RuntimeAnimatorController { name = name };

        /// <summary>One bundle an id: its info, and its prefab (registered under the id) or texture. Returns id → link.</summary>
        static Dictionary<string, string> WriteBundles()
        {
            // Creating a folder that already exists does nothing, so repeated builds reuse the
            // same folder.
            Directory.CreateDirectory(BundleFolder);
            // The shared empty array makes Info write "mutex":[] for every bundle except the
            // dress.
            var none = new DIYPartType[0];
            // Each key must equal the prefab's name, because Bundle registers the prefab and
            // writes the manifest under prefab.name while this map links the key. The dress is a
            // Top bundle whose mutex lists Bottom, and there are two editor roots, one female and
            // one male.
            var links = new Dictionary<string, string>
            {
                ["diy_editor"] = Bundle(EditorRoot("diy_editor", DIYSexType.Female), DIYPartType.Editor, DIYAddType.None, none),
                ["diy_editor_m"] = Bundle(EditorRoot("diy_editor_m", DIYSexType.Male), DIYPartType.Editor, DIYAddType.None, none),
                ["diy_body_f"] = Bundle(Body(), DIYPartType.Body, DIYAddType.None, none),
                ["diy_head_01"] = Bundle(Head(), DIYPartType.Head, DIYAddType.None, none),
                ["diy_hair_01"] = Bundle(SpringHair(), DIYPartType.Hair, DIYAddType.Dynamic, none),
                ["diy_hair_02"] = Bundle(Part("diy_hair_02", "Bob", new[] { "Head" }, ("HairRoot", "Head")), DIYPartType.Hair, DIYAddType.Static, none),
                ["diy_top_01"] = Bundle(Part("diy_top_01", "Shirt", new[] { "Chest", "Spine", "LeftUpperArm", "RightUpperArm" }), DIYPartType.Top, DIYAddType.None, none),
                ["diy_dress_01"] = Bundle(Part("diy_dress_01", "Dress", new[] { "Hips", "Spine", "Chest" }, ("Skirt_Root", "Hips"), ("Skirt_1", "Skirt_Root")),
                    DIYPartType.Top, DIYAddType.Static, new[] { DIYPartType.Bottom }),
                ["diy_bottom_01"] = Bundle(Part("diy_bottom_01", "Jeans", new[] { "Hips", "LeftUpperLeg", "RightUpperLeg", "LeftLowerLeg", "RightLowerLeg" }), DIYPartType.Bottom, DIYAddType.None, none),
                ["diy_bottom_02"] = Bundle(Part("diy_bottom_02", "Shorts", new[] { "Hips", "LeftUpperLeg", "RightUpperLeg" }), DIYPartType.Bottom, DIYAddType.None, none),
                ["diy_shoes_01"] = Bundle(Part("diy_shoes_01", "Sneakers", new[] { "LeftFoot", "RightFoot" }), DIYPartType.Shoes, DIYAddType.None, none),
            };
            // The only texture bundle is an 8×8 PNG in one colour with alpha 0.5; pixel (0,0) is
            // cleared so one pixel has alpha 0 and differs from the rest.
            var freckles = BlankTexture("diy_tex_freckles", 8, 8, new Color(0.6f, 0.4f, 0.3f, 0.5f));
            freckles.SetPixel(0, 0, Color.clear);
            // Passing PNG bytes makes Write name the second manifest asset "diy_tex_freckles.png"
            // instead of a prefab, and the info records the Texture asset type under the Head
            // part.
            links["diy_tex_freckles"] = Write("diy_tex_freckles", Info(DIYPartType.Head, DIYAddType.None, DIYAssetType.Texture, none), freckles.EncodeToPNG());
            return links;
        }

        /// <summary>
        /// The enums are written as their integer values, and the role is the literal "DIYGirl" for
        /// every bundle, the male editor root's included.
        /// </summary>
        static string Info(DIYPartType part, DIYAddType add, DIYAssetType type, DIYPartType[] mutex) =>
            "{\"role\":\"DIYGirl\",\"part\":" + (int)part + ",\"add\":" + (int)add + ",\"type\":" + (int)type
            + ",\"mutex\":[" + string.Join(",", mutex.Select(m => (int)m)) + "]}";

        static string Bundle(GameObject prefab, DIYPartType part, DIYAddType add, DIYPartType[] mutex)
        {
            // The prefab is registered under its own name, the same string that becomes the bundle
            // id, the manifest key and the file name.
            Prefabs.Register(prefab.name, prefab);
            return Write(prefab.name, Info(part, add, DIYAssetType.Prefab, mutex), null);
        }

        /// <summary>The bundle file "&lt;id&gt;.bundle"; its link is the file:// URL.</summary>
        static string Write(string id, string info, byte[] png)
        {
            // ZipFile.Open in Create mode fails on an existing file, so a bundle left by an
            // earlier run is deleted first; File.Delete does nothing when there is no file.
            var path = Path.Combine(BundleFolder, id + ".bundle");
            File.Delete(path);
            // For "diy_hair_02" the result is
            // {"BundleName":"diy_hair_02","Assets":[{"Keys":["diy_hair_02_info"],"File":"diy_hair_02_info.json"},{"Keys":["diy_hair_02"],"Prefab":"diy_hair_02"}]}.
            // For the texture the second asset reads "File":"diy_tex_freckles.png" instead.
            var asset = png != null ? "\"File\":\"" + id + ".png\"" : "\"Prefab\":\"" + id + "\"";
            var manifest = "{\"BundleName\":\"" + id + "\",\"Assets\":[{\"Keys\":[\"" + id + "_info\"],\"File\":\"" + id + "_info.json\"},"
                + "{\"Keys\":[\"" + id + "\"]," + asset + "}]}";
            // Disposing the archive writes its central directory, so the file is complete before
            // its link is returned.
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                Add(zip, "manifest.json", Encoding.UTF8.GetBytes(manifest));
                Add(zip, id + "_info.json", Encoding.UTF8.GetBytes(info));
                if (png != null)
                {
                    Add(zip, id + ".png", png);
                }
            }
            return new Uri(path).AbsoluteUri;
        }

        static void Add(ZipArchive zip, string name, byte[] bytes)
        {
            // A zip archive in Create mode allows only one open entry stream at a time, so each
            // stream is closed before the next entry is added.
            using (var stream = zip.CreateEntry(name).Open())
            {
                stream.Write(bytes, 0, bytes.Length);
            }
        }

        /// <summary>
        /// Every part and body material uses the MToon shader, whose _Color and _ShadeColor
        /// properties are the ones the colour configs and the materials command use.
        /// </summary>
        static Material MToon(string name) => new Material(Shader.Find("VRM/MToon")) { name = name };

        /// <summary>
        /// A part: placeholder bones named like the body's that its mesh is skinned to (the first is
        /// the root bone), its own bones (name, parent) and its skinned mesh.
        /// </summary>
        static GameObject Part(string id, string mesh, string[] bodyBones, params (string name, string parent)[] own)
        {
            // The part's root carries the id as its name, and the prefab is registered under that
            // name.
            var root = new GameObject(id);
            // The body-named bones are flat children of the root, not a chain, and they come first
            // in skin.bones.
            var bones = bodyBones.Select(name => Go(name, root.transform).transform).ToList();
            foreach (var (name, parent) in own)
            {
                // An own bone hangs from the first bone already made with its parent's name, so
                // the parent must be a body bone or an earlier own bone. In SpringHair,
                // "Hair_1_F_end" is listed after "Hair_1_F"; an unknown parent makes First throw
                // InvalidOperationException.
                bones.Add(Go(name, bones.First(b => b.name == parent)).transform);
            }
            var skin = Go(mesh, root.transform).AddComponent<SkinnedMeshRenderer>();
            // The root bone is bodyBones[0], so every call must pass at least one body bone, and
            // each call here does.
            skin.rootBone = bones[0];
            skin.bones = bones.ToArray();
            skin.sharedMesh = new Mesh { name = mesh };
            skin.sharedMaterials = new[] { MToon(mesh) };
            return root;
        }

        /// <summary>Hair added dynamically: its bones "Hair_&lt;n&gt;_F" hang from the head; spring bones swing them.</summary>
        static GameObject SpringHair()
        {
            // The two hair strands hang from the flat Head bone, and the end bone hangs from the
            // first strand.
            var hair = Part("diy_hair_01", "Ponytail", new[] { "Head" }, ("Hair_1_F", "Head"), ("Hair_2_F", "Head"), ("Hair_1_F_end", "Hair_1_F"));
            // The spring-bone info sits on its own child of the hair part. Its root names refer to
            // the part's own bones, and its collider types match the Head and Body groups that
            // EditorRoot declares.
            var springs = Go("SpringBoneInfos", hair.transform).AddComponent<DIYSpringBoneInfos>();
            springs.infos = new[]
            {
                new DIYSpringBoneInfos.SpringBoneInfo
                {
                    rootBoneNames = new[] { "Hair_1_F", "Hair_2_F" },
                    colliderGroupTypes = new[] { DIYColliderGroupType.Head, DIYColliderGroupType.Body },
                    gravityPower = 0.2f,
                },
            };
            return hair;
        }

        static GameObject Head()
        {
            // Part names the mesh child "Face", which is what transform.Find looks up below.
            var head = Part("diy_head_01", "Face", new[] { "Head" });
            // The look-at components go on the head part's root object; EditorRoot's look-at
            // ranges and the shape command's output refer to the look-at applyer.
            head.AddComponent<VRMLookAtHead>();
            head.AddComponent<VRMLookAtBoneApplyer>();
            // The default skin colour is the "Tan" preset's value: 200,144,112 is C89070 and
            // 144,96,72 is 906048.
            var tan = head.transform.Find("Face").gameObject.AddComponent<DIYDefaultColor>();
            (tan.PartType, tan.LitColor, tan.ShadeColor) = (DIYPartType.SkinColor, new Color32(200, 144, 112, 255), new Color32(144, 96, 72, 255));
            return head;
        }

        /// <summary>
        /// The body: a humanoid skeleton (the left foot 0.08 above the ground), a skinned mesh 1.6
        /// high, an Animator, the humanoid description, expressions, and collider groups on the head,
        /// chest, lower arms and upper legs.
        /// </summary>
        static GameObject Body()
        {
            var body = new GameObject("diy_body_f");
            var bones = new Dictionary<string, Transform>();
            // These are local offsets along the parent chain. The left foot ends at 1 − 0.05 −
            // 0.45 − 0.42 = 0.08, the gap EditorRoot sets, and the head sits at 1 + 0.1 + 0.15 +
            // 0.2 + 0.1 = 1.55.
            var offsets = new Dictionary<string, Vector3>
            {
                ["Hips"] = new Vector3(0f, 1f, 0f), ["Spine"] = new Vector3(0f, 0.1f, 0f), ["Chest"] = new Vector3(0f, 0.15f, 0f),
                ["Neck"] = new Vector3(0f, 0.2f, 0f), ["Head"] = new Vector3(0f, 0.1f, 0f),
                ["LeftUpperArm"] = new Vector3(0.15f, 0.15f, 0f), ["LeftLowerArm"] = new Vector3(0.25f, 0f, 0f),
                ["RightUpperArm"] = new Vector3(-0.15f, 0.15f, 0f), ["RightLowerArm"] = new Vector3(-0.25f, 0f, 0f),
                ["LeftUpperLeg"] = new Vector3(0.1f, -0.05f, 0f), ["LeftLowerLeg"] = new Vector3(0f, -0.45f, 0f), ["LeftFoot"] = new Vector3(0f, -0.42f, 0f),
                ["RightUpperLeg"] = new Vector3(-0.1f, -0.05f, 0f), ["RightLowerLeg"] = new Vector3(0f, -0.45f, 0f), ["RightFoot"] = new Vector3(0f, -0.42f, 0f),
                ["LeftEye"] = new Vector3(0.03f, 0.06f, 0.08f), ["RightEye"] = new Vector3(-0.03f, 0.06f, 0.08f),
            };
            // The loop walks the pairs two entries at a time, so BodyBones must keep an even
            // length.
            for (int i = 0; i < BodyBones.Length; i += 2)
            {
                var bone = Go(BodyBones[i], BodyBones[i + 1] == "" ? body.transform : bones[BodyBones[i + 1]]).transform;
                bone.localPosition = offsets[bone.name];
                bones[bone.name] = bone;
            }
            // These six bones are the ones EditorRoot's DIYCollider groups name, so each named
            // bone carries a collider group.
            foreach (var name in new[] { "Head", "Chest", "LeftLowerArm", "RightLowerArm", "LeftUpperLeg", "RightUpperLeg" })
            {
                bones[name].gameObject.AddComponent<VRMSpringBoneColliderGroup>();
            }
            var skin = Go("Body", body.transform).AddComponent<SkinnedMeshRenderer>();
            skin.rootBone = bones["Hips"];
            skin.bones = bones.Values.ToArray();
            // Two vertices span the box from (−0.25, 0, −0.15) to (0.25, 1.6, 0.15); the bounds
            // set below, centred at 0.8 with size (0.5, 1.6, 0.3), cover exactly that box.
            skin.sharedMesh = new Mesh { name = "Body", vertices = new[] { new Vector3(-0.25f, 0f, -0.15f), new Vector3(0.25f, 1.6f, 0.15f) } };
            skin.sharedMaterials = new[] { MToon("Skin") };
            skin.bounds = new Bounds(new Vector3(0f, 0.8f, 0f), new Vector3(0.5f, 1.6f, 0.3f));

            body.AddComponent<Animator>();
            // The humanoid description lists 11 bones and no arm bones. Each boneName is the
            // enum's name, so HumanBodyBones.LeftFoot maps to the bone object "LeftFoot".
            var description = ScriptableObject.CreateInstance<UniHumanoid.AvatarDescription>();
            description.human = new[] { HumanBodyBones.Hips, HumanBodyBones.Spine, HumanBodyBones.Chest, HumanBodyBones.Neck, HumanBodyBones.Head,
                HumanBodyBones.LeftUpperLeg, HumanBodyBones.RightUpperLeg, HumanBodyBones.LeftFoot, HumanBodyBones.RightFoot, HumanBodyBones.LeftEye, HumanBodyBones.RightEye }
                .Select(b => new UniHumanoid.BoneLimit { humanBone = b, boneName = b.ToString() }).ToArray();
            body.AddComponent<VRMHumanoidDescription>().Description = description;
            var expressions = ScriptableObject.CreateInstance<BlendShapeAvatar>();
            foreach (var name in new[] { "Neutral", "Joy", "Angry" })
            {
                // Each frame has two zero deltas, one per vertex, so it leaves the mesh shape
                // unchanged.
                skin.sharedMesh.AddBlendShapeFrame(name, 100f, new Vector3[2], null, null);
                var clip = ScriptableObject.CreateInstance<BlendShapeClip>();
                clip.BlendShapeName = name;
                // The binding index is the clip count before Add, so Neutral gets 0, Joy 1 and
                // Angry 2, matching the order the blend shapes are added to the mesh.
                clip.Values = new[] { new BlendShapeBinding { RelativePath = "Body_mesh", Index = expressions.Clips.Count, Weight = 100f } };
                expressions.Clips.Add(clip);
            }
            body.AddComponent<VRMBlendShapeProxy>().BlendShapeAvatar = expressions;
            return body;
        }

        /// <summary>
        /// The editor root: its config (role and sex, part configs with static bone pairs), one entity
        /// a part type (ids, the skin colour, the height slider), presets and the collider groups.
        /// </summary>
        static GameObject EditorRoot(string id, DIYSexType sex)
        {
            var go = new GameObject(id);
            var root = go.AddComponent<DIYEditorRoot>();
            var config = go.AddComponent<DIYEditorRootConfig>();
            // The role type follows the sex, "DIYBoy" or "DIYGirl", and the version is the shared
            // Version.
            config.roleCfg = new DIYRoleCfg { type = sex == DIYSexType.Male ? "DIYBoy" : "DIYGirl", sex = sex, version = Version };
            // The static pairs match the parts' own bones: "HairRoot" under Head in diy_hair_02
            // and "Skirt_Root" under Hips in the dress.
            config.partCfgs = new[]
            {
                PartCfg(DIYPartType.Head), PartCfg(DIYPartType.Hair, "HairRoot", "Head"), PartCfg(DIYPartType.Top, "Skirt_Root", "Hips"),
                PartCfg(DIYPartType.Bottom), PartCfg(DIYPartType.Shoes),
            };
            root.EditorCfg = config;
            // The names match Body's bone objects, and the 0.08 gap equals the left foot's height
            // in Body.
            root.m_boneRootName = "Hips";
            root.m_boneFootName = "LeftFoot";
            root.m_gap = 0.08f;
            // The linear curve maps 0 to 0 and 1 to 1; the shape command prints the outer and
            // inner ranges back.
            var ease = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
            root.m_lookAtData = new DIYEditorRoot.VRMLookAtData
            {
                HorizontalRangeDegreeOuterY_Min = 10f, HorizontalRangeDegreeOuterY_Max = 20f, HorizontalRangeDegreeOuterY_Curve = ease,
                HorizontalRangeDegreeInnerY_Min = 6f, HorizontalRangeDegreeInnerY_Max = 12f,
            };

            var entities = Go("Entities", go.transform);
            // Each entity object is named from the enum name plus "Entity", for example
            // "HairEntity".
            foreach (var part in new[] { DIYPartType.Body, DIYPartType.Head, DIYPartType.Editor, DIYPartType.Hair, DIYPartType.Top, DIYPartType.Bottom, DIYPartType.Shoes })
            {
                Go(part + "Entity", entities.transform).AddComponent<DIYEntityIds>().PartType = part;
            }
            var color = Go("SkinColorEntity", entities.transform).AddComponent<DIYEntityColor>();
            color.PartType = DIYPartType.SkinColor;
            // The body's material by index, the face's by name.
            color.ColorConfigs = new[] { "Body_mesh", "Head_mesh" }.Select(mesh => new DIYMaterialColorConfig
                { meshName = mesh, isUseIndex = mesh == "Body_mesh", materialName = "Face", litColorAttributeName = "_Color", shadeColorAttributeName = "_ShadeColor" }).ToArray();
            // The default colour is FFE0D0FF lit and C89682FF shade in the RRGGBBAA form the
            // colour command takes.
            color.DefaultColor = new DIYColorGroup { litColor = new Color32(255, 224, 208, 255), shadeColor = new Color32(200, 150, 130, 255) };
            var height = Go("HeightTransEntity", entities.transform).AddComponent<DIYEntityTransforms>();
            height.PartType = DIYPartType.HeightTrans;
            // The height slider scales only the y axis, from 0.9 to 1.1, on the four leg bones and
            // the spine; the body presets give HeightTrans values of 0.9 and 0.1.
            height.Bones = new[] { "LeftUpperLeg", "RightUpperLeg", "LeftLowerLeg", "RightLowerLeg", "Spine" }
                .Select(bone => new DIYEntityTransforms.BoneScale { boneName = bone, minScale = new Vector3(1f, 0.9f, 1f), maxScale = new Vector3(1f, 1.1f, 1f) }).ToArray();
            var iris = Go("IrisDistanceTransEntity", entities.transform).AddComponent<DIYEntityTransforms>();
            iris.PartType = DIYPartType.IrisDistanceTrans;
            // Iris distance scales only the x axis of both eyes, from 0.8 to 1.2.
            iris.Bones = new[] { "LeftEye", "RightEye" }
                .Select(bone => new DIYEntityTransforms.BoneScale { boneName = bone, minScale = new Vector3(0.8f, 1f, 1f), maxScale = new Vector3(1.2f, 1f, 1f) }).ToArray();

            var presets = Go("Presets", go.transform);
            // Preset data is JSON keyed by part type name; skin colour is "lit,shade" in RRGGBBAA,
            // and parts are given as "0,<bundle id>".
            Preset(presets, DIYPresetType.Face, ("Fair", "{\"SkinColor\":\"FFF0E8FF,D8B8A8FF\"}"), ("Tan", "{\"SkinColor\":\"C89070FF,906048FF\"}"));
            Preset(presets, DIYPresetType.Body, ("Tall", "{\"HeightTrans\":\"0.9\"}"), ("Short", "{\"HeightTrans\":\"0.1\"}"));
            Preset(presets, DIYPresetType.Outfit, ("Summer", "{\"Hair\":\"0,diy_hair_02\",\"Top\":\"0,diy_dress_01\"}"),
                ("Casual", "{\"Top\":\"0,diy_top_01\",\"Bottom\":\"0,diy_bottom_02\"}"));

            // The four groups name the same bones Body gives collider groups; spring infos refer
            // to them by type.
            Go("Colliders", go.transform).AddComponent<DIYCollider>().Groups = new[]
            {
                Colliders(DIYColliderGroupType.Head, "Head"), Colliders(DIYColliderGroupType.Body, "Chest"),
                Colliders(DIYColliderGroupType.Arms, "LeftLowerArm", "RightLowerArm"), Colliders(DIYColliderGroupType.Legs, "LeftUpperLeg", "RightUpperLeg"),
            };
            return go;
        }

        /// <summary>A part config with no default mutexes and, given, one static bone pair.</summary>
        static DIYPartCfg PartCfg(DIYPartType type, string partNode = null, string bodyNode = null) => new DIYPartCfg
        {
            type = type,
            mutexes = new DIYPartType[0],
            partPairs = partNode == null ? new DIYPartPair[0] : new[] { new DIYPartPair { partNode = partNode, bodyNode = bodyNode } },
        };

        /// <summary>
        /// Each preset type gets its own child named "&lt;Type&gt;Presets", holding its configs in
        /// the given order.
        /// </summary>
        static void Preset(GameObject parent, DIYPresetType type, params (string name, string data)[] configs)
        {
            var preset = Go(type + "Presets", parent.transform).AddComponent<DIYUtilPreset>();
            preset.PresetType = type;
            preset.Configs = configs.Select(c => new DIYPresetConfig { name = c.name, data = c.data }).ToArray();
        }

        static DIYCollider.ColliderGroup Colliders(DIYColliderGroupType type, params string[] bones) =>
            new DIYCollider.ColliderGroup { type = type, transformNames = bones };
    }

    /// <summary>
    /// The diy scene's commands: the SDK calls on the character built last (the manager's current
    /// one), then the common commands (frames, wait, show, quit ...).
    /// </summary>
    public sealed class DiyCommands
    {
        /// <summary>
        /// The help command prints this text after the common commands' help.
        /// </summary>
        public const string Help =
            "change ID                                DIYManager.LoadAndProcessAsset(ID): prints the result when done\n" +
            "body PART DATA                           DIYManager.ChangeBody(PART, DATA) (PART: a DIYPartType name)\n" +
            "clear PART | value PART                  DIYManager.ClearPart(PART) / print GetBodyValue(PART)\n" +
            "data | info                              print GetAvatarStringData() / the character (state, sex, height, meshes ...)\n" +
            "avatar FILE                              destroy the character, give the DIYCharacterSource FILE's avatar JSON (it rebuilds)\n" +
            "create FILE [PATH]                       DIYArtisan.CreateCharacter from FILE on a new object (or the root object PATH)\n" +
            "destroy | cancel                         DIYManager.DestroyCharacter / DIYArtisan.CancelAllGenerating()\n" +
            "release unused|all | bundles             release asset bundles / print each id's load state and retain count\n" +
            "clearcache | timeout SECONDS             DIYArtisan.ClearAllPersistentFiles() / SetRequestTimeout(SECONDS)\n" +
            "debug None|Error|Warning|Log             DIYArtisan.SetDebugLevel\n" +
            "colour PART LIT SHADE                    the colour entity's SetColor and Apply (RRGGBBAA)\n" +
            "tint|texture MESH MAT PROP COLOR|ID      SetMaterialColor / SetMaterialTexture (MAT: index or name)\n" +
            "materials MESH | defaultcolor            print MESH's materials / ApplyDefaultColor\n" +
            "preset TYPE [INDEX] | apply | print      list or ApplyPreset / DIYEditorRoot.Apply() / ToString, PrintData\n" +
            "shape | emoji [NAME VALUE [TIME]]        print hips, foot, head, look-at / SetEmoji, or print the weights\n" +
            "optimize | springs on|off | bounds       Optimize / SetSpringBonesEnabled / RecalculateBounds\n" +
            "ready | collect | blend ID X Y           the source's ReadyForEditor / CollectAssetInfo / both blends";

        /// <summary>
        /// Run sends a line to Execute only when its first word, in any case, is in this list;
        /// every other line goes to the common commands. The list has to stay in step with
        /// Execute's cases.
        /// </summary>
        static readonly string[] Verbs = { "change", "body", "clear", "value", "data", "info", "avatar", "create", "destroy", "cancel", "release", "bundles", "clearcache", "timeout", "debug", "help",
            "colour", "tint", "texture", "materials", "defaultcolor", "preset", "apply", "print", "shape", "emoji", "optimize", "springs", "bounds", "ready", "collect", "blend" };

        readonly TextWriter output;
        readonly Commands common;
        readonly DIYCharacterSource source;

        public DiyCommands(TextWriter output, DIYCharacterSource source)
        {
            this.output = output;
            this.source = source;
            // The common commands share the same writer, so both sets of output end up in one
            // stream.
            common = new Commands(output);
        }

        /// <summary>Set when the application quits: the host reads no further command.</summary>
        public bool Ended
        {
            // Ended is only passed through to the common commands, which also handle quitting.
            get => common.Ended;
            set => common.Ended = value;
        }

        public void Run(string line)
        {
            // A null separator array splits on any whitespace, and empty entries are dropped, so "
            // clear   hair " gives ["clear","hair"].
            var words = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || !Verbs.Contains(words[0].ToLowerInvariant()))
            {
                common.Run(line);
                return;
            }
            // The trimmed line is echoed before running, so output from later callbacks appears
            // after the command that started it.
            Write("> " + line.Trim());
            try
            {
                Execute(words[0].ToLowerInvariant(), words);
            }
            catch (CommandError e)
            {
                // Argument problems raised as CommandError print as an "error:" line. Anything
                // else, such as a missing file or a bad number, goes to Debug.LogException
                // instead.
                Write("error: " + e.Message);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// This is null when the manager has no current editor root, and otherwise it is that
        /// root's character.
        /// </summary>
        static DIYCharacter Current => DIYManager.Instance.CurrentEditorRoot != null ? DIYManager.Instance.CurrentEditorRoot.Character : null;

        void Execute(string verb, string[] words)
        {
            var manager = DIYManager.Instance;
            var character = Current;
            var root = character?.EditorRoot;
            // This is null when there is no character or it has no direct child "Body_mesh"; only
            // emoji and bounds use it.
            var body = character?.transform.Find("Body_mesh")?.GetComponent<SkinnedMeshRenderer>();
            // Only these verbs run without a character; every other verb needs Current, its root
            // or its body.
            if (character == null && !new[] { "avatar", "create", "destroy", "cancel", "release", "bundles", "clearcache", "timeout", "debug", "help", "ready", "blend" }.Contains(verb))
            {
                throw new CommandError("no character");
            }
            switch (verb)
            {
                case "change":
                    var id = Arg(words, 1);
                    // Loading is asynchronous: the done or failed line is written from the
                    // callback, after this command has returned.
                    manager.LoadAndProcessAsset(id, ok => Write("change " + id + ": " + (ok ? "done" : "failed")), character);
                    break;
                case "body":
                    manager.ChangeBody(Part(words), Arg(words, 2), character);
                    break;
                case "clear":
                    manager.ClearPart(Part(words));
                    break;
                case "value":
                    Write(Part(words) + " = \"" + manager.GetBodyValue(Part(words), character) + "\"");
                    break;
                case "data":
                    Write(manager.GetAvatarStringData(character));
                    break;
                case "info":
                    Info(character);
                    break;
                case "avatar":
                    // The file is read before anything is destroyed, so a read failure leaves the
                    // current character as it was.
                    var json = File.ReadAllText(Arg(words, 1));
                    manager.DestroyCharacter(source.Character);
                    // The character's components and children go at the end of the frame.
                    Player.Frame();
                    source.AvatarStringData = json;
                    break;
                case "create":
                    Create(File.ReadAllText(Arg(words, 1)), words.Length > 2 ? Target(words[2]) : null);
                    break;
                case "destroy":
                    manager.DestroyCharacter(character);
                    break;
                case "cancel":
                    DIYArtisan.CancelAllGenerating();
                    break;
                case "release":
                    // Any word other than "all" releases only unused bundles, but a word must
                    // still be given.
                    if (Arg(words, 1) == "all")
                    {
                        DIYArtisan.ReleaseAllAssetBundles();
                    }
                    else
                    {
                        DIYArtisan.ReleaseUnusedAssetBundles();
                    }
                    break;
                case "bundles":
                    // Sorted by id. A bundle with no Info counts as not loaded; otherwise the ref
                    // counts of all its assets are added up.
                    foreach (var data in DIYAssetLibary.Instance.GetAllAssetsData().OrderBy(d => d.ID))
                    {
                        Write(data.ID + ": " + (data.Info == null ? "not loaded" : "loaded, retained " + data.GetAssetDic().Values.Sum(a => a.GetRefCount())));
                    }
                    break;
                case "clearcache":
                    DIYArtisan.ClearAllPersistentFiles();
                    break;
                case "timeout":
                    // A value that isn't an integer throws FormatException, which Run logs.
                    DIYArtisan.SetRequestTimeout(int.Parse(Arg(words, 1), CultureInfo.InvariantCulture));
                    break;
                case "debug":
                    // Parsing ignores case, so "warning" selects Warning.
                    DIYArtisan.SetDebugLevel(Enum.Parse<DIYDebugLevel>(Arg(words, 1), true));
                    break;
                case "help":
                    Write(Commands.Help + "\n" + Help);
                    break;
                case "colour":
                    // The cast throws InvalidCastException, which Run logs, when the part's entity
                    // isn't a colour entity.
                    var entity = (DIYEntityColor)root.GetEntity(Part(words));
                    entity.SetColor(Hex(Arg(words, 2)), Hex(Arg(words, 3)));
                    entity.Apply(true, (e, ok) => Write("colour " + e.PartType + ": " + (ok ? "done" : "failed")));
                    break;
                case "tint":
                    // The words are "tint MESH MAT PROP COLOR", so the colour is the fifth word.
                    root.SetMaterialColor(Material(words), Hex(Arg(words, 4)));
                    break;
                case "texture":
                case "blend":
                    var config = verb == "texture" ? Material(words) : null;
                    // For texture the words are MESH MAT PROP ID, so the id is the fifth word; for
                    // blend they are ID X Y, so it is the second.
                    var asked = Arg(words, config != null ? 4 : 1);
                    DIYAssetBundleManager.Instance.LoadAssetData(asked, asset =>
                    {
                        // An asset that isn't a texture asset, or whose texture isn't a Texture2D,
                        // leaves null and prints the error line.
                        var texture = (asset as DIYAssetTexture)?.CreateTexture() as Texture2D;
                        if (texture == null)
                        {
                            Write("error: " + asked + " is no texture asset");
                        }
                        else if (config != null)
                        {
                            root.SetMaterialTexture(config, texture);
                        }
                        else
                        {
                            // Both blends on a clear target twice the texture's size.
                            var at = new Vector2(N(Arg(words, 2)), N(Arg(words, 3)));
                            // The target holds 4·w·h pixels, which is (2w)·(2h), and its row width
                            // of 2w is passed to both blends; the 8×8 freckles give a 16×16 target
                            // of 256 pixels. Both buffers start at all zeros, so a pixel with
                            // nonzero alpha counts as changed.
                            Color32[] plain = new Color32[4 * texture.width * texture.height], job = new Color32[plain.Length];
                            DIYCore.BlendTexture(texture, plain, at, 2 * texture.width);
                            DIYCore.BlendTextureWithJob(texture, job, at, 2 * texture.width);
                            Write("blend " + asked + ": " + plain.Count(c => c.a != 0) + " pixels changed, the job's the same: " + plain.SequenceEqual(job));
                        }
                    });
                    break;
                case "materials":
                    // Transform.Find with a plain name looks only at direct children; each
                    // material's line lists only the colour properties it has.
                    foreach (var material in character.transform.Find(Arg(words, 1)).GetComponent<Renderer>().sharedMaterials)
                    {
                        Write(material.name + string.Concat(new[] { "_Color", "_ShadeColor" }.Where(material.HasProperty).Select(c => " " + c + " " + Hex(material.GetColor(c))))
                            + (material.mainTexture != null ? " _MainTex " + material.mainTexture.name : ""));
                    }
                    break;
                case "defaultcolor":
                    Array.ForEach(character.GetComponentsInChildren<DIYDefaultColor>(), c => c.ApplyDefaultColor(root));
                    break;
                case "preset":
                    var presets = root.GetDIYPresetConfigs(Enum.Parse<DIYPresetType>(Arg(words, 1), true));
                    if (words.Length > 2)
                    {
                        // The index is parsed as a float and truncated, so "1" and "1.7" both pick
                        // entry 1; an index out of range throws and is logged.
                        root.ApplyPreset(presets[(int)N(words[2])].data);
                    }
                    else
                    {
                        Array.ForEach(presets, p => Write(p.name + " " + p.data));
                    }
                    break;
                case "apply":
                    root.Apply();
                    break;
                case "print":
                    Write(root.ToString());
                    root.PrintData();
                    break;
                case "shape":
                    var look = character.GetComponent<VRMLookAtBoneApplyer>();
                    // F prints up to three decimals, so a foot at 0.08 prints "0.08" and 1.0
                    // prints "1".
                    Write("hips " + F(character.transform.FindRecursive("Hips").position.y) + ", left foot " + F(character.transform.FindRecursive("LeftFoot").position.y)
                        + ", head " + (character.GetHead()?.name ?? "none") + ", look-at " + F(look.HorizontalOuter.CurveYRangeDegree) + " " + F(look.HorizontalInner.CurveYRangeDegree));
                    break;
                case "emoji":
                    if (words.Length > 1)
                    {
                        // The optional fourth word is the time, and without it the time is 0.
                        character.SetEmoji(words[1], N(Arg(words, 2)), words.Length > 3 ? N(words[3]) : 0f);
                    }
                    else
                    {
                        // The weights are read from the Body_mesh renderer in blend-shape index
                        // order.
                        Write(string.Join(" ", Enumerable.Range(0, body.sharedMesh.blendShapeCount).Select(i => body.sharedMesh.GetBlendShapeName(i) + " " + F(body.GetBlendShapeWeight(i)))));
                    }
                    break;
                case "optimize":
                    character.Optimize();
                    break;
                case "springs":
                    // Any word other than "on" turns the spring bones off.
                    character.SetSpringBonesEnabled(Arg(words, 1) == "on");
                    break;
                case "bounds":
                    character.RecalculateBounds();
                    Write("body mesh bounds: " + body.sharedMesh.bounds);
                    break;
                case "ready":
                    // This acts on the source's own character, which need not be the manager's
                    // current one.
                    source.Character.ReadyForEditor();
                    break;
                case "collect":
                    character.CollectAssetInfo();
                    // The ids are sorted so the output order doesn't depend on the helper's list
                    // order.
                    Write("assets: " + string.Join(" ", character.GetComponent<DIYCharacterAssetsHelper>().Assets.Select(a => a.AssetsData.ID).OrderBy(a => a)));
                    break;
            }
        }

        /// <summary>
        /// Initializers run in order, so Arg(words, 2) throws CommandError before words[2] is read.
        /// "0" gives index 0 with isUseIndex true; "Face" leaves index 0 with isUseIndex false. The
        /// name is set in both cases.
        /// </summary>
        static DIYMaterialConfig Material(string[] words) => new DIYMaterialConfig
        {
            meshName = Arg(words, 1),
            isUseIndex = int.TryParse(Arg(words, 2), out int index),
            materialIndex = index,
            materialName = words[2],
            attributeNames = new[] { Arg(words, 3) },
        };

        static Color32 Hex(string hex)
        {
            // "C89070FF" gives 0xC89070FF, which is r 200, g 144, b 112, a 255. Six digits such as
            // "C89070" give r 0, g 200, b 144, a 112, so all eight digits are needed.
            uint v = Convert.ToUInt32(hex, 16);
            return new Color32((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
        }

        /// <summary>
        /// This is the inverse of the parser: r, g, b and a as two upper-case hex digits each.
        /// </summary>
        static string Hex(Color32 c) => $"{c.r:X2}{c.g:X2}{c.b:X2}{c.a:X2}";

        static float N(string text) => float.Parse(text, CultureInfo.InvariantCulture);

        static string F(float value) => value.ToString("0.###", CultureInfo.InvariantCulture);

        /// <summary>
        /// The completion and progress callbacks may fire after the command has returned; progress
        /// prints with two decimals, such as "progress 0.50".
        /// </summary>
        void Create(string json, GameObject target)
        {
            DIYArtisan.CreateCharacter(json, character =>
            {
                Write(character != null ? "created " + character.name : "create failed");
            }, target, progress => Write("progress " + progress.ToString("0.00", CultureInfo.InvariantCulture)));
        }

        void Info(DIYCharacter character)
        {
            var animator = character.GetComponent<Animator>();
            Write(character.name + ": " + character.State + ", " + DIYManager.Instance.GetSexType(character) + ", height "
                + character.GetHeight().ToString("0.00", CultureInfo.InvariantCulture) + ", layer " + character.gameObject.layer
                + ", animator " + (animator != null && animator.runtimeAnimatorController != null ? animator.runtimeAnimatorController.name : "none")
                + string.Concat(source.CustomAnimatorList.Where(custom => animator != null && animator.GetBool(custom.Trigger)).Select(custom => ", trigger " + custom.Trigger)));
            // Only direct children whose names end in "_mesh" are listed.
            var meshes = character.transform.Cast<Transform>().Where(t => t.name.EndsWith("_mesh")).Select(t => t.name);
            Write("meshes: " + string.Join(" ", meshes));
            var springs = character.transform.Find("SpringBones");
            // Spring bones count as 0 when there is no direct "SpringBones" child; otherwise the
            // count of VRMSpringBone components is printed with on or off from that child's active
            // flag.
            Write("spring bones: " + (springs != null ? springs.GetComponents<VRMSpringBone>().Length + (springs.gameObject.activeSelf ? " on" : " off") : "0")
                + ", visible " + character.IsRenderVisible() + ", reference skeleton " + (character.EditorRoot.AvatarRootRef != null));
        }

        static GameObject Target(string path)
        {
            // A path not found in the scene becomes a new root object whose name is the whole
            // path.
            var found = Scene.Find(path);
            return found != null ? found : new GameObject(path);
        }

        static DIYPartType Part(string[] words)
        {
            // Enum.TryParse also accepts numbers such as "99", so IsDefined rejects values that
            // name no member; "hair" matches Hair because case is ignored.
            if (!Enum.TryParse(Arg(words, 1), true, out DIYPartType part) || !Enum.IsDefined(part))
            {
                throw new CommandError("no part type '" + words[1] + "'");
            }
            return part;
        }

        static string Arg(string[] words, int index)
        {
            // Every missing argument ends up here as a CommandError naming the verb.
            if (index >= words.Length)
            {
                throw new CommandError("'" + words[0] + "' needs more arguments (help lists them)");
            }
            return words[index];
        }

        void Write(string line)
        {
            // Flushing after each line makes lines written from asynchronous callbacks appear at
            // once.
            output.WriteLine(line);
            output.Flush();
        }
    }
}
