using System;
using UnityEngine;

namespace DIYAvatar
{
    /// <summary>
    /// A lit and a shade colour, set on the materials its configs name.
    /// </summary>
    public class DIYEntityColor : DIYEntityBase
    {
        [SerializeField] private DIYMaterialColorConfig[] m_colorConfigs;

        public DIYMaterialColorConfig[] ColorConfigs
        {
            get => m_colorConfigs;
            set => m_colorConfigs = value;
        }

        public override DIYPartDataType PartDataType => DIYPartDataType.Color;

        /// <summary>
        /// Only stores the colours; Apply sets them.
        /// </summary>
        public void SetColor(Color32 litColor, Color32 shadeColor)
        {
            throw new NotImplementedException("[8/8]");
        }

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

        public override void Apply(bool immediately, Action<DIYEntityBase, bool> callback)
        {
            throw new NotImplementedException("[8/8]");
        }
    }
}
