using System;
using UnityEngine;

namespace DIYAvatar
{
    /// <summary>
    /// One editable slot of the avatar under the editor root, keyed by its part type. SetData only
    /// stores the data; Apply puts it on the character.
    /// </summary>
    public abstract class DIYEntityBase : MonoBehaviour
    {
        [SerializeField] private DIYPartType m_partType;

        public DIYPartType PartType
        {
            get => m_partType;
            set => m_partType = value;
        }

        /// <summary>
        /// Section of the avatar data this entity is saved in.
        /// </summary>
        public abstract DIYPartDataType PartDataType { get; }

        /// <summary>
        /// Only enabled entities are exported and hold assets.
        /// </summary>
        public bool Enabled => enabled;

        /// <summary>
        /// The stored data; "" when empty.
        /// </summary>
        protected string m_data = "";

        public virtual void SetData(string data)
        {
            m_data = data ?? "";
        }

        public virtual string GetData()
        {
            return m_data;
        }

        public virtual bool IsEmpty()
        {
            return m_data == "";
        }

        /// <summary>
        /// Empties the data and applies it, which puts the default back.
        /// </summary>
        public virtual void ClearPart()
        {
            SetData("");
            Apply(true, null);
        }

        /// <summary>
        /// immediately is true for a single edit (a change, a preset, a default colour) and false
        /// inside a batch pass. The callback runs exactly once, now or later, even when there is
        /// nothing to do.
        /// </summary>
        public abstract void Apply(bool immediately, Action<DIYEntityBase, bool> callback);

        /// <summary>
        /// The editor root above this entity, active or not; null when there is none.
        /// </summary>
        protected DIYEditorRoot EditorRoot
        {
            get
            {
                DIYEditorRoot[] roots = GetComponentsInParent<DIYEditorRoot>(true);
                return roots.Length > 0 ? roots[0] : null;
            }
        }
    }
}
