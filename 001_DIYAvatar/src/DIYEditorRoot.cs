/*
 * Drives the avatar editor. Init gathers child entity and preset components into dictionaries
 * keyed by part or preset type, and most later calls look parts up there, so Init must run before
 * them. SetUp resolves the root, reference root and foot bones and turns the editor on; the Apply
 * methods do nothing or report failure until it has. Avatar data flows in through SetData and
 * Apply on each entity, and back out as JSON through GenerateAvatarData. Requests to ground the
 * feet or rebuild the humanoid avatar only set flags, which LateUpdate then carries out, fitting
 * first and building second.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using UniHumanoid;
using DIYAvatar.SimpleJSON;
using VRM;

namespace DIYAvatar
{
	/// <summary>
	/// ExecuteInEditMode makes LateUpdate, and with it the deferred fitting and rebuild, run
	/// outside Play mode as well.
	/// </summary>
	[ExecuteInEditMode]
	public class DIYEditorRoot : MonoBehaviour
	{
		#region Member

		/// <summary>
		/// Supplies the role version written into generated avatar data.
		/// </summary>
		[Header("EditorRoot Config")]
		public DIYEditorRootConfig EditorCfg;

		/// <summary>
		/// Live skeleton root; its bones are matched by name to bones under AvatarRootRef that
		/// carry a "Ref" suffix.
		/// </summary>
		[SerializeField]
		private Transform m_avatarRoot;
		public Transform AvatarRoot
		{
			get { return m_avatarRoot; }
			set { m_avatarRoot = value; }
		}

		/// <summary>
		/// Reference skeleton whose local poses SetBoneToTPose copies back onto AvatarRoot, and
		/// whose root FittingStand moves.
		/// </summary>
		[SerializeField]
		private Transform m_avatarRootRef;
		public Transform AvatarRootRef
		{
			get { return m_avatarRootRef; }
			set { m_avatarRootRef = value; }
		}

		/// <summary>
		/// Receives built parts and materials and supplies height, sex and the Animator used in
		/// BuildAvatar; OnDestroy asks it to collect asset info and then drops the reference.
		/// </summary>
		[SerializeField]
		private DIYCharacter m_charater;
		public DIYCharacter Character
		{
			get { return m_charater; }
			set { m_charater = value; }
		}

		/// <summary>
		/// Must be non-null for GenerateAvatarData to produce anything.
		/// </summary>
		[SerializeField]
		private string m_roleType;
		public string RoleType
		{
			get { return m_roleType; }
			set { m_roleType = value; }
		}

		[Header("VRM LookAt")]
		public VRMLookAtData m_lookAtData;
		/// <summary>
		/// EntityApplyAfter overwrites the default degrees by mapping the iris distance value
		/// through the optional curve and then between the matching Min and Max.
		/// </summary>
		[Serializable]
		public class VRMLookAtData
		{
			public float HorizontalRangeDegreeOuterY = 14.43f;
			public float HorizontalRangeDegreeOuterY_Min;
			public float HorizontalRangeDegreeOuterY_Max;
			public AnimationCurve HorizontalRangeDegreeOuterY_Curve;

			public float HorizontalRangeDegreeInnerY = 8.894f;
			public float HorizontalRangeDegreeInnerY_Min;
			public float HorizontalRangeDegreeInnerY_Max;
			public AnimationCurve HorizontalRangeDegreeInnerY_Curve;
		}

		/// <summary>
		/// Once set, later Init calls return at once, so child entities added afterwards are not
		/// picked up.
		/// </summary>
		private bool m_isEditorInit = false;
		/// <summary>
		/// Set by SetUp once both roots exist; the Apply methods check it.
		/// </summary>
		private bool m_isEditorOn = false;
		public bool IsEditorOn
		{
			get { return m_isEditorOn; }
			set { m_isEditorOn = value; }
		}

		/// <summary>
		/// Exposed as IsBuildingAvatar, which stays true from RebuildAvatar until BuildAvatar has
		/// run.
		/// </summary>
		private bool m_needBuildAvatar = false;
		public bool IsBuildingAvatar
		{
			get { return m_needBuildAvatar; }
		}

		/// <summary>
		/// Raised by FitStand, consumed and cleared by FittingStand.
		/// </summary>
		private bool m_needFitStand = false;
		/// <summary>
		/// Bone moved by FittingStand; its reference bone is this name plus "Ref".
		/// </summary>
		public string m_boneRootName;
		public string m_boneFootName;
		/// <summary>
		/// World-space height left between the foot and the reference root's parent after fitting.
		/// </summary>
		public float m_gap;

		/// <summary>
		/// Resolved by SetUp; the root and reference root fall back to AvatarRoot and AvatarRootRef
		/// when no bone of that name exists.
		/// </summary>
		private Transform m_boneRoot;
		private Transform m_boneRootRef;
		private Transform m_boneFoot;

		/// <summary>
		/// Null until Init runs, so lookups through it need Init first.
		/// </summary>
		Dictionary<DIYPartType, DIYEntityBase> m_entityDic;
		Dictionary<DIYPresetType, DIYUtilPreset> m_presetDic;
		/// <summary>
		/// Assets retained through AddStaticAsset, listed first by GetAllAssets.
		/// </summary>
		List<DIYAssetBase> m_staticAssets = new List<DIYAssetBase>();

		#endregion

		#region Action

		/// <summary>
		/// Re-resolves bones whenever inspector values change.
		/// </summary>
		void OnValidate()
		{
			SetUp();
		}

		void OnDestroy()
		{
			if (Character != null)
			{
				Character.CollectAssetInfo();
				Character = null;
			}
		}

		#endregion

		#region Public

		public void Init()
		{
			if (m_isEditorInit)
			{
				return;
			}
			m_entityDic = new Dictionary<DIYPartType, DIYEntityBase>();
			List<DIYEntityBase> entityList = new List<DIYEntityBase>();
			GetComponentsInChildren<DIYEntityBase>(entityList);
			foreach(DIYEntityBase entity in entityList)
			{
				// Duplicate types are logged and skipped, so the first component in hierarchy
				// order wins.
				if (m_entityDic.ContainsKey(entity.PartType))
				{
					Debug.LogWarning(Enum.GetName(typeof(DIYPartType), entity.PartType) + " is repeat.");
				}
				else
				{
					m_entityDic.Add(entity.PartType, entity);
				}
			}

			m_presetDic = new Dictionary<DIYPresetType, DIYUtilPreset>();
			List<DIYUtilPreset> presetList = new List<DIYUtilPreset>();
			GetComponentsInChildren<DIYUtilPreset>(presetList);
			foreach(DIYUtilPreset preset in presetList)
			{
				if (m_presetDic.ContainsKey(preset.PresetType))
				{
					Debug.LogWarning(Enum.GetName(typeof(DIYPresetType), preset.PresetType) + " is repeat.");
				}
				else
				{
					m_presetDic.Add(preset.PresetType, preset);
				}
			}
			m_isEditorInit = true;
		}

		public void SetUp()
		{
			// Without both roots nothing is resolved and IsEditorOn stays as it was.
			if (m_avatarRoot == null || AvatarRootRef == null)
			{
				return;
			}
			// Reference bones are looked up under AvatarRootRef with a "Ref" suffix, e.g. "Spine"
			// resolves to "SpineRef".
			if (m_boneRootName != null)
			{
				m_boneRoot = AvatarRoot.FindRecursive(m_boneRootName);
				if (m_boneRoot == null)
				{
					m_boneRoot = AvatarRoot;
				}
				m_boneRootRef = AvatarRootRef.FindRecursive(m_boneRootName + "Ref");
				if (m_boneRootRef == null)
				{
					m_boneRootRef = AvatarRootRef;
				}
			}
			if (m_boneFootName != null)
			{
				// The foot is looked up under the reference root, so moving that root in
				// FittingStand carries the foot with it.
				m_boneFoot = m_boneRootRef.FindRecursive(m_boneFootName + "Ref");
			}
			IsEditorOn = true;
		}

		public bool ContainsPartType(DIYPartType type)
		{
			return m_entityDic.ContainsKey(type);
		}

		public DIYEntityBase GetEntity(DIYPartType type)
		{
			if (m_entityDic.ContainsKey(type))
			{
				return m_entityDic[type];
			}
			return null;
		}

		public DIYPresetConfig[] GetDIYPresetConfigs(DIYPresetType type)
		{
			if (m_presetDic.ContainsKey(type))
			{
				return m_presetDic[type].Configs;
			}
			return null;
		}

		public void Apply()
		{
			if (!IsEditorOn)
			{
				return;
			}

			// Collects child entities afresh instead of using m_entityDic, so entities Init
			// skipped as duplicates are applied too.
			List<DIYEntityBase> entityList = new List<DIYEntityBase>();
			GetComponentsInChildren<DIYEntityBase>(entityList);
			foreach(DIYEntityBase entity in entityList)
			{
				entity.Apply(false, null);
			}
		}

		private void PrintList(List<string> list)
		{
			// For a list holding a and b this logs "[a,b,]", keeping the trailing comma.
			string str = "[";
			foreach(string value in list)
			{
				str += value + ",";
			}
			str = str + "]";
			Debug.Log(str);
		}

		/// <summary>
		/// Sets data on and applies each listed part that has an entity; parts without one count as
		/// done at once. After each completion progress is completed over total, e.g. 2 of 4 gives
		/// 0.5; the last completion reports 1 and passes true only if every part succeeded. An
		/// empty dictionary completes immediately with true.
		/// </summary>
		private void ApplyPartWithDicionary(ref Dictionary<DIYPartType, string> infoDic, Action<bool> callback = null, Action<float> onProgress = null)
		{
			int totalCount = infoDic.Keys.Count;
			int count = 0;
			bool totalResult = true;

			// Runs per finished part with count already incremented, so the final call sees count
			// equal to totalCount.
			Action<bool> check = (bool result) => {
				if (result == false)
				{
					totalResult = false;
				}

				if (count < totalCount)
				{
					if (onProgress != null)
					{
						float progress = (float)count / totalCount;
						onProgress(progress);
					}
				}
				else
				{
					if (onProgress != null)
					{
						onProgress(1);
					}
					if (callback != null)
					{
						callback(totalResult);
						return;
					}
				}
			};

			if (totalCount > 0)
			{
				foreach (DIYPartType type in infoDic.Keys)
				{
					if (m_entityDic.ContainsKey(type))
					{
						string data = infoDic[type];

						m_entityDic[type].SetData(data);
						m_entityDic[type].Apply(false, (entity, result) => {
							count++;
							check(result);
						});
					}
					else
					{
						count++;
						check(true);
					}
				}
			}
			else
			{
				check(true);
			}
		}

		/// <summary>
		/// Works in two phases: the parts named in avatarData, then every other known entity with
		/// an empty string, so parts absent from the data are reset too. The second phase starts
		/// only from the first phase's success, and callback gets false as soon as either phase
		/// fails or the editor is off.
		/// </summary>
		public void Apply(DIYAvatarData avatarData, Action<DIYEditorRoot, bool> callback = null, Action<float> onProgress = null)
		{
			Action fail = () => {
				if (callback != null)
				{
					callback(this, false);
				}
			};
			if (!IsEditorOn)
			{
				fail();
				return;
			}
			Action success = () => {
				if (callback != null)
				{
					callback(this, true);
				}
			};
			Dictionary<DIYPartType, string> normalPartDic = new Dictionary<DIYPartType, string>();
			avatarData.GetPartInfoDic(ref normalPartDic);
			//Apply Other
			Dictionary<DIYPartType, string> otherPartDic = new Dictionary<DIYPartType, string>();

			foreach (DIYPartType type in m_entityDic.Keys)
			{
				if (!normalPartDic.ContainsKey(type))
				{
					otherPartDic.Add(type, "");
				}
			}
			int normalCount = normalPartDic.Count;
			int otherCount = otherPartDic.Count;
			int totalCount = normalCount + otherCount;
			ApplyPartWithDicionary(ref normalPartDic, (bool normalResult) => {
				if (normalResult)
				{
					ApplyPartWithDicionary(ref otherPartDic, (bool otherResult) => {
						if (otherResult)
						{
							success();
						}
						else
						{
							fail();
						}
					}, (float progress) =>{
						if (onProgress != null)
						{
							// Second phase starts where the first ended: with 3 data parts and 1
							// other, halfway through the other gives (3 + 0.5 * 1) / 4 = 0.875.
							float total = (normalCount + progress * otherCount) / totalCount;
							onProgress(total);
						}
					});
				}
				else
				{
					fail();
				}
			}, (float progress) =>{
				if (onProgress != null)
				{
					// First phase fills its share of the bar: with 3 data parts out of 4, progress
					// 2/3 gives 2/3 * 3 / 4 = 0.5.
					float total = progress * normalCount / totalCount;
					onProgress(total);
				}
			}
			);
		}

		public void ApplyPreset(string presetData)
		{
			if (!IsEditorOn)
			{
				return;
			}

			// Enum.Parse accepts enum names or numeric values; a key matching neither throws, and
			// the keys after it are not applied.
			JSONNode dic = JSON.Parse(presetData);
			foreach (string key in dic.Keys)
			{
				DIYPartType type = (DIYPartType) Enum.Parse(typeof(DIYPartType), key);
				if (m_entityDic.ContainsKey(type))
				{
					m_entityDic[type].SetData(dic[key].Value);
					// Each preset part is applied at once with true, unlike the false used when
					// loading avatar data.
					m_entityDic[type].Apply(true, null);
				}
				else
				{
					Debug.LogWarning(string.Format("{0} has no entity.", type));
				}
			}
		}

		public void UpdateData(DIYPartType partType, string data)
		{
			// Only stores the data without applying it; unknown types and an uninitialized editor
			// are ignored.
			if (m_entityDic != null && m_entityDic.ContainsKey(partType))
			{
				m_entityDic[partType].SetData(data);
			}
		}

		public void UpdateDefaultIdsData(DIYAvatarData avatarData)
		{
			Dictionary<DIYPartType, string> defaultDic = new Dictionary<DIYPartType, string>();
			avatarData.GetDefaultInfoDic(ref defaultDic);
			// Resource entities missing from the defaults have theirs cleared, so defaults from
			// earlier data do not linger.
			foreach (DIYPartType type in m_entityDic.Keys)
			{
				DIYEntityRes entityRes = m_entityDic[type] as DIYEntityRes;
				if (entityRes != null)
				{
					if (defaultDic.ContainsKey(type))
					{
						entityRes.SetDefaultData(defaultDic[type]);
					}
					else
					{
						entityRes.ClearDefaultData();
					}
				}
			}
		}

		public DIYAvatarData GenerateAvatarData()
		{
			// Yields null before Init or while RoleType is unset; Character and EditorCfg must
			// then be set.
			if (m_entityDic != null && RoleType != null)
			{
				JSONObject jsonData = new JSONObject();
				jsonData["roleType"] = RoleType;
				jsonData["height"] = this.Character.GetHeight();
				jsonData["sex"] = (int)this.Character.Sex;
				jsonData["version"] = this.EditorCfg.roleCfg.version;
				JSONObject partData = new JSONObject();
				JSONObject idsData = new JSONObject();
				JSONObject colorData = new JSONObject();
				JSONObject idsDefaultData = new JSONObject();
				foreach(DIYPartType partType in m_entityDic.Keys)
				{
					DIYEntityBase entity = m_entityDic[partType];
					if (entity.Enabled)
					{
						if (DIYPartDataType.Body == entity.PartDataType)
						{
							if (!entity.IsEmpty())
							{
								// Parts are keyed by the enum's numeric value, e.g. a part whose
								// value is 7 is stored under "7"; disabled and empty entities are
								// left out.
								partData["" + (int)partType] = entity.GetData();
							}
						}
						else if (DIYPartDataType.Ids == entity.PartDataType)
						{
							DIYEntityRes entityRes = entity as DIYEntityRes;
							if (entityRes.HasDefault)
							{
								// A default is written whenever HasDefault holds, even if the part
								// itself is empty.
								idsDefaultData["" + (int)partType] = entityRes.GetDefaultData();
							}
							if (!entity.IsEmpty())
							{
								idsData["" + (int)partType] = entityRes.GetData();
							}
						}
						else if (DIYPartDataType.Color == entity.PartDataType)
						{
							if (!entity.IsEmpty())
							{
								colorData["" + (int)partType] = entity.GetData();
							}
						}
					}
				}
				jsonData["body"] = partData;
				jsonData["ids"] = idsData;
				jsonData["idsDefault"] = idsDefaultData;
				jsonData["color"] = colorData;

				return new DIYAvatarData(jsonData);
			}
			return null;
		}

		public void GetEntityDatas<T>(List<string> datas) where T : DIYEntityBase
		{
			// Appends the data of every child of type T to the caller's list without clearing it.
			List<T> list = new List<T>();
			GetComponentsInChildren<T>(list);
			foreach(T entity in list)
			{
				datas.Add(entity.GetData());
			}
		}

		public void AddStaticAsset(DIYAssetBase asset)
		{
			asset.Retain();
			m_staticAssets.Add(asset);
		}

		/// <summary>
		/// Appends rather than replaces: static assets first, then the current asset of each
		/// enabled resource entity, skipping null ones.
		/// </summary>
		public void GetAllAssets(ref List<DIYAssetBase> list)
		{
			if (m_staticAssets != null)
			{
				list.AddRange(m_staticAssets);
			}
			if (m_entityDic != null)
			{
				foreach(DIYPartType type in m_entityDic.Keys)
				{
					DIYEntityBase entity = m_entityDic[type];
					if (entity.Enabled)
					{
						DIYEntityRes entityRes = entity as DIYEntityRes;
						if (entityRes != null)
						{
							DIYAssetBase asset = entityRes.GetAsset();
							if (asset != null)
							{
								list.Add(asset);
							}
						}
					}
				}
			}
		}

		public void EntityApplyBefore(DIYEntityBase entity)
		{
			// Only IrisDistanceTrans affects look-at; this call and EntityApplyAfter bracket its
			// change with BeforeChange and AfterChange.
			if (entity.PartType == DIYPartType.IrisDistanceTrans)
			{
				VRMLookAtBoneApplyer bone = GetVRMLookAtBoneApplyer();
				if (bone != null)
				{
					bone.BeforeChange();
				}
			}
		}

		public void EntityApplyAfter(DIYEntityBase entity)
		{
			if (entity.PartType == DIYPartType.IrisDistanceTrans)
			{
				// The IrisDistanceTrans entity is expected to be a DIYEntityTransforms.
				DIYEntityTransforms transEntity = entity as DIYEntityTransforms;
				float value = transEntity.Value;
				if (m_lookAtData.HorizontalRangeDegreeOuterY_Curve != null)
				{
					value = m_lookAtData.HorizontalRangeDegreeOuterY_Curve.Evaluate(value);
				}
				// Mathf.Lerp clamps its factor to 0..1; e.g. a value of 0.5 with no curve, Min 10
				// and Max 20 gives 15 degrees.
				value = Mathf.Lerp(m_lookAtData.HorizontalRangeDegreeOuterY_Min, m_lookAtData.HorizontalRangeDegreeOuterY_Max, value);
				m_lookAtData.HorizontalRangeDegreeOuterY = value;

				value = transEntity.Value;
				if (m_lookAtData.HorizontalRangeDegreeInnerY_Curve != null)
				{
					value = m_lookAtData.HorizontalRangeDegreeInnerY_Curve.Evaluate(value);
				}
				value = Mathf.Lerp(m_lookAtData.HorizontalRangeDegreeInnerY_Min, m_lookAtData.HorizontalRangeDegreeInnerY_Max, value);
				m_lookAtData.HorizontalRangeDegreeInnerY = value;

				VRMLookAtBoneApplyer bone = GetVRMLookAtBoneApplyer();
				if (bone != null)
				{
					bone.HorizontalOuter.CurveYRangeDegree = m_lookAtData.HorizontalRangeDegreeOuterY;
					bone.HorizontalInner.CurveYRangeDegree = m_lookAtData.HorizontalRangeDegreeInnerY;
					bone.AfterChange();
				}
			}
		}

		public void EntityApply(DIYPartType partType, string data)
		{
			DIYEntityBase entity = GetEntity(partType);
			if (entity != null)
			{
				entity.SetData(data);
				entity.Apply(true, null);
			}
		}

		public void EntityClearPart(DIYPartType partType)
		{
			DIYEntityBase entity = GetEntity(partType);
			if (entity != null)
			{
				entity.ClearPart();
			}
		}

		private VRMLookAtBoneApplyer GetVRMLookAtBoneApplyer()
		{
			VRMLookAtBoneApplyer lookAt = null;
			// Prefers the character's component and falls back to AvatarRoot only when no
			// character is set; null if neither applies.
			if (Character != null)
			{
				lookAt = Character.GetComponent<VRMLookAtBoneApplyer>();
			}
			else if (AvatarRoot != null)
			{
				lookAt = AvatarRoot.GetComponent<VRMLookAtBoneApplyer>();
			}
			return lookAt;
		}

		/// <summary>
		/// 骨点贴地
		/// </summary>
		public void FitStand()
		{
			// Resolves missing bones first, then only flags the request; the move happens in
			// FittingStand on the next LateUpdate.
			if (m_boneRoot == null || m_boneFoot == null)
			{
				SetUp();
			}
			m_needFitStand = true;
		}

		public void UpdateCharacterPart(DIYAssetPrefab prefabAsset)
		{
			if (Character != null)
			{
				// A new instance of the prefab goes to the character with the part type, ID, add
				// type and mutexes from the asset's info.
				GameObject gameObject = prefabAsset.CreateGameObject();
				DIYAssetInfo info = prefabAsset.AssetsData.Info;
				Character.SetPart(info.PartType, prefabAsset.AssetsData.ID, gameObject, info.AddType, info.Mutexes);
			}
		}

		public void ClearCharacterPart(DIYPartType partType)
		{
			if (Character != null)
			{
				// Clears both the stored part data and its game object.
				Character.ClearPart(partType, DIYClearPartTag.Data | DIYClearPartTag.GameObject);
			}
		}

		public void AddMutexes(DIYPartType partType, DIYPartType[] mutexes)
		{
			if (mutexes == null)
			{
				return;
			}
			// Only id entities take mutexes; each listed type is registered as an effect part
			// type.
			DIYEntityIds id = GetEntity(partType) as DIYEntityIds;
			if (id != null)
			{
				for (int i = 0, count = mutexes.Length; i < count; i++)
				{
					id.AddEffectPartType(mutexes[i]);
				}
			}
		}

		public void RemoveMutexes(DIYPartType partType, DIYPartType[] mutexes)
		{
			if (mutexes == null)
			{
				return;
			}
			// Mirrors AddMutexes, removing each listed effect part type.
			DIYEntityIds id = GetEntity(partType) as DIYEntityIds;
			if (id != null)
			{
				for (int i = 0, count = mutexes.Length; i < count; i++)
				{
					id.RemoveEffectPartType(mutexes[i]);
				}
			}
		}
		/// <summary>
		/// 默认ID => partType : checkType
		/// </summary>
		/// <param name="partType">当前Default部位</param>
		/// <param name="checkType">需要检测的部位</param>
		public void AddDefaultCheck(DIYPartType partType, DIYPartType checkType)
		{
			DIYEntityIds id = GetEntity(partType) as DIYEntityIds;
			if (id != null)
			{
				id.AddCheckPartType(checkType);
			}
		}

		public void RemoveDefaultCheck(DIYPartType partType, DIYPartType checkType)
		{
			DIYEntityIds id = GetEntity(partType) as DIYEntityIds;
			if (id != null)
			{
				id.RemoveCheckPartType(checkType);
			}
		}

		public void ChangeCharacterWeapon(ulong id)
		{
			if (this.Character != null)
			{

			}
		}

		public void ClearCharacterWeapon()
		{
			if (Character != null)
			{

			}
		}

		public void RebuildAvatar()
		{
			// Only flags the rebuild; BuildAvatar performs it on the next LateUpdate.
			m_needBuildAvatar = true;
		}

		public List<string> GetColliderGroupTransformNames(DIYColliderGroupType type)
		{
			List<string> names = new List<string>();
			// Names from every child collider are concatenated; duplicates across colliders are
			// kept.
			DIYCollider[] colliders = GetComponentsInChildren<DIYCollider>();
			foreach (DIYCollider collider in colliders)
			{
				names.AddRange(collider.GetGroupTransformNames(type));
			}
			return names;
		}

		#endregion

		#region Private
		private void BuildAvatar()
		{
			if (m_needBuildAvatar)
			{
				// Without a character the flag stays set, so the warning repeats each LateUpdate
				// until one is assigned.
				if (Character == null)
				{
					Debug.LogWarning("Please set DIYCharacter first.");
					return;
				}
				Animator animator = Character.GetComponent<Animator>();
				// Each layer's current state is saved before the animator is disabled, so playback
				// resumes at the same state and normalized time after the rebuild.
				AnimatorStateInfo[] stateInfoArry = null;
				if (animator != null && animator.runtimeAnimatorController != null)
				{
					stateInfoArry = new AnimatorStateInfo[animator.layerCount];
					for (int i = 0;i < animator.layerCount;i++)
					{
						stateInfoArry[i] = animator.GetCurrentAnimatorStateInfo(i);
					}
				}
				if (animator != null)
				{
					animator.enabled = false;
				}

				VRMHumanoidDescription humanoid = Character.GetComponent<VRMHumanoidDescription>();
				if (humanoid != null)
				{
					// Bones are reset to the reference pose before the avatar is created from
					// them.
					SetBoneToTPose();
					string boneName = humanoid.Description.human[0].boneName;
					// The rebuild proceeds only if the first described human bone exists under the
					// character.
					if (Character.transform.FindRecursive(boneName) != null)
					{
						// The character's local transform is set to identity around
						// CreateAvatarAndSetup and restored afterwards, so setup sees a neutral
						// root.
						var position = Character.transform.localPosition;
						var localScale = Character.transform.localScale;
						var localEulerAngles = Character.transform.localEulerAngles;
						Character.transform.localPosition = Vector3.zero;
						Character.transform.localScale = Vector3.one;
						Character.transform.localEulerAngles = Vector3.zero;
						humanoid.Description.CreateAvatarAndSetup(Character.transform);
						Character.transform.localPosition = position;
						Character.transform.localScale = localScale;
						Character.transform.localEulerAngles = localEulerAngles;
					}
				}
				if (animator != null)
				{
					animator.enabled = true;
				}
				if (animator != null && animator.runtimeAnimatorController != null && stateInfoArry != null)
				{
					for (int i = 0; i < animator.layerCount;i++)
					{
						animator.Play(stateInfoArry[i].fullPathHash, i, stateInfoArry[i].normalizedTime);
					}
					// Update(0) evaluates the restored states at once without advancing time.
					animator.Update(0);
				}
				// Cleared even when no humanoid description was found.
				m_needBuildAvatar = false;
			}
		}

		private void Recalculate()
		{
			List<SkinnedMeshRenderer> renderers = new List<SkinnedMeshRenderer>();
			Character.GetComponentsInChildren(renderers);
			// Works on sharedMesh, so every renderer sharing a mesh sees the recalculated normals,
			// tangents and bounds.
			foreach (SkinnedMeshRenderer renderer in renderers)
			{
				renderer.sharedMesh.RecalculateNormals();
				renderer.sharedMesh.RecalculateTangents();
				renderer.sharedMesh.RecalculateBounds();
				renderer.sharedMesh.Optimize();
			}
		}

		private void FittingStand()
		{
			if (m_needFitStand)
			{
				if (m_boneRoot && m_boneFoot && m_boneRootRef.parent)
				{
					// Shifting the reference root by the foot's height above its parent minus the
					// gap puts the foot, which lies under that root, at parent height plus m_gap.
					float ty = m_boneRootRef.parent.position.y;
					float fy = m_boneFoot.position.y;
					// For example, with the parent at 0, the foot at 0.1, a gap of 0.02 and the
					// root at 1.0, the new height is 1.0 - 0.08 = 0.92.
					float ly = (m_boneRootRef.position.y - (fy - ty - m_gap));
					// Both roots take the new height and keep their x and z.
					m_boneRoot.position = new Vector3(m_boneRoot.position.x, ly, m_boneRoot.position.z);
					m_boneRootRef.position = new Vector3(m_boneRootRef.position.x, ly, m_boneRootRef.position.z);
				}
				// The request is dropped even when bones are missing, so FitStand has to be called
				// again.
				m_needFitStand = false;
			}
		}

		private void LateUpdate()
		{
			// Fitting runs first, so a rebuild in the same frame sees the grounded root.
			FittingStand();
			BuildAvatar();
		}

		private Coroutine m_fitStandAndBuildCoroutine;
		private void StartFitStandAndBuildCoroutine()
		{
			// Restarting cancels any pending run, keeping at most one end-of-frame pass queued.
			if (m_fitStandAndBuildCoroutine != null)
			{
				StopCoroutine(m_fitStandAndBuildCoroutine);
				m_fitStandAndBuildCoroutine = null;
			}
			m_fitStandAndBuildCoroutine = StartCoroutine(EndFrameDoFittingStandAndBuildAvatar());
		}
		private IEnumerator EndFrameDoFittingStandAndBuildAvatar()
		{
			// Does LateUpdate's work after the frame's rendering has finished.
			yield return new WaitForEndOfFrame();
			FittingStand();
			BuildAvatar();
			m_fitStandAndBuildCoroutine = null;
		}

		/// <summary>
		/// Copies local position, scale and rotation from each "Ref" bone onto the same-named bone,
		/// root included; unmatched bones keep their pose, and with several matches the last wins.
		/// </summary>
		private void SetBoneToTPose()
		{
			if (AvatarRoot == null || AvatarRootRef == null)
			{
				return;
			}
			Transform[] avatarBonesArray = AvatarRoot.GetComponentsInChildren<Transform>();
			Transform[] avatarRefBonesArray = AvatarRootRef.GetComponentsInChildren<Transform>();

			foreach (Transform bone in avatarBonesArray)
			{
				string refBoneName = bone.name + "Ref";
				foreach (Transform refBone in avatarRefBonesArray)
				{
					if (refBoneName.Equals(refBone.name))
					{
						bone.localPosition = refBone.localPosition;
						bone.localScale = refBone.localScale;
						bone.localEulerAngles = refBone.localEulerAngles;
					}
				}
			}
		}

		/// <summary>
		/// 获得当前实例的字符串表示形式（以 JSON 格式表示）。
		/// </summary>
		public override string ToString()
		{
			// Keys here are enum names, unlike the numeric keys of GenerateAvatarData; before Init
			// it falls back to the default description.
			if (m_entityDic != null)
			{
				JSONObject jsonData = new JSONObject();
				foreach (DIYPartType type in m_entityDic.Keys)
				{
					jsonData[type.ToString()] = m_entityDic[type].GetData();
				}
				return jsonData.ToString();
			}
			else
			{
				return base.ToString();
			}
		}

		public void PrintData()
		{
			// Falls back to the per-entity JSON when GenerateAvatarData returns null.
			var data = this.GenerateAvatarData();
			if (data != null)
			{
				Debug.Log(data);
			}
			else
			{
				Debug.Log(this.ToString());
			}
		}

		public void SetMaterialColor(DIYMaterialConfig config, Color32 color)
		{
			// The material setters all act on the character's game object through DIYCore and need
			// a character set.
			DIYCore.SetMaterialColor(Character.gameObject, config, color);
		}

		public void SetMaterialColor(DIYMaterialColorConfig config, Color32 litColor, Color32 shadeColor)
		{
			DIYCore.SetMaterialColor(Character.gameObject, config, litColor, shadeColor);
		}

		public void SetMaterialTexture(DIYMaterialConfig config, Texture texture)
		{
			DIYCore.SetMaterialTexture(Character.gameObject, config, texture);
		}

		#endregion
	}
}
