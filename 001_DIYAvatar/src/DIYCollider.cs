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
            throw new NotImplementedException("[7/8]");
        }
    }
}
