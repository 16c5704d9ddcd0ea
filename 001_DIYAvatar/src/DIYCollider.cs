using System;
using System.Collections.Generic;
using UnityEngine;

namespace DIYAvatar
{
    /// <summary>
    /// Names the body bones that carry each spring-bone collider group.
    /// </summary>
    public class DIYCollider : MonoBehaviour
    {
        [Serializable]
        public class ColliderGroup
        {
            public DIYColliderGroupType type;
            public string[] transformNames;
        }

        [SerializeField] private ColliderGroup[] m_groups;

        public ColliderGroup[] Groups
        {
            get => m_groups;
            set => m_groups = value;
        }

        /// <summary>
        /// Never null; empty when no group has this type.
        /// </summary>
        public IEnumerable<string> GetGroupTransformNames(DIYColliderGroupType type)
        {
            List<string> names = new List<string>();
            if (m_groups != null)
            {
                foreach (ColliderGroup group in m_groups)
                {
                    if (group.type == type && group.transformNames != null)
                    {
                        names.AddRange(group.transformNames);
                    }
                }
            }
            return names;
        }
    }
}
