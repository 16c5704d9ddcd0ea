// Stand-in for TextMesh Pro (TMPro, Unity package, not rebuilt here): TMP_Text, TextMeshProUGUI and
// TMP_InputField with their plain state and events; nothing is drawn.
using System;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        string text_ = "";

        public virtual string text
        {
            get => text_;
            set => text_ = value ?? "";
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_InputField : Selectable
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        string text_ = "";

        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

        // Setting a new text raises onValueChanged with it; setting the same text does nothing.
        public string text
        {
            get => text_;
            set => SetText(value, true);
        }

        public void SetTextWithoutNotify(string input) => SetText(input, false);

        void SetText(string value, bool sendCallback)
        {
            value ??= "";
            if (text_ == value)
            {
                return;
            }
            text_ = value;
            if (sendCallback)
            {
                onValueChanged.Invoke(value);
            }
        }
    }
}
