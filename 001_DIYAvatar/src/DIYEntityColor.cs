using System;
using System.Globalization;
using UnityEngine;

namespace DIYAvatar
{
    /// <summary>
    /// A lit and a shade colour, set on the materials its configs name. The data is
    /// "RRGGBBAA,RRGGBBAA" (lit, shade); empty data applies the default colours.
    /// </summary>
    public class DIYEntityColor : DIYEntityBase
    {
        [SerializeField] private DIYMaterialColorConfig[] m_colorConfigs;

        [SerializeField] private DIYColorGroup m_defaultColor = new DIYColorGroup
        {
            litColor = new Color32(255, 255, 255, 255),
            shadeColor = new Color32(255, 255, 255, 255),
        };

        public DIYMaterialColorConfig[] ColorConfigs
        {
            get => m_colorConfigs;
            set => m_colorConfigs = value;
        }

        public DIYColorGroup DefaultColor
        {
            get => m_defaultColor;
            set => m_defaultColor = value;
        }

        public override DIYPartDataType PartDataType => DIYPartDataType.Color;

        /// <summary>
        /// Only stores the colours; Apply sets them.
        /// </summary>
        public void SetColor(Color32 litColor, Color32 shadeColor)
        {
            m_data = ToHex(litColor) + "," + ToHex(shadeColor);
        }

        /// <summary>
        /// Fails when the data is not two colours or there is no character to colour.
        /// </summary>
        public override void Apply(bool immediately, Action<DIYEntityBase, bool> callback)
        {
            DIYEditorRoot root = EditorRoot;
            Color32 lit = m_defaultColor.litColor;
            Color32 shade = m_defaultColor.shadeColor;
            string[] colors = m_data.Split(',');
            bool ok = root != null && root.Character != null
                && (IsEmpty() || colors.Length == 2 && TryParse(colors[0], out lit) && TryParse(colors[1], out shade));
            if (ok && m_colorConfigs != null)
            {
                foreach (DIYMaterialColorConfig config in m_colorConfigs)
                {
                    root.SetMaterialColor(config, lit, shade);
                }
            }
            callback?.Invoke(this, ok);
        }

        private static string ToHex(Color32 c)
        {
            return c.r.ToString("X2") + c.g.ToString("X2") + c.b.ToString("X2") + c.a.ToString("X2");
        }

        private static bool TryParse(string hex, out Color32 color)
        {
            uint value = 0;
            bool ok = hex.Length == 8 && uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value);
            color = ok ? new Color32((byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value) : new Color32();
            return ok;
        }
    }
}
