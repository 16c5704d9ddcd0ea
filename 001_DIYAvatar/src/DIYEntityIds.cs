using System;
using System.Collections.Generic;
using UnityEngine;

namespace DIYAvatar
{
    /// <summary>
    /// A part of the character (hair, top ...) loaded from its asset id. When empty it falls back
    /// to its default, unless one of its check parts holds something. The body and the editor root
    /// are built by the manager, so their slots only keep their ids.
    /// </summary>
    public class DIYEntityIds : DIYEntityRes
    {
        private readonly HashSet<DIYPartType> m_effectParts = new HashSet<DIYPartType>();
        private readonly HashSet<DIYPartType> m_checkParts = new HashSet<DIYPartType>();
        // Set while the part is put on or cleared: the character's mutex handling calls back into
        // the entities, and a call back into this one is left out.
        private bool m_changing;
        private int m_applyCount;

        /// <summary>
        /// Effect parts are the parts this item excludes; they are applied again when it goes.
        /// </summary>
        public void AddEffectPartType(DIYPartType partType)
        {
            m_effectParts.Add(partType);
        }

        public void RemoveEffectPartType(DIYPartType partType)
        {
            m_effectParts.Remove(partType);
        }

        /// <summary>
        /// Check parts are the parts whose presence keeps this entity's default off.
        /// </summary>
        public void AddCheckPartType(DIYPartType partType)
        {
            m_checkParts.Add(partType);
        }

        public void RemoveCheckPartType(DIYPartType partType)
        {
            m_checkParts.Remove(partType);
        }

        /// <summary>
        /// Drops the chosen item: the default comes back unless a check part holds something.
        /// </summary>
        public override void ClearPart()
        {
            if (m_changing)
            {
                return;
            }
            SetData("");
            Apply(true, null);
        }

        /// <summary>
        /// Loads the chosen id (or the default) and puts it on; with nothing to show the part is
        /// cleared. Fails, keeping what is on, when the id cannot be loaded. A later Apply wins over
        /// one still loading. Both kinds of call run the same way.
        /// </summary>
        public override void Apply(bool immediately, Action<DIYEntityBase, bool> callback)
        {
            DIYEditorRoot root = EditorRoot;
            if (m_changing || root == null || PartType == DIYPartType.Body || PartType == DIYPartType.Editor)
            {
                callback?.Invoke(this, root != null);
                return;
            }
            bool useDefault = IsEmpty() && HasDefault && !IsSuppressed(root);
            string id = GetLocalId(useDefault ? GetDefaultData() : GetData());
            int count = ++m_applyCount;
            if (id == "")
            {
                Change(root, null, false);
                callback?.Invoke(this, true);
                return;
            }
            // The manager puts the head on before the entities first apply: the entity takes that
            // one (same id) rather than loading and putting it on again.
            DIYAssetPrefab putOn = count == 1 ? GetStaticAsset(root, id) : null;
            if (putOn != null)
            {
                putOn.Retain();
                m_asset = putOn;
                if (useDefault)
                {
                    SetData("");
                }
                callback?.Invoke(this, true);
                return;
            }
            DIYAssetBundleManager.Instance.LoadAssetData(id, (DIYAssetBase asset) =>
            {
                if (this == null || count != m_applyCount)
                {
                    callback?.Invoke(this, this != null);
                    return;
                }
                DIYAssetPrefab prefab = asset as DIYAssetPrefab;
                if (prefab != null)
                {
                    Change(EditorRoot, prefab, useDefault);
                }
                callback?.Invoke(this, prefab != null);
            });
        }

        /// <summary>
        /// The root's asset of this part type with the id (the static assets are the manager's
        /// editor, body and head), or null.
        /// </summary>
        private DIYAssetPrefab GetStaticAsset(DIYEditorRoot root, string id)
        {
            List<DIYAssetBase> assets = new List<DIYAssetBase>();
            root.GetAllAssets(ref assets);
            return assets.Find(asset => asset.AssetsData.ID == id && asset.AssetsData.Info.PartType == PartType) as DIYAssetPrefab;
        }

        private bool IsSuppressed(DIYEditorRoot root)
        {
            foreach (DIYPartType part in m_checkParts)
            {
                DIYEntityRes entity = root.GetEntity(part) as DIYEntityRes;
                if (entity != null && entity.GetAsset() != null)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Puts the prefab on (null: clears the part), retaining it and releasing what it replaces.
        /// Parts the old item excluded and the new one does not get their defaults back; parts the
        /// new item excludes let go of what they hold.
        /// </summary>
        private void Change(DIYEditorRoot root, DIYAssetPrefab prefab, bool isDefault)
        {
            m_changing = true;
            try
            {
                List<DIYPartType> excluded = new List<DIYPartType>(m_effectParts);
                DIYAssetBase old = m_asset;
                if (prefab != null)
                {
                    prefab.Retain();
                    m_asset = prefab;
                    root.UpdateCharacterPart(prefab);
                    if (isDefault)
                    {
                        // The default shows, but nothing is chosen.
                        SetData("");
                    }
                }
                else
                {
                    m_asset = null;
                    root.ClearCharacterPart(PartType);
                    // What is cleared excludes nothing any more.
                    foreach (DIYPartType part in excluded)
                    {
                        root.RemoveDefaultCheck(part, PartType);
                    }
                    m_effectParts.Clear();
                }
                if (old != null)
                {
                    old.Release();
                }
                foreach (DIYPartType part in excluded)
                {
                    DIYEntityBase entity = root.GetEntity(part);
                    if (!m_effectParts.Contains(part) && entity != null && entity.IsEmpty())
                    {
                        entity.Apply(true, null);
                    }
                }
                foreach (DIYPartType part in new List<DIYPartType>(m_effectParts))
                {
                    DIYEntityRes entity = root.GetEntity(part) as DIYEntityRes;
                    if (entity != null && entity.GetAsset() != null)
                    {
                        entity.ClearPart();
                    }
                }
            }
            finally
            {
                m_changing = false;
            }
        }
    }
}
