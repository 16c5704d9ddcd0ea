/*
 * Builds and edits DIY avatar characters through a lazily created singleton. GenerateCharacter
 * chains asynchronous loads: the editor-root prefab, then the body, then the head, then the
 * remaining parts through the editor root's Apply. Each stage starts from the previous stage's
 * callback and reports progress from 0.02 up to 1. Characters in flight stay in m_generatingPool
 * until GenerateFinished or a failure removes them, and CancelAllGenerating destroys whatever is
 * still pending. The editing calls act on a given character or, when none is passed, on
 * CurrentEditorRoot's character, while private mesh helpers merge skinned meshes, rebind bones by
 * name and bake a posed mesh with its blend shapes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DIYAvatar
{
    /// <summary>
    /// 核心管理类
    /// </summary>
    public class DIYManager
    {
        /// <summary>
        /// Created on first access to Instance. PurgeInstance sets it back to null, so the next
        /// access builds a fresh manager with an empty pool and default modes.
        /// </summary>
        private static DIYManager m_Instance;
        public static DIYManager Instance
        {
            get
            {
                if (m_Instance == null)
                {
                    m_Instance = new DIYManager();
                    m_Instance.Init();
                }
                return m_Instance;
            }
        }
        /// <summary>
        /// Only the static reference is dropped; load callbacks already started still call back
        /// into the old manager and its pool.
        /// </summary>
        public void PurgeInstance() => m_Instance = null;

        /// <summary>
        /// Private, so a manager can only be obtained through Instance, which also runs Init.
        /// </summary>
        DIYManager()
        {
        }

        /// <summary>
        /// Characters whose generation has started but has neither finished nor failed. Entries can
        /// become null when a character component is destroyed elsewhere, and GenerateRemoveNull
        /// compacts those away.
        /// </summary>
        List<DIYCharacter> m_generatingPool = new List<DIYCharacter>();

        /// <summary>
        /// Each generation assigns this once its editor root is built, so with several generations
        /// in flight it points at the one whose editor asset loaded last.
        /// </summary>
        DIYEditorRoot m_currentEditorRoot;
        /// <summary>
        /// 自定义形象模式下的数字人模型
        /// </summary>
        public DIYEditorRoot CurrentEditorRoot
        {
            get { return m_currentEditorRoot; }
            set { m_currentEditorRoot = value; }
        }

        /// <summary>
        /// 材质计算模式
        /// </summary>
        public DIYMaterialType MaterialType
        {
            get;
            set;
        }

        public DIYLoadType LoadType
        {
            get;
            set;
        }

        /// <summary>
        /// Defaults are applied once per manager instance; callers may overwrite either property
        /// afterward.
        /// </summary>
        void Init()
        {
            MaterialType = DIYMaterialType.MToon;
            LoadType = DIYLoadType.Syn;
        }

        #region API
        /// <summary>
        /// 通过形象字符串参数生成数字人
        /// </summary>
        public void GenerateCharacter(string avatarStringData, Action<DIYCharacter> callback, GameObject characterObj = null, Action<float> onProgress = null)
        {
            // Wraps the string in DIYAvatarData and runs the same load chain as the data overload.
            GenerateCharacter(new DIYAvatarData(avatarStringData), callback, characterObj, onProgress);
        }

        /// <summary>
        /// 通过形象数据对象生成数字人
        /// </summary>
        public void GenerateCharacter(DIYAvatarData avatarData, Action<DIYCharacter> callback, GameObject characterObj = null, Action<float> onProgress = null)
        {
            // newGO records whether the manager created the object. On failure or in
            // DestroyCharacter it decides whether the whole object is destroyed or only the added
            // components.
            bool newGO = false;
            if (characterObj == null)
            {
                characterObj = new GameObject("DIYCharactor");
                newGO = true;
            }
            DIYCharacter character = characterObj.AddComponent<DIYCharacter>();
            // The helper component goes on alongside DIYCharacter; for a caller-supplied object
            // DestroyCharacter later removes both of them.
            characterObj.AddComponent<DIYCharacterAssetsHelper>();
            character.NewGO = newGO; //原有GO用完后需保留
            // Generating stays until GenerateFinished sets Ready; a failure destroys the character
            // instead of changing its state.
            character.State = DIYCharacterStates.Generating;

            // Shared failure path for every stage: it removes and destroys the character (the
            // whole object when newGO), compacts the pool and hands null to the callback.
            void OnFailed()
            {
                GenerateRemove(character);
                GenerateRemoveNull();
                // The caller's object was hidden while the parts loaded; it is shown again.
                if (!newGO && characterObj != null)
                {
                    characterObj.SetActive(true);
                }
                if (callback != null)
                {
                    callback(null);
                }
            }

            // Dead entries are compacted before adding, so destroyed characters do not pile up in
            // the pool.
            GenerateRemoveNull();
            // Added before the first load starts, so CancelAllGenerating can reach the character
            // at any stage.
            m_generatingPool.Add(character);

            void SetOnProgress(float progress)
            {
                if (onProgress != null)
                {
                    onProgress(progress);
                }
            }

            //加载Editor资源
            DIYAssetBundleManager.Instance.LoadAssetData(avatarData.Editor, OnLoad_Editor);
            // Stage one: builds the editor root from the loaded prefab, wires it to the character
            // and writes the avatar data's role type and version into its config before the body
            // load starts.
            void OnLoad_Editor(DIYAssetBase asset)
            {
                // character == null uses Unity's destroyed-object comparison. A character
                // destroyed by CancelAllGenerating or DestroyCharacter while its load was pending
                // therefore ends here in OnFailed.
                if (asset == null || character == null)
                {
                    OnFailed();
                    return;
                }

                // The object stays hidden while parts are attached and is shown again after every
                // part has loaded successfully, or, when the caller gave it, after a failed stage.
                characterObj.SetActive(false);

                DIYAssetPrefab assetOb = asset as DIYAssetPrefab;
                // The cast result is used without a check, so the Editor asset must be a
                // DIYAssetPrefab whose instance carries a DIYEditorRoot.
                var editorRootObj = assetOb.CreateGameObject();
                var editorRoot = editorRootObj.GetComponent<DIYEditorRoot>();
                editorRoot.Init();
                // The editor, body and head assets are each passed to AddStaticAsset on this same
                // root.
                editorRoot.AddStaticAsset(assetOb);

                editorRoot.Character = character;
                editorRoot.RoleType = avatarData.RoleType;  //必须使用服务器强制赋值类型
                // Sex comes from the prefab's config, while type and version come from the avatar
                // data and overwrite the config values.
                character.Sex = editorRoot.EditorCfg.roleCfg.sex;
                editorRoot.EditorCfg.roleCfg.type = avatarData.RoleType;  //角色基础信息更新
                editorRoot.EditorCfg.roleCfg.version = avatarData.Version;
                editorRoot.UpdateDefaultIdsData(avatarData);  //更新后台动态提供的默认奖励ID数据
                // The character gets its editor root before the body and head load, so BuildBody
                // and SetPart run with the root already attached.
                character.SetEditorRoot(editorRoot);
                CurrentEditorRoot = editorRoot;

                // Fixed progress marks: 0.02 after the editor root, 0.07 after the body and 0.12
                // after the head. The rest is scaled from Apply's own progress.
                SetOnProgress(0.02f);
                //加载Body资源
                DIYAssetBundleManager.Instance.LoadAssetData(avatarData.Body, OnLoad_Body);

                // Stage two: the body prefab instance is handed to BuildBody, and the head load
                // starts only from here, so the head always follows the body.
                void OnLoad_Body(DIYAssetBase bodyAsset)
                {
                    if (bodyAsset == null || character == null)
                    {
                        OnFailed();
                        return;
                    }

                    DIYAssetPrefab body = bodyAsset as DIYAssetPrefab;
                    var bodyGO = body.CreateGameObject();
                    character.BuildBody(bodyGO);
                    editorRoot.AddStaticAsset(body);

                    SetOnProgress(0.07f);
                    //加载头像资源
                    DIYAssetBundleManager.Instance.LoadAssetData(avatarData.Head, OnLoad_Head);
                }

                // Stage three: the head instance becomes the Head part, using the asset's ID and
                // the add type and mutex list from its info. Apply then loads all the other parts.
                void OnLoad_Head(DIYAssetBase head)
                {
                    if (head == null || character == null)
                    {
                        OnFailed();
                        return;
                    }

                    DIYAssetPrefab face = head as DIYAssetPrefab;
                    DIYAssetInfo info = face.AssetsData.Info;
                    var headGO = face.CreateGameObject();
                    character.SetPart(DIYPartType.Head, face.AssetsData.ID, headGO, info.AddType, info.Mutexes);
                    editorRoot.AddStaticAsset(face);

                    SetOnProgress(0.12f);
                    //加载Part配置并且实例化Part资源
                    editorRoot.Apply(avatarData, OnLoad_Part, (float progress) =>
                    {
                        // Maps Apply's 0..1 into 0.12..1; for example, progress 0.5 reports 0.12 +
                        // 0.44 = 0.56, and 1 reports 1.
                        SetOnProgress(0.12f + progress * 0.88f);
                    });
                    // Final callback. On success the object is shown, the editor root is renamed
                    // and moved under the character object, and the character becomes Ready and
                    // leaves the pool; only after that does the caller's callback run.
                    void OnLoad_Part(DIYEditorRoot root, bool result)
                    {
                        if (result)
                        {
                            characterObj?.SetActive(true);
                            if (editorRootObj != null && characterObj != null)
                            {
                                editorRootObj.name = "EditorRoot";
                                editorRootObj.transform.SetParent(characterObj.transform);
                            }
                            GenerateFinished(character);
                            if (callback != null)
                            {
                                callback(character);
                            }
                        }
                        else
                        {
                            OnFailed();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 清除角色形象数据
        /// </summary>
        public void ClearCharacter(DIYCharacter character = null)
        {
            // Only the manager's CurrentEditorRoot reference is dropped. No object is destroyed,
            // and the character keeps its own root.
            if (CurrentEditorRoot == null)
            {
                return;
            }
            if (character == null)
            {
                character = CurrentEditorRoot.Character;
            }
            // Another character's root is left current, so passing a character that is not the
            // current one changes nothing.
            if (character.EditorRoot == CurrentEditorRoot)
            {
                CurrentEditorRoot = null;
            }
        }

        /// <summary>
        /// 生成完成
        /// </summary>
        /// <param name="character"></param>
        public void GenerateFinished(DIYCharacter character)
        {
            // Removing it from the pool here keeps CancelAllGenerating from destroying a finished
            // character.
            if (character != null)
            {
                character.State = DIYCharacterStates.Ready;
                m_generatingPool.Remove(character);
            }
        }

        /// <summary>
        /// 销毁角色
        /// </summary>
        public void DestroyCharacter(DIYCharacter character)
        {
            if (character == null)
            {
                return;
            }
            // A manager-created object is destroyed whole. On a caller's object only DIYCharacter
            // and its helper go, and the object keeps its other components. Clear runs first in
            // both cases, while the character is still alive. DestroyImmediate takes effect at
            // once, so the character compares equal to null right after this call.
            if (character.NewGO)
            {
                character.Clear();
                UnityEngine.Object.DestroyImmediate(character.gameObject);
                return;
            }
            else
            {
                //已存在的GO上面的DIYCharacter装饰需要保留
                var helper = character.GetComponent<DIYCharacterAssetsHelper>();
                
                character.Clear();
                UnityEngine.Object.DestroyImmediate(character);
                UnityEngine.Object.DestroyImmediate(helper);
            }
        }

        /// <summary>
        /// 清理正在生成中的对象列表中无效对象
        /// </summary>
        void GenerateRemoveNull()
        {
            // Single-pass compaction: nothing changes until the first null, then non-null entries
            // slide down to idx and the tail is removed. Example: [A, null, B, null, C] finds null
            // at 1, copies B to 1 and C to 2, then RemoveRange(3, 2) leaves [A, B, C]. A list with
            // no nulls is left as it is.
            int count = m_generatingPool.Count;
            for (int i = 0; i < count; ++i)                
            {
                // Null here includes destroyed characters, because the element type is a Unity
                // component whose == treats destroyed objects as null.
                if (m_generatingPool[i] == null)
                {
                    int idx = i++;
                    for (; i < count; ++i)
                    {
                        if (m_generatingPool[i] != null)
                        {
                            m_generatingPool[idx++] = m_generatingPool[i];
                        }
                    }
                    m_generatingPool.RemoveRange(idx, count - idx);
                    return;
                }
            }
        }

        /// <summary>
        /// 从正在生成中的对象列表中移除指定对象
        /// </summary>
        public void GenerateRemove(DIYCharacter character)
        {
            // The character leaves the pool first and is then destroyed, so a failed run's object
            // is destroyed whole only if the manager created it.
            if (character != null)
            {
                m_generatingPool.Remove(character);
                DestroyCharacter(character);
            }
        }

        /// <summary>
        /// 取消所有正在生成中的对象列表
        /// </summary>
        public void CancelAllGenerating()
        {
            // Each pending character is destroyed, or stripped from a caller's object. Its later
            // load callbacks find character == null and go through OnFailed, which passes null to
            // its callback.
            foreach (var item in m_generatingPool)
            {
                DestroyCharacter(item);
            }
            // Cleared after the loop rather than inside it, because changing a List during foreach
            // throws.
            m_generatingPool.Clear();
        }

        /// <summary>
        /// 获取当前角色的形象数据
        /// </summary>
        public string GetAvatarStringData(DIYCharacter character = null)
        {
            // When character is omitted, CurrentEditorRoot must be set. The same default applies
            // to every editing call below except ClearPart, which always uses CurrentEditorRoot.
            if (character == null)
            {
                character = CurrentEditorRoot.Character;
            }
            var data = character.GetAvatarData();
            // Null avatar data yields null instead of a string.
            return data != null ? data.ToString() : null;
        }

        /// <summary>
        /// 动态追加物品并装扮
        /// </summary>
        public void LoadAndProcessAsset(string resID, Action<bool> onCompleted, DIYCharacter character = null)
        {
            // The character is resolved now, before the asynchronous load, so a later change of
            // CurrentEditorRoot does not redirect the item.
            if (character == null)
            {
                character = CurrentEditorRoot.Character;
            }
            // The part type to dress is read from the loaded asset's info; the caller does not
            // give it.
            DIYAssetBundleManager.Instance.LoadAssetData(resID, (DIYAssetBase asset) =>
            {
                bool result = false;
                if (asset != null)
                {
                    var info = asset.AssetsData.Info;
                    // The local "0," prefix is passed along with the ID into EntityApply; this overload
                    // reports false when the asset could not be loaded.
                    character.EditorRoot.EntityApply(info.PartType, (int)DIYResType.Local + "," + resID);
                    // result is true once EntityApply has been called; it does not reflect what
                    // EntityApply did with the value.
                    result = true;
                }
                if (onCompleted != null)
                {
                    onCompleted(result);
                }
            });
        }

        /// <summary>
        /// 动态追加物品并装扮
        /// </summary>
        public void LoadAndProcessAsset(string resID, DIYCharacter character = null)
        {
            if (character == null)
            {
                character = CurrentEditorRoot.Character;
            }
            DIYAssetBundleManager.Instance.LoadAssetData(resID, (DIYAssetBase asset) =>
            {
                // A failed load applies nothing.
                if (asset != null)
                {
                    // Unlike the overload above, resID goes in without the type prefix, and no
                    // completion is reported.
                    character.EditorRoot.EntityApply(asset.AssetsData.Info.PartType, resID);
                }
            });
        }

        /// <summary>
        /// 替换个体
        /// </summary>
        public void ChangeBody(DIYPartType type, string value, DIYCharacter character = null)
        {
            if (character == null)
            {
                character = CurrentEditorRoot.Character;
            }
            // value goes to EntityApply unchanged, so it must already be in the format EntityApply
            // accepts for that part type.
            character.EditorRoot.EntityApply(type, value);
        }

        /// <summary>
        /// 获取个体解析数据
        /// </summary>
        public string GetBodyValue(DIYPartType type, DIYCharacter character = null)
        {
            if (character == null)
            {
                character = CurrentEditorRoot.Character;
            }
            // Reads the data back from the editor root's entity for this part type.
            return character.EditorRoot.GetEntity(type).GetData();
        }

        /// <summary>
        /// 清理特定的个体
        /// </summary>
        public void ClearPart(DIYPartType partType)
        {
            // Takes no character and always clears on CurrentEditorRoot, which must be set.
            CurrentEditorRoot.EntityClearPart(partType);
        }

        /// <summary>
        /// 检索当前性别类型
        /// </summary>
        public DIYSexType GetSexType(DIYCharacter character = null)
        {
            if (character == null)
            {
                character = CurrentEditorRoot.Character;
            }
            // Sex was copied from the editor config's role settings when the editor root loaded.
            return character.Sex;
        }
        #endregion

        /// <summary>
        /// Merges several skinned meshes into one SkinnedMeshRenderer on skeleton. Submeshes are
        /// combined without merging or transforming, and bone lists and materials are appended in
        /// mesh order. Bone weights are shifted to match the appended bone list, and blend shapes
        /// are rebuilt over the whole combined vertex range.
        /// </summary>
        void CombineObject(GameObject skeleton, SkinnedMeshRenderer[] meshes)
        {
            List<Transform> transforms = new List<Transform>();
            transforms.AddRange(skeleton.GetComponentsInChildren<Transform>(true));

            List<Material> materials = new List<Material>();
            List<CombineInstance> combineInstances = new List<CombineInstance>();
            List<Transform> bones = new List<Transform>();
            List<BoneWeight> boneWeights = new List<BoneWeight>();

            Debug.LogFormat(string.Format("Combine meshes : {0}", meshes.Length));
            Dictionary<string, Dictionary<int, Vector3[]>> allM_BlendShapeVectices = new Dictionary<string, Dictionary<int, Vector3[]>>();
            Dictionary<string, Dictionary<int, Vector3[]>> allN_BlendShapeVectices = new Dictionary<string, Dictionary<int, Vector3[]>>();
            Dictionary<string, Dictionary<int, Vector3[]>> allT_BlendShapeVectices = new Dictionary<string, Dictionary<int, Vector3[]>>();
            Dictionary<string, Dictionary<int, float>> allBlendShapeWeights = new Dictionary<string, Dictionary<int, float>>();

            List<string> blendshapeNames = new List<string>();
            List<int> blendshapeFramesCount = new List<int>();
            List<int> blendshapeIndexOffset = new List<int>();

            int verticeOffset = 0;
            int boneOffset = 0;
            for (int i = 0; i < meshes.Length; i++)
            {
                SkinnedMeshRenderer smr = meshes[i];
                Mesh mesh = smr.sharedMesh;

                // Materials are appended in the same order as the submeshes below, so with one
                // material per submesh, combined submesh n pairs with material n.
                materials.AddRange(smr.materials);

                Debug.LogFormat(string.Format("{0} mesh has {1} subMesh", i, mesh.subMeshCount));
                for (int j = 0; j < mesh.subMeshCount; j++)
                {
                    CombineInstance ci = new CombineInstance();
                    ci.mesh = mesh;
                    ci.subMeshIndex = j;
                    combineInstances.Add(ci);
                }

                //需要合并的BlendShape数量
                int blendShapeCount = mesh.blendShapeCount;
                if (blendShapeCount > 0)
                {
                    //合并BlendShape名字 帧数 帧权重 关键点偏移值
                    for (int j = 0; j < blendShapeCount; j++)
                    {
                        string name = mesh.GetBlendShapeName(j);
                        int frameCount = mesh.GetBlendShapeFrameCount(j);

                        // Three parallel lists keep each shape's name, its frame count and the
                        // vertex offset where its mesh starts in the combined mesh.
                        blendshapeNames.Add(name);
                        blendshapeFramesCount.Add(frameCount);
                        blendshapeIndexOffset.Add(verticeOffset);

                        var blendShapeVectices = new Dictionary<int, Vector3[]>();
                        // Names key the dictionaries, so a blend shape name repeated in a later
                        // mesh makes Add throw; names must be unique across all meshes.
                        allM_BlendShapeVectices.Add(name, blendShapeVectices);

                        var blendShapeNornals = new Dictionary<int, Vector3[]>();
                        allN_BlendShapeVectices.Add(name, blendShapeNornals);

                        var blendShapeTangents = new Dictionary<int, Vector3[]>();
                        allT_BlendShapeVectices.Add(name, blendShapeTangents);

                        //BlendShape帧权重
                        var blendShapeWeights = new Dictionary<int, float>();
                        allBlendShapeWeights.Add(name, blendShapeWeights);

                        //合并BlendShape关键点数据
                        for (int k = 0; k < frameCount; k++)
                        {
                            // Each frame's arrays are sized to this mesh alone. They are widened
                            // to the combined vertex count when the shapes are added back.
                            Vector3[] deltaVertices = new Vector3[mesh.vertexCount];
                            Vector3[] deltaNormals = new Vector3[mesh.vertexCount];
                            Vector3[] deltaTangents = new Vector3[mesh.vertexCount];
                            mesh.GetBlendShapeFrameVertices(j, k, deltaVertices, deltaNormals, deltaTangents);

                            blendShapeVectices.Add(k, deltaVertices);
                            blendShapeNornals.Add(k, deltaNormals);
                            blendShapeTangents.Add(k, deltaTangents);

                            float weight = mesh.GetBlendShapeFrameWeight(j, k);
                            blendShapeWeights.Add(k, weight);
                        }
                    }
                }

                // verticeOffset advances after this mesh's shapes are recorded, so they carry the
                // mesh's start index. After the loop it equals the combined vertex count.
                verticeOffset += mesh.vertexCount;

                //处理合并骨骼数据
                var meshBoneWeight = mesh.boneWeights;
                Debug.Log(string.Format("{0}:{1} has {2} boneWeights", i, smr.name, meshBoneWeight.Length));
                for (int j = 0; j < meshBoneWeight.Length; j++)
                {
                    var boneWeight = meshBoneWeight[j];
                    // Bone indices are shifted by the bone count of earlier meshes because bones
                    // are appended in order. If mesh 0 had 30 bones, mesh 1's index 2 becomes 32.
                    boneWeight.boneIndex0 += boneOffset;
                    boneWeight.boneIndex1 += boneOffset;
                    boneWeight.boneIndex2 += boneOffset;
                    boneWeight.boneIndex3 += boneOffset;

                    boneWeights.Add(boneWeight);
                }
                boneOffset += smr.bones.Length;
                Debug.Log(string.Format("{0}:{1} collect {2} boneWeights", i, smr.name, boneWeights.Count));

                //计数合并骨骼
                Debug.LogFormat(string.Format("{0}:{1} mesh has {2} bones", i, smr.name, smr.bones.Length));
                bones.AddRange(smr.bones);
                Debug.LogFormat(string.Format("{0} mesh collect {1} bones", i, bones.Count));
            }

            List<Matrix4x4> bindPoses = new List<Matrix4x4>();
            for (int i = 0; i < bones.Count; i++)
            {
                // Bind pose = bone world-to-local times skeleton local-to-world, so the pose the
                // bones hold now becomes the rest pose of the merged mesh.
                bindPoses.Add(bones[i].worldToLocalMatrix * skeleton.transform.localToWorldMatrix);
            }

            var oldSrcRenderer = skeleton.GetComponent<SkinnedMeshRenderer>();
            if (oldSrcRenderer != null)
            {
                // DestroyImmediate removes the old renderer now; a GameObject holds a single
                // renderer, and AddComponent below would otherwise fail.
                UnityEngine.Object.DestroyImmediate(oldSrcRenderer);
            }
            Debug.Log(string.Format("collect {0} combineMesh", combineInstances.Count));
            var newSrcRenderer = skeleton.AddComponent<SkinnedMeshRenderer>();
            newSrcRenderer.sharedMesh = new Mesh();
            // mergeSubMeshes false keeps one submesh per CombineInstance to match the materials
            // list. useMatrices false keeps vertices in their source coordinates.
            newSrcRenderer.sharedMesh.CombineMeshes(combineInstances.ToArray(), false, false);
            newSrcRenderer.bones = bones.ToArray();
            Debug.Log(string.Format("new mesh has {0} vertices", newSrcRenderer.sharedMesh.vertexCount));
            // Bone weights are set after combining because their count must match the new vertex
            // count, which holds when each source mesh has one weight per vertex.
            newSrcRenderer.sharedMesh.boneWeights = boneWeights.ToArray();
            Debug.Log(string.Format("new mesh has {0} boneWeights", boneWeights.Count));
            newSrcRenderer.sharedMesh.bindposes = bindPoses.ToArray();
            newSrcRenderer.sharedMesh.RecalculateBounds();
            // RecalculateNormals replaces the normals carried over from the source meshes.
            newSrcRenderer.sharedMesh.RecalculateNormals();
            newSrcRenderer.materials = materials.ToArray();

            //关键顶点数据
            newSrcRenderer.sharedMesh.ClearBlendShapes();
            var allBlendShapeNames = blendshapeNames.ToArray();
            var allBlendshapeFrameCount = blendshapeFramesCount.ToArray();
            var allBlendShapeIndexOffset = blendshapeIndexOffset.ToArray();

            // These full-length buffers are reused for every frame of every shape. Each index is
            // rewritten on every pass, so no deltas carry over between frames.
            Vector3[] allDelaVectices = new Vector3[verticeOffset];
            Vector3[] allDelaNormals = new Vector3[verticeOffset];
            Vector3[] allDelaTangents = new Vector3[verticeOffset];

            for (int i = 0; i < allBlendShapeNames.Length; i++)
            {
                string name = allBlendShapeNames[i];
                int count = allBlendshapeFrameCount[i];
                int indexOffset = allBlendShapeIndexOffset[i];

                for (int j = 0; j < count; j++)
                {
                    Vector3[] vertices = allM_BlendShapeVectices[name][j];
                    Vector3[] normals = allN_BlendShapeVectices[name][j];
                    Vector3[] tangents = allT_BlendShapeVectices[name][j];
                    for (int k = 0; k < verticeOffset; k++)
                    {
                        // Only the slice of the shape's own mesh gets deltas, and all other
                        // vertices stay zero. Example: with meshes of 100 and 50 vertices, a shape
                        // of the second mesh has offset 100, so k from 100 to 149 reads vertices[k
                        // - 100].
                        if (k >= indexOffset && k < indexOffset + vertices.Length)
                        {
                            allDelaVectices[k] = vertices[k - indexOffset];
                            allDelaNormals[k] = normals[k - indexOffset];
                            allDelaTangents[k] = tangents[k - indexOffset];
                        }
                        else
                        {
                            allDelaVectices[k] = Vector3.zero;
                            allDelaNormals[k] = Vector3.zero;
                            allDelaTangents[k] = Vector3.zero;
                        }
                    }

                    float weight = allBlendShapeWeights[name][j];
                    newSrcRenderer.sharedMesh.AddBlendShapeFrame(name, weight, allDelaVectices, allDelaNormals, allDelaTangents);
                }
            }
            // Optimize reorders the vertices, so it runs once the blend shapes are laid on them.
            newSrcRenderer.sharedMesh.Optimize();
        }

        /// <summary>
        /// Rebinds smr to skeleton's bones by name. Each of smr's bones is replaced by the first
        /// transform under skeleton (inactive ones included) whose name is exactly equal, and bind
        /// poses are rebuilt from the current pose relative to skeleton.
        /// </summary>
        void JointMesh(GameObject skeleton, SkinnedMeshRenderer smr)
        {
            List<Transform> transforms = new List<Transform>();
            transforms.AddRange(skeleton.GetComponentsInChildren<Transform>(true));

            List<Transform> joints = new List<Transform>();
            List<BoneWeight> boneWeights = new List<BoneWeight>();

            for (var i = 0; i < smr.bones.Length; i++)
            {
                for (int j = 0; j < transforms.Count; j++)
                {
                    if (smr.bones[i].name.Equals(transforms[j].name))
                    {
                        joints.Add(transforms[j]);
                        break;
                    }
                }
            }

            List<Matrix4x4> bindPoses = new List<Matrix4x4>();
            for (int i = 0; i < joints.Count; i++)
            {
                bindPoses.Add(joints[i].worldToLocalMatrix * skeleton.transform.localToWorldMatrix);
            }
            smr.bones = joints.ToArray();
            smr.sharedMesh.bindposes = bindPoses.ToArray();
        }

        /// <summary>
        /// Returns a copy of sourceSMR's mesh with skinning applied for the current bone pose,
        /// expressed in the root bone's local space. Bone weights are removed, while bind poses and
        /// bounds are kept from the source. Blend shape deltas are rebuilt in the same baked space.
        /// </summary>
        Mesh BakeMesh(SkinnedMeshRenderer sourceSMR)
        {
            Debug.Log("------------ BakeMesh ------------");
            Mesh sourceMesh = sourceSMR.sharedMesh;
            Mesh mesh = UnityEngine.Object.Instantiate(sourceMesh);
            int vertexCount = sourceMesh.vertexCount;
            Debug.Log(string.Format("mesh contain {0} vertices", vertexCount));

            var meshBounds = sourceMesh.bounds;
            var boneWeights = sourceMesh.boneWeights;
            var vertices = sourceMesh.vertices;
            // A mesh without normals or tangents bakes them as zero.
            var normals = sourceMesh.normals.Length > 0 ? sourceMesh.normals : new Vector3[vertexCount];
            var tangents = sourceMesh.tangents.Length > 0 ? sourceMesh.tangents : new Vector4[vertexCount];

            var newVertices = new Vector3[vertexCount];
            var newNormals = new Vector3[vertexCount];
            var newTangents = new Vector4[vertexCount];

            var bindposes = sourceMesh.bindposes;
            var srcBones = sourceSMR.bones;

            Debug.Log(string.Format("mesh contain {0} bindposes", bindposes.Length));
            Debug.Log(string.Format("mesh contain {0} boneWeights", boneWeights.Length));
            Debug.Log(string.Format("mesh contain {0} bones", srcBones.Length));

            var boneCount = srcBones.Length;
            var boneMatrix = new Matrix4x4[boneCount];
            for (int i = 0; i < boneCount; i++)
            {
                // Per-bone skinning matrix: the bindpose moves a vertex into the bone's space,
                // localToWorld moves it out to world, and the root bone's worldToLocal brings it
                // into root space. Requires rootBone to be set and at least one bindpose per bone.
                boneMatrix[i] = sourceSMR.rootBone.worldToLocalMatrix * srcBones[i].localToWorldMatrix * bindposes[i];
            }

            for (int i = 0; i < vertexCount; i++)
            {
                // boneWeights is indexed by vertex, so every vertex must have a bone weight.
                ApplyBoneMatrix(boneWeights[i], boneMatrix, vertices[i], normals[i], tangents[i],
                    out newVertices[i],
                    out newNormals[i],
                    out newTangents[i]);
            }

            mesh.vertices = newVertices;
            mesh.normals = newNormals;
            mesh.tangents = newTangents;
            mesh.boneWeights = null;
            mesh.bindposes = bindposes;
            mesh.bounds = meshBounds;

            mesh.ClearBlendShapes();
            var blendShapeCount = sourceMesh.blendShapeCount;
            for (int i = 0; i < blendShapeCount; i++)
            {
                string name = sourceMesh.GetBlendShapeName(i);
                int frameCount = sourceMesh.GetBlendShapeFrameCount(i);

                Vector3[] deltaVertices = new Vector3[vertexCount];
                Vector3[] deltaNormals = new Vector3[vertexCount];
                Vector3[] deltaTangents = new Vector3[vertexCount];

                for (int j = 0; j < frameCount; ++j)
                {
                    // The three buffers are refilled for each frame, then overwritten in place
                    // with the baked deltas before being added.
                    sourceMesh.GetBlendShapeFrameVertices(i, j, deltaVertices, deltaNormals, deltaTangents);
                    for (int k = 0; k < vertexCount; k++)
                    {
                        Vector3 newVertice;
                        Vector3 newNormal;
                        Vector4 newTangent;

                        // Each frame is baked by skinning base plus delta and subtracting the
                        // skinned base. With base v and delta d the new delta is skin(v + d) -
                        // skin(v), which keeps the shape's effect in baked space.
                        ApplyBoneMatrix(boneWeights[k], boneMatrix,
                            vertices[k] + deltaVertices[k],
                            normals[k] + deltaNormals[k],
                            tangents[k] + (Vector4)deltaTangents[k],
                            out newVertice,
                            out newNormal,
                            out newTangent);

                        deltaVertices[k] = newVertice - newVertices[k];
                        deltaNormals[k] = newNormal - newNormals[k];
                        deltaTangents[k] = (Vector3)(newTangent - newTangents[k]);
                    }

                    var frameWeight = sourceMesh.GetBlendShapeFrameWeight(i, j);
                    mesh.AddBlendShapeFrame(name, frameWeight, deltaVertices, deltaNormals, deltaTangents);
                }
            }
            return mesh;
        }

        /// <summary>
        /// Linear blend skinning over up to four influences: each weight above zero adds that
        /// weight times the bone matrix applied to the input. Points use MultiplyPoint3x4, so
        /// translation applies; normal and tangent use MultiplyVector. Example: weights 0.75 and
        /// 0.25 give 0.75·M0(v) + 0.25·M1(v). Results are not renormalized.
        /// </summary>
        void ApplyBoneMatrix(BoneWeight bw, Matrix4x4[] boneMatrix, Vector3 vector, Vector3 normal, Vector4 tangent, out Vector3 newVector, out Vector3 newNormal, out Vector4 newTangent)
        {
            Vector3 newV = new Vector3();
            Vector3 newN = new Vector3();
            Vector3 newT = new Vector3();
            if(bw.weight0 > 0)
            {
                newV += boneMatrix[bw.boneIndex0].MultiplyPoint3x4(vector) * bw.weight0;
                newN += boneMatrix[bw.boneIndex0].MultiplyVector(normal) * bw.weight0;
                // Passing the Vector4 tangent converts it to Vector3, so w is dropped before
                // transforming.
                newT += boneMatrix[bw.boneIndex0].MultiplyVector(tangent) * bw.weight0;
            }
            if (bw.weight1 > 0)
            {
                newV += boneMatrix[bw.boneIndex1].MultiplyPoint3x4(vector) * bw.weight1;
                newN += boneMatrix[bw.boneIndex1].MultiplyVector(normal) * bw.weight1;
                newT += boneMatrix[bw.boneIndex1].MultiplyVector(tangent) * bw.weight1;
            }
            if (bw.weight2 > 0)
            {
                newV += boneMatrix[bw.boneIndex2].MultiplyPoint3x4(vector) * bw.weight2;
                newN += boneMatrix[bw.boneIndex2].MultiplyVector(normal) * bw.weight2;
                newT += boneMatrix[bw.boneIndex2].MultiplyVector(tangent) * bw.weight2;
            }
            if (bw.weight3 > 0)
            {
                newV += boneMatrix[bw.boneIndex3].MultiplyPoint3x4(vector) * bw.weight3;
                newN += boneMatrix[bw.boneIndex3].MultiplyVector(normal) * bw.weight3;
                newT += boneMatrix[bw.boneIndex3].MultiplyVector(tangent) * bw.weight3;
            }
            newVector = newV;
            newNormal = newN;
            // w is taken unchanged from the input tangent, keeping its handedness sign.
            newTangent = new Vector4(newT.x, newT.y, newT.z, tangent.w);
        }

        /// <summary>
        /// Logs each element with its index, one line per vector.
        /// </summary>
        void PrintVector3Array(Vector3[] arr)
        {
            for (int i = 0; i < arr.Length; i++)
            {
                Debug.Log(string.Format("{0} is ({1}, {2}, {3})", i, arr[i].x, arr[i].y, arr[i].z));
            }
        }
    }
}
