using System;
using UnityEngine;

namespace DIYAvatar
{
    /// <summary>
    /// A part of the character (hair, top ...) loaded from its asset id. When empty it falls back
    /// to its default, unless one of its check parts holds something.
    /// </summary>
    public class DIYEntityIds : DIYEntityRes
    {
        /// <summary>
        /// Effect parts are the parts this item excludes; they are applied again when it goes.
        /// </summary>
        public void AddEffectPartType(DIYPartType partType)
        {
            throw new NotImplementedException("[7/8]");
        }

        public void RemoveEffectPartType(DIYPartType partType)
        {
            throw new NotImplementedException("[7/8]");
        }

        /// <summary>
        /// Check parts are the parts whose presence keeps this entity's default off.
        /// </summary>
        public void AddCheckPartType(DIYPartType partType)
        {
            throw new NotImplementedException("[7/8]");
        }

        public void RemoveCheckPartType(DIYPartType partType)
        {
            throw new NotImplementedException("[7/8]");
        }

        public override void ClearPart()
        {
            throw new NotImplementedException("[7/8]");
        }

        public override void Apply(bool immediately, Action<DIYEntityBase, bool> callback)
        {
            throw new NotImplementedException("[7/8]");
        }
    }
}
