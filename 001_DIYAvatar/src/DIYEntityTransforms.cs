using System;
using UnityEngine;

namespace DIYAvatar
{
    /// <summary>
    /// A body-shape slider: Value, nominally 0..1, moves the bones it drives.
    /// </summary>
    public class DIYEntityTransforms : DIYEntityBase
    {
        public float Value { get; private set; }

        public override DIYPartDataType PartDataType => DIYPartDataType.Body;

        public override void SetData(string data)
        {
            throw new NotImplementedException("[8/8]");
        }

        public override string GetData()
        {
            throw new NotImplementedException("[8/8]");
        }

        public override bool IsEmpty()
        {
            throw new NotImplementedException("[8/8]");
        }

        public override void ClearPart()
        {
            throw new NotImplementedException("[8/8]");
        }

        /// <summary>
        /// Bone changes go between the editor root's EntityApplyBefore and EntityApplyAfter.
        /// </summary>
        public override void Apply(bool immediately, Action<DIYEntityBase, bool> callback)
        {
            throw new NotImplementedException("[8/8]");
        }
    }
}
