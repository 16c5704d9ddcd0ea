/*
 * Assembles an avatar on this GameObject from a body object and part objects. BuildBody must run
 * before any part is added, and SetEditorRoot must be called before BuildBody because BuildBody
 * dereferences the editor root. BuildBody moves the body's Animator and VRM components onto the
 * character and lifts the body mesh out as "Body_mesh". It then makes a "Ref"-suffixed copy of the
 * skeleton for the editor root, gathers collider groups for every group type and creates the
 * body's spring bones. SetPart binds each part's bones, rebinds its mesh and adds its spring
 * bones, clearing conflicting parts through the mutex tables. Per-part dictionaries let ClearPart,
 * Clear and OnDestroy undo all of this.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using VRM;

namespace DIYAvatar
{
    public class DIYCharacter : MonoBehaviour
    {
        public float SpringDistance { get; set; } = 40;

        /// <summary>
        /// Set only at the end of BuildBody; until then AddPart logs and returns without touching
        /// anything.
        /// </summary>
        private bool m_isSkeletonBuiled = false;

        /// <summary>
        /// When true, OnDestroy also asks the asset bundle manager to release unused bundles.
        /// </summary>
        private bool m_bAutoRelease = true;

        private SkinnedMeshRenderer m_bodySMR;
        /// <summary>
        /// The renamed "Root" body transform; collider group bones are searched under it by name.
        /// </summary>
        private Transform m_boneRoot; // 骨骼根节点
        /// <summary>
        /// Single container that holds every VRMSpringBone component, so SetSpringBonesEnabled
        /// switches all of them at once.
        /// </summary>
        private GameObject m_springBones;
        private DIYEditorRoot m_editRoot; // 编辑器跟节点

        /// <summary>
        /// Filled in BuildBody with one key for every DIYColliderGroupType value, possibly with an
        /// empty array, so ProcessSpringBones can index any group type without a lookup check.
        /// </summary>
        private Dictionary<DIYColliderGroupType, VRMSpringBoneColliderGroup[]> m_colliderGroupDic;

        /// <summary>
        /// Transforms created for each part by static or dynamic binding; ClearPartBones destroys
        /// them, and AddPart's Add throws if a type is still present.
        /// </summary>
        private Dictionary<DIYPartType, List<Transform>> m_partBonesDic;
        /// <summary>
        /// Spring bone components created for each part, including Body; the entry must be removed
        /// by ClearSpringBones before the same type is added again.
        /// </summary>
        private Dictionary<DIYPartType, List<VRMSpringBone>> m_partSpringBonesDic;

        /// <summary>
        /// Mutex lists passed explicitly to SetPart, keyed by the part that declared them; entries
        /// exist only for non-null lists.
        /// </summary>
        private Dictionary<DIYPartType, DIYPartType[]> m_partMutexes;

        private bool m_bIsOptimized = false;
        private Coroutine m_optimizeCoroutine; //优化协程
        private Coroutine m_emojiCoroutine; // the running expression fade

        private int m_layer;

        public DIYSexType Sex { get; set; } //角色性别

        public DIYEditorRoot EditorRoot => m_editRoot;

        public bool AutoRelease
        {
            get => m_bAutoRelease;
            set => m_bAutoRelease = value;
        }

        /// <summary>
        /// The setter applies the layer to this object right away; BuildBody and AddPart also apply
        /// it to each incoming body or part.
        /// </summary>
        public int Layer {
            get => m_layer;
            set {
                m_layer = value;
                gameObject.SetLayer(m_layer);
            }
        }

        public DIYCharacterStates State { get; set; }

        public bool NewGO { get; set; }

        /// <summary>
        /// Coroutines stop first so the optimize or emoji fade never runs on torn-down objects.
        /// ReleaseAssets must run before Clear, because it reads m_editRoot and Clear destroys it
        /// and sets it to null.
        /// </summary>
        private void OnDestroy()
        {
            StopAllCoroutines();
            ReleaseAssets();
            State = DIYCharacterStates.Destroyed;
            DIYManager.Instance?.ClearCharacter(this);
            Clear();

            if (AutoRelease)
            {
                DIYAssetBundleManager.Instance?.ReleaseUnusedAssetBundles();
            }
        }

        /// <summary>
        /// Takes the asset list from the editor root when one exists, otherwise from the
        /// DIYCharacterAssetsHelper list that CollectAssetInfo stored, and calls Release once per
        /// entry; with neither source it does nothing.
        /// </summary>
        private void ReleaseAssets()
        {
             List<DIYAssetBase> allAssets = null;
            
            // 编辑器环境换装
            // 从编辑器root中获取资源，统一计数管理
            if (m_editRoot != null)
            {
                allAssets = new List<DIYAssetBase>();
                m_editRoot.GetAllAssets(ref allAssets);
            }

            // 仿线上游戏换装
            // 从character中记录的资源，统一计数管理
            else
            {
                var helper = GetComponent<DIYCharacterAssetsHelper>();
                if (helper != null)
                {
                    allAssets = helper.Assets;
                }
            }

            if (allAssets != null)
            {
                foreach (var asset in allAssets)
                {
                    asset.Release();
                }
            }
        }

        /// <summary>
        /// False before BuildBody, since no body renderer exists yet.
        /// </summary>
        public bool IsRenderVisible()
        {
            return m_bodySMR != null ? m_bodySMR.isVisible : false;
        }

        /// <summary>
        /// No-op before BuildBody has created the SpringBones container.
        /// </summary>
        public void SetSpringBonesEnabled(bool enabled)
        {
            if (m_springBones != null)
            {
                m_springBones.SetActive(enabled);
            }
        }

        /**
         * 设置角色编辑根节点
         */
        public DIYCharacter SetEditorRoot(DIYEditorRoot editorRoot)
        {
            m_editRoot = editorRoot;
            return this;
        }
        
        /// <summary>
        /// Resets the part dictionaries, so calling it again forgets every tracked part. The body
        /// must contain a SkinnedMeshRenderer, and the editor root must already be set.
        /// </summary>
        public DIYCharacter BuildBody(GameObject body)
        {
            m_partBonesDic = new Dictionary<DIYPartType, List<Transform>>();
            m_partSpringBonesDic = new Dictionary<DIYPartType, List<VRMSpringBone>>();
            m_partMutexes = new Dictionary<DIYPartType, DIYPartType[]>();

            body.SetLayer(Layer);
            body.name = "Root";
            body.transform.SetParent(transform);
            ResetTransformLocal(body.transform);


            // 处理body上存在的Animator组件
            // 角色上没有Animator时复制给角色，然后删除body上的Animator
            Animator bodyAnimator = body.GetComponent<Animator>();
            // The body's Animator is copied only when the character has none; the body's own copy
            // is destroyed either way so only one Animator drives the skeleton.
            if (bodyAnimator != null && gameObject.GetComponent<Animator>() == null)
            {
                gameObject.CopyComponent(bodyAnimator);
            }
            DestroyImmediate(bodyAnimator);

            // 处理VRMHumanoidDescription
            VRMHumanoidDescription vrmDescription = body.GetComponent<VRMHumanoidDescription>();
            // Unlike the Animator, the description and the blend shape proxy below are copied
            // unconditionally.
            if (vrmDescription != null)
            {
                gameObject.CopyComponent(vrmDescription);
            }

            DestroyImmediate(vrmDescription);

            // 处理VRMBlendShapeProxy
            VRMBlendShapeProxy blendShapeProxy = body.GetComponent<VRMBlendShapeProxy>();
            if (blendShapeProxy != null)
            {
                gameObject.CopyComponent(blendShapeProxy);
            }

            DestroyImmediate(blendShapeProxy);

            m_boneRoot = body.transform;
            // First SkinnedMeshRenderer under the body, inactive ones included. It becomes a
            // direct child named "Body_mesh", matching the "<PartName>_mesh" name that
            // ClearPartMesh finds with transform.Find.
            m_bodySMR = GetPartSkinnedMeshRenderer(body.transform);
            m_bodySMR.transform.SetParent(transform);
            m_bodySMR.name = "Body_mesh";
            ResetTransformLocal(m_bodySMR.transform);

            // Throws if SetEditorRoot was not called first.
            m_editRoot.AvatarRoot = m_boneRoot;

            // 拼接角色用的骨架根节点，不挂带数据
            var avatarRefGo = Instantiate(body);
            avatarRefGo.name = "Root";

            Transform[] refTrans = avatarRefGo.GetComponentsInChildren<Transform>();

            foreach (var tran in refTrans)
            {
                tran.name = tran.name + "Ref";
            }

            // worldPositionStays false keeps the copy's local pose under the character.
            avatarRefGo.transform.SetParent(transform, false);
            m_editRoot.AvatarRootRef = avatarRefGo.transform;

            // Runs only after both AvatarRoot and AvatarRootRef are assigned.
            m_editRoot.SetUp();

            // Collider group
            m_colliderGroupDic = new Dictionary<DIYColliderGroupType, VRMSpringBoneColliderGroup[]>();
            // Every enum value gets a key; missing bones or components are logged and skipped,
            // leaving a shorter or empty array.
            var colliderGroups = (DIYColliderGroupType[])Enum.GetValues(typeof(DIYColliderGroupType));
            foreach (var groupType in colliderGroups)
            {
                var boneNames = m_editRoot.GetColliderGroupTransformNames(groupType);
                var groups = new List<VRMSpringBoneColliderGroup>();
                foreach (var boneName in boneNames)
                {
                    var bone = m_boneRoot.FindRecursive(boneName);
                    if (bone != null)
                    {
                        var group = bone.GetComponent<VRMSpringBoneColliderGroup>();
                        if (group != null) groups.Add(group);
                        else Debug.LogWarning("Collider group can't find " + boneName + " VRMSpringBoneColliderGroup.");
                    }
                    else
                    {
                        Debug.LogWarning("Collider group can't find " + boneName + " transform.");
                    }
                }
                m_colliderGroupDic.Add(groupType, groups.ToArray());
            }
            // Spring bones
            m_springBones = new GameObject("SpringBones");
            m_springBones.transform.SetParent(transform);
            // The body's spring bones are tracked under DIYPartType.Body, like any part.
            ProcessSpringBones(DIYPartType.Body, body);

            m_isSkeletonBuiled = true;
            return this;
        }

        /**
         * 获取DIYAvatarData
         */
        public DIYAvatarData GetAvatarData()
        {
            // Throws after Clear, since Clear sets the editor root to null.
            return m_editRoot.GenerateAvatarData();
        }

        /**
         * 获取角色编辑的role配置name字段
         */
        public string GetRoleType()
        {
            return m_editRoot.RoleType;
        }

        /**
         * 设置角色部件
         */
        public DIYCharacter SetPart(DIYPartType partType, string assetID, GameObject partGO, DIYAddType addType, DIYPartType[] mutexes)
        {
            // Returns this for chaining; nothing happens before BuildBody.
            AddPart(partType, assetID, partGO, addType, mutexes);
            return this;
        }

        /// <summary>
        /// World-space bounds height of the body renderer; returns 0 with a warning before
        /// BuildBody.
        /// </summary>
        public float GetHeight()
        {
            //body Mesh
            if (m_bodySMR != null)
            {
                return m_bodySMR.bounds.size.y;
            }
            else
            {
                Debug.LogWarning("body has not build!");
            }

            return 0;
        }

        public void RecalculateBounds()
        {
            //body Mesh
            if (m_bodySMR != null)
            {
                // Recalculates on the shared mesh asset, so every renderer using that mesh sees
                // the new bounds.
                m_bodySMR.sharedMesh.RecalculateBounds();
            }
            else
            {
                Debug.LogWarning("body has not build!");
            }
        }

        /**
         * 设为当前编辑角色
         */
        public DIYCharacter ReadyForEditor()
        {
            // Assumes the manager instance exists, unlike the null-conditional access in
            // OnDestroy.
            DIYManager.Instance.CurrentEditorRoot = m_editRoot;

            return this;
        }

        /**
         * 优化角色
         */
        public void Optimize()
        {
            // Restarts rather than stacks: a pending run is stopped so only the latest request
            // proceeds. A coroutine is started only on a live, active and enabled component.
            if (m_optimizeCoroutine != null)
            {
                StopCoroutine(m_optimizeCoroutine);
                m_optimizeCoroutine = null;
            }

            if (this != null && isActiveAndEnabled)
                m_optimizeCoroutine = StartCoroutine(OptimizeHandler());
        }

        private IEnumerator OptimizeHandler()
        {
            //延时两帧
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();

            // The character may have been destroyed during the wait.
            if (this != null)
            {
                //移除编辑期的临时节点
                if (m_editRoot != null && m_editRoot.AvatarRootRef != null)
                {
                    DestroyImmediate(m_editRoot.AvatarRootRef.gameObject);
                }

                m_bIsOptimized = true;
            }
        }

        /**
         * 收集资源依赖信息
         * 在每次换装后进行收集
         */
        public void CollectAssetInfo()
        {
            // Snapshots the editor root's assets into the helper; ReleaseAssets falls back to this
            // list when no editor root exists. No-op without an editor root or helper.
            if (m_editRoot != null)
            {
                var allAssets = new List<DIYAssetBase>();
                m_editRoot.GetAllAssets(ref allAssets);

                var helper = GetComponent<DIYCharacterAssetsHelper>();
                if (helper != null)
                {
                    helper.Assets = allAssets;
                }
            }
        }

        /**
         * 获取角色头节点位置
         */
        public Transform GetHead()
        {
            // Requires an Animator on this object; for a non-humanoid rig the bone lookup yields
            // null.
            var animator = GetComponent<Animator>();
            return animator.GetBoneTransform(HumanBodyBones.Head);
        }

        //角色释放
        public void Clear()
        {
            // Unity's overloaded comparison, so a destroyed character returns early.
            if (this == null) return;

            // 删除协程
            if (m_optimizeCoroutine != null)
            {
                StopCoroutine(m_optimizeCoroutine);
                m_optimizeCoroutine = null;
            }

            if (m_editRoot != null)
            {
                //移除编辑期的临时节点
                if (m_editRoot.AvatarRootRef != null)
                {
                    DestroyImmediate(m_editRoot.AvatarRootRef.gameObject);
                }

                // Destroys the editor root's whole GameObject, not just the component.
                DestroyImmediate(m_editRoot.gameObject);

                m_editRoot = null;
            }

            //减少编辑器负担
            ClearComponent<VRMBlendShapeProxy>();
            ClearComponent<VRMLookAtHead>();
            ClearComponent<VRMLookAtBoneApplyer>();
            ClearComponent<VRMHumanoidDescription>();

            ClearComponent<Animator>();

            ClearComponent<DIYCharacter>();

            //清除gameObject上的bone以及mesh
            transform.DestoryAllChild();
        }

        /// <summary>
        /// Deferred destroy of the first component of type T; silent when none exists.
        /// </summary>
        private void ClearComponent<T>() where T : UnityEngine.Component
        {
            var component = GetComponent<T>();
            if (component != null)
            {
                Destroy(component);
            }
        }

        // 设置 封装器的表情
        public void SetEmoji(string key, float value = 1, float time = 0)
        {
            var blendShapeProxy = gameObject.GetComponent<VRMBlendShapeProxy>();
            if (blendShapeProxy != null && blendShapeProxy.BlendShapeAvatar != null)
            {
                // A new expression ends the previous fade, which would keep setting its blend shape.
                if (m_emojiCoroutine != null)
                {
                    StopCoroutine(m_emojiCoroutine);
                }
                var clips = blendShapeProxy.BlendShapeAvatar.Clips;
                for (int i = 0, l = clips.Count; i < l; i++)
                {
                    var clip = clips[i];
                    var bsKey = BlendShapeKey.CreateFromClip(clip);
                    if (clip.BlendShapeName.Equals(key))
                    {
                        if (time == 0) blendShapeProxy.ImmediatelySetValue(bsKey, value);
                        else m_emojiCoroutine = StartCoroutine(PlayEmoji(blendShapeProxy, bsKey, value, time));
                    }
                    else
                    {
                        blendShapeProxy.ImmediatelySetValue(bsKey, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Each frame sets the absolute value Lerp(0, value, dt / remaining time). With value 1,
        /// time 1 and a steady dt of 0.25, the frames give 0.25, 0.33, 0.5, then 1. Lerp clamps t,
        /// so an oversized last frame lands on value.
        /// </summary>
        private IEnumerator PlayEmoji(VRMBlendShapeProxy proxy, BlendShapeKey bsKey, float value, float time)
        {
            while (time > 0)
            {
                float newValue = Mathf.Lerp(0, value, 1 - (time - Time.deltaTime) / time);
                time -= Time.deltaTime;
                proxy.ImmediatelySetValue(bsKey, newValue);
                yield return null;
            }
        }

        /// <summary>
        /// Includes inactive children and returns the first renderer found, or null.
        /// </summary>
        private SkinnedMeshRenderer GetPartSkinnedMeshRenderer(Transform tran)
        {
            return tran.GetComponentInChildren<SkinnedMeshRenderer>(true);
        }

        private void ResetTransformLocal(Transform trans)
        {
            trans.localPosition = Vector3.zero;
            trans.localScale = Vector3.one;
            trans.localEulerAngles = Vector3.zero;
        }

        /// <summary>
        /// Splits two '#'-joined lists and pairs them by index: "a#b" and "x#y" give a→x and b→y.
        /// The body list must have at least as many entries, and part names must be unique, or Add
        /// throws.
        /// </summary>
        private Dictionary<string, string> GenerateBonePairs(string part, string body)
        {
            Dictionary<string, string> pairs = new Dictionary<string, string>();
            string[] partArray = part.Split('#');
            string[] bodyArray = body.Split('#');

            for (int i = 0; i < partArray.Length; i++)
            {
                pairs.Add(partArray[i], bodyArray[i]);
            }

            return pairs;
        }

        /// <summary>
        /// Explicit mutexes replace the configured defaults rather than adding to them; an empty
        /// explicit array counts as none, so the defaults apply.
        /// </summary>
        private void ProcessConlict(DIYPartType[] mutexes, DIYPartType[] defaultMutexes, DIYClearPartTag tag)
        {
            if (mutexes != null && mutexes.Length > 0)
            {
                ClearPart(mutexes, tag);
            }
            else if (defaultMutexes != null && defaultMutexes.Length > 0)
            {
                ClearPart(defaultMutexes, tag);
            }
        }

        /// <summary>
        /// Only Head parts contribute look-at components; they are copied onto the character, where
        /// Clear later removes them.
        /// </summary>
        private void ProcessPart(DIYPartType type, GameObject part)
        {
            if (type == DIYPartType.Head)
            {
                //lookat
                var lookAt = part.GetComponent<VRMLookAtHead>();
                if (lookAt != null)
                {
                    gameObject.CopyComponent(lookAt);
                }

                var lookApplyer = part.GetComponent<VRMLookAtBoneApplyer>();
                if (lookApplyer != null)
                {
                    gameObject.CopyComponent(lookApplyer);
                }
            }
        }

        /// <summary>
        /// Finds every part whose saved mutex list names partType. If part A was saved with mutexes
        /// [B], adding B clears A and restores A's configured mutexes. Keys are gathered first
        /// because RemovePartMutexes removes them, and changing a Dictionary while enumerating it
        /// throws.
        /// </summary>
        private void ClearMutexs(DIYPartType partType)
        {
            List<DIYPartType> tmpList = new List<DIYPartType>();
            foreach (DIYPartType key in m_partMutexes.Keys)
            {
                DIYPartType[] values = m_partMutexes[key];
                for (int i = 0, l = values.Length; i < l; i++)
                {
                    if (partType == values[i])
                    {
                        tmpList.Add(key);
                    }
                }
            }

            foreach (DIYPartType tmpKey in tmpList)
            {
                m_editRoot.EntityClearPart(tmpKey);
                RemovePartMutexes(tmpKey);
            }
        }

        /// <summary>
        /// Undoes the saved list in the editor root (default checks and mutexes), reinstalls the
        /// part's configured mutexes, and then forgets the entry; no-op when nothing was saved.
        /// </summary>
        private void RemovePartMutexes(DIYPartType part)
        {
            if (m_partMutexes.ContainsKey(part))
            {
                DIYPartType[] ps = m_partMutexes[part];
                foreach (var p in ps)
                {
                    m_editRoot.RemoveDefaultCheck(p, part);
                }

                m_editRoot.RemoveMutexes(part, ps);

                //添加默认的
                DIYPartCfg pcfg = m_editRoot.EditorCfg.GetPartCfg(part);
                m_editRoot.AddMutexes(part, pcfg.mutexes);
                foreach (var p in pcfg.mutexes)
                {
                    m_editRoot.AddDefaultCheck(p, part);
                }


                m_partMutexes.Remove(part);
            }
        }

        /// <summary>
        /// A null list keeps the current state. A non-null list, even an empty one, replaces the
        /// previous one, and clearing the old entry first stops Add from throwing on a duplicate
        /// key.
        /// </summary>
        private void SaveMutexs(DIYPartType partType, DIYPartType[] mutexes)
        {
            if (mutexes != null)
            {
                RemovePartMutexes(partType);

                m_partMutexes.Add(partType, mutexes);
                foreach (var mx in mutexes)
                {
                    m_editRoot.AddDefaultCheck(mx, partType);
                }

                m_editRoot.AddMutexes(partType, mutexes);
            }
        }

        /// <summary>
        /// Conflicting parts lose their data first. The callback, run synchronously below, then
        /// removes their objects and the part's own previous objects, binds bones, rebinds the
        /// mesh, adds spring bones and destroys the incoming object. The asset ID is recorded last.
        /// </summary>
        private void AddPart(DIYPartType partType, string assetID, GameObject partGO, DIYAddType addType,
                             DIYPartType[] mutexes)
        {
            if (!m_isSkeletonBuiled)
            {
                Debug.Log("The body is not build!");
                return;
            }

            DIYPartCfg partCfg = m_editRoot.EditorCfg.GetPartCfg(partType);
            string partName = Enum.GetName(typeof(DIYPartType), partType);

            // Only the data flag here; the conflicting objects are removed inside the callback.
            ProcessConlict(mutexes, partCfg.mutexes, DIYClearPartTag.Data);

            //实例化
            Action<GameObject> callBack = (part =>
            {
                ProcessConlict(mutexes, partCfg.mutexes, DIYClearPartTag.GameObject);
                // Must precede the Add calls for bones and spring bones, which throw if this part
                // type is still tracked.
                ClearPart(partType, DIYClearPartTag.GameObject);
                ClearMutexs(partType);
                SaveMutexs(partType, mutexes);

                part.SetLayer(Layer);

                //额外处理
                ProcessPart(partType, part);

                //绑定静态骨骼
                List<Transform> trans = new List<Transform>();
                if (DIYAddType.Static == addType)
                {
                    // Joins the configured pairs with '#' between entries only: pairs (a, x) and
                    // (b, y) give "a#b" and "x#y".
                    string partNodeArray = "";
                    string bodyNodeArray = "";

                    var pairDatas = partCfg.partPairs;
                    for (int i = 0; i < pairDatas.Length; i++)
                    {
                        partNodeArray += pairDatas[i].partNode;
                        bodyNodeArray += pairDatas[i].bodyNode;
                        if (i < pairDatas.Length - 1)
                        {
                            partNodeArray += "#";
                            bodyNodeArray += "#";
                        }
                    }

                    DIYCore.CharacterAddStaticBones(gameObject, part, partNodeArray, bodyNodeArray, trans);
                }
                else if (DIYAddType.Dynamic == addType)
                {
                    // Dynamic binding is driven by the part's enum name instead of the node pairs.
                    DIYCore.CharacterAddDynamicBones(gameObject, part, partName, trans);
                }

                //添加到字典
                m_partBonesDic.Add(partType, trans);

                //热更mesh，身体部分需要重绑
                DIYCore.CharacterRebindSkinnedMesh(gameObject, part, partName + "_mesh");

                //弹力骨骼处理
                ProcessSpringBones(partType, part);

                // Deferred destroy of the incoming part object at the end of the frame.
                Destroy(part);
            });

            callBack(partGO);
            m_editRoot.UpdateData(partType, assetID);
        }

        /// <summary>
        /// Uses the first DIYSpringBoneInfos under the part; each entry becomes one VRMSpringBone
        /// on the shared container, centered on the character. Root bones are looked up by name
        /// under the whole character, and missing names are logged and skipped. Parts without infos
        /// add no dictionary entry.
        /// </summary>
        private void ProcessSpringBones(DIYPartType type, GameObject part)
        {
            var springBoneInfo = part.GetComponentInChildren<DIYSpringBoneInfos>();

            if (springBoneInfo != null)
            {
                //初始化弹力骨骼信息
                List<VRMSpringBone> bones = new List<VRMSpringBone>();
                foreach (var info in springBoneInfo.infos)
                {
                    VRMSpringBone bone = m_springBones.AddComponent<VRMSpringBone>();
                    bone.m_stiffnessForce = info.stiffnessForce;
                    bone.m_gravityPower = info.gravityPower;
                    bone.m_gravityDir = new Vector3(info.gravityDir.x, info.gravityDir.y, info.gravityDir.z);
                    bone.m_dragForce = info.dragForce;
                    bone.m_center = transform;

                    foreach (var rootBoneName in info.rootBoneNames)
                    {
                        var boneTrans = transform.FindRecursive(rootBoneName);
                        if (boneTrans != null)
                            bone.RootBones.Add(boneTrans);
                        else
                            Debug.LogWarning("Can't find " + rootBoneName + " for spring bone rootbone");
                    }

                    bone.m_hitRadius = info.hitRadius;
                    var colliderGroups = new List<VRMSpringBoneColliderGroup>();
                    foreach (var groupType in info.colliderGroupTypes)
                    {
                        // Every group type has a key from BuildBody, so this indexer finds an
                        // entry; it may be an empty array.
                        var sphere = m_colliderGroupDic[groupType];
                        colliderGroups.AddRange(sphere);
                    }
                    bone.ColliderGroups = colliderGroups.ToArray();
                    bone.m_updateType = info.updateType;
                    bones.Add(bone);
                }
                
                // Removed immediately so the info object does not remain in the assembled
                // hierarchy.
                DestroyImmediate(springBoneInfo.gameObject);

                m_partSpringBonesDic.Add(type, bones);
            }
        }

        private void ClearPart(DIYPartType[] parts, DIYClearPartTag tag = DIYClearPartTag.Data | DIYClearPartTag.GameObject)
        {
            foreach (var p in parts)
            {
                ClearPart(p, tag);
            }
        }

        /// <summary>
        /// Both flags by default; each set flag is handled independently.
        /// </summary>
        public void ClearPart(DIYPartType type, DIYClearPartTag tag = DIYClearPartTag.Data | DIYClearPartTag.GameObject)
        {
            if (tag.HasFlag(DIYClearPartTag.Data))
            {
                ClearPartData(type);
            }

            if (tag.HasFlag(DIYClearPartTag.GameObject))
            {
                ClearPartGameObject(type);
            }
        }

        private void ClearPartData(DIYPartType type)
        {
            // An empty asset ID records the part as cleared in the editor data.
            m_editRoot.UpdateData(type, "");
        }


        private void ClearPartGameObject(DIYPartType type)
        {
            // Mesh first, then spring bone components, then the bound bone objects.
            ClearPartMesh(type);
            ClearSpringBones(type);
            ClearPartBones(type);
        }

        private void ClearPartMesh(DIYPartType type)
        {
            //清除之前mesh
            string partName = Enum.GetName(typeof(DIYPartType), type);
            // Searches direct children only, where AddPart's rebind and BuildBody place part
            // meshes.
            var mesh_tran = transform.Find(partName + "_mesh");
            if (mesh_tran != null)
            {
                DestroyImmediate(mesh_tran.gameObject);
            }
        }

        private void ClearPartBones(DIYPartType type)
        {
            //移除静态骨骼
            if (m_partBonesDic != null && m_partBonesDic.ContainsKey(type))
            {
                foreach (Transform part in m_partBonesDic[type])
                {
                    DestroyImmediate(part.gameObject);
                }

                m_partBonesDic.Remove(type);
            }
        }

        /**
         * 移除弹力骨骼
         */
        private void ClearSpringBones(DIYPartType type)
        {
            //弹力骨骼
            if (m_partSpringBonesDic != null && m_partSpringBonesDic.ContainsKey(type))
            {
                foreach (var bone in m_partSpringBonesDic[type])
                {
                    // Destroys only the component; the shared SpringBones object stays.
                    DestroyImmediate(bone);
                }

                m_partSpringBonesDic.Remove(type);
            }
        }
    }
}
