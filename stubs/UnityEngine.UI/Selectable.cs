// Stand-in for UnityEngine.UI Selectable, SpriteState, Button, Toggle and InputField (Unity UI
// package, not rebuilt here): their plain state, events and the selected object.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        public enum Transition
        {
            None = 0,
            SpriteSwap = 2,
        }

        public bool interactable { get; set; } = true;
        public SpriteState spriteState { get; set; }

        /// <summary>The selected object of the event system.</summary>
        public static Selectable currentSelected { get; private set; }

        public virtual void Select()
        {
            currentSelected = this;
        }
    }

    [Serializable]
    public struct SpriteState
    {
        public Sprite highlightedSprite { get; set; }
        public Sprite selectedSprite { get; set; }
        public Sprite disabledSprite { get; set; }
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        bool isOn_;

        public ToggleEvent onValueChanged = new ToggleEvent();

        // Setting a new value raises onValueChanged with it; setting the same value does nothing.
        public bool isOn
        {
            get => isOn_;
            set
            {
                if (isOn_ == value)
                {
                    return;
                }
                isOn_ = value;
                onValueChanged.Invoke(value);
            }
        }

        public void SetIsOnWithoutNotify(bool value)
        {
            isOn_ = value;
        }
    }

    public class InputField : Selectable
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

        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

        // Setting a new text raises onValueChanged with it; setting the same text does nothing.
        public string text
        {
            get => text_;
            set
            {
                value ??= "";
                if (text_ == value)
                {
                    return;
                }
                text_ = value;
                onValueChanged.Invoke(value);
            }
        }
    }
}
