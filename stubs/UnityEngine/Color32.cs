// Stand-in for UnityEngine.Color32 (Unity engine API, not rebuilt here): the members this project calls, with Unity's formulas.
using System.Globalization;

namespace UnityEngine
{
    public struct Color32
    {
        public byte r;
        public byte g;
        public byte b;
        public byte a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static implicit operator Color32(Color c)
        {
            return new Color32(
                (byte)Mathf.Round(Mathf.Clamp01(c.r) * 255F),
                (byte)Mathf.Round(Mathf.Clamp01(c.g) * 255F),
                (byte)Mathf.Round(Mathf.Clamp01(c.b) * 255F),
                (byte)Mathf.Round(Mathf.Clamp01(c.a) * 255F));
        }

        public static implicit operator Color(Color32 c)
        {
            return new Color(c.r / 255F, c.g / 255F, c.b / 255F, c.a / 255F);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture.NumberFormat, "RGBA({0}, {1}, {2}, {3})", r, g, b, a);
        }
    }
}
