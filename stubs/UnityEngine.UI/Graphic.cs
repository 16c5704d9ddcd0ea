// Stand-in for UnityEngine.UI Graphic, MaskableGraphic, Image, RawImage and Text (Unity UI package,
// not rebuilt here): their plain state; nothing is drawn. Text measures its width plainly from the
// font size.
using System;
using System.Text;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        static Texture2D whiteTexture;

        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;

        // What a graphic shows when it has no texture of its own, as in Unity: plain white.
        protected static Texture2D s_WhiteTexture
        {
            get
            {
                if (whiteTexture == null)
                {
                    whiteTexture = new Texture2D(4, 4);
                    for (int y = 0; y < 4; y++)
                    {
                        for (int x = 0; x < 4; x++)
                        {
                            whiteTexture.SetPixel(x, y, Color.white);
                        }
                    }
                    whiteTexture.Apply();
                }
                return whiteTexture;
            }
        }

        public virtual Texture mainTexture => s_WhiteTexture;
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        // The canvas's default reference pixels per unit, against which a sprite's own is scaled.
        const float ReferencePixelsPerUnit = 100f;

        Sprite overrideSprite_;

        public Sprite sprite { get; set; }

        // A sprite shown in place of sprite while set; reading it gives the sprite shown.
        public Sprite overrideSprite
        {
            get => overrideSprite_ != null ? overrideSprite_ : sprite;
            set => overrideSprite_ = value;
        }

        public override Texture mainTexture => overrideSprite != null ? overrideSprite.texture : s_WhiteTexture;

        // Sizes the rect to the shown sprite's pixel size; nothing happens without a sprite.
        public void SetNativeSize()
        {
            var shown = overrideSprite;
            if (shown == null)
            {
                return;
            }
            float scale = ReferencePixelsPerUnit / shown.pixelsPerUnit;
            var rt = rectTransform;
            rt.anchorMax = rt.anchorMin;
            rt.sizeDelta = new Vector2(shown.rect.width * scale, shown.rect.height * scale);
        }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }

        public override Texture mainTexture => texture != null ? texture : s_WhiteTexture;
    }

    public class Text : MaskableGraphic
    {
        string text_ = "";

        public string text
        {
            get => text_;
            set => text_ = value ?? "";
        }

        public int fontSize { get; set; } = 14;

        // The width of the widest line: a wide (CJK, fullwidth) character counts fontSize, any other
        // printing character half of it.
        public float preferredWidth
        {
            get
            {
                float widest = 0f;
                float line = 0f;
                foreach (Rune rune in text_.EnumerateRunes())
                {
                    if (rune.Value == '\n')
                    {
                        widest = Math.Max(widest, line);
                        line = 0f;
                    }
                    else if (!Rune.IsControl(rune))
                    {
                        line += IsWide(rune.Value) ? fontSize : fontSize * 0.5f;
                    }
                }
                return Math.Max(widest, line);
            }
        }

        static bool IsWide(int c)
        {
            return (c >= 0x1100 && c <= 0x115F)     // Hangul Jamo
                || (c >= 0x2E80 && c <= 0xA4CF)     // CJK radicals, punctuation, kana, ideographs, Yi
                || (c >= 0xAC00 && c <= 0xD7A3)     // Hangul syllables
                || (c >= 0xF900 && c <= 0xFAFF)     // CJK compatibility ideographs
                || (c >= 0xFE30 && c <= 0xFE4F)     // CJK compatibility forms
                || (c >= 0xFF00 && c <= 0xFF60)     // fullwidth forms
                || (c >= 0xFFE0 && c <= 0xFFE6)     // fullwidth signs
                || (c >= 0x20000 && c <= 0x3FFFD);  // CJK ideograph extensions
        }
    }
}
