using System;
using System.Globalization;
using UnityEngine;

namespace DIYAvatar
{
    /// <summary>
    /// A body-shape slider: Value, nominally 0..1, moves the bones it drives. The data is the value
    /// as text; empty data applies the default value.
    /// </summary>
    public class DIYEntityTransforms : DIYEntityBase
    {
        /// <summary>
        /// A bone and its scale at Value 0 and 1.
        /// </summary>
        [Serializable]
        public class BoneScale
        {
            public string boneName;
            public Vector3 minScale = Vector3.one;
            public Vector3 maxScale = Vector3.one;
        }

        [SerializeField] private float m_defaultValue = 0.5f;
        [SerializeField] private BoneScale[] m_bones;

        public float Value { get; private set; }

        public float DefaultValue
        {
            get => m_defaultValue;
            set => m_defaultValue = value;
        }

        public BoneScale[] Bones
        {
            get => m_bones;
            set => m_bones = value;
        }

        public override DIYPartDataType PartDataType => DIYPartDataType.Body;

        /// <summary>
        /// Bone changes go between the editor root's EntityApplyBefore and EntityApplyAfter. The
        /// reference bones (the pose the avatar is rebuilt from) and the live bones both change;
        /// then the feet are put back on the ground and the avatar rebuilt. Fails on data that is not
        /// a number.
        /// </summary>
        public override void Apply(bool immediately, Action<DIYEntityBase, bool> callback)
        {
            DIYEditorRoot root = EditorRoot;
            float value = m_defaultValue;
            if (root == null || !IsEmpty() && !float.TryParse(m_data, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                callback?.Invoke(this, false);
                return;
            }
            Value = value;
            root.EntityApplyBefore(this);
            if (m_bones != null)
            {
                foreach (BoneScale bone in m_bones)
                {
                    Vector3 scale = Vector3.Lerp(bone.minScale, bone.maxScale, Value);
                    SetScale(root.AvatarRoot, bone.boneName, scale);
                    SetScale(root.AvatarRootRef, bone.boneName + "Ref", scale);
                }
            }
            root.EntityApplyAfter(this);
            root.FitStand();
            root.RebuildAvatar();
            callback?.Invoke(this, true);
        }

        private static void SetScale(Transform root, string boneName, Vector3 scale)
        {
            Transform bone = root != null ? root.FindRecursive(boneName) : null;
            if (bone != null)
            {
                bone.localScale = scale;
            }
        }
    }
}
