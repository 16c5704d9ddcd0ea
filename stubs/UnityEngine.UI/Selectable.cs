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
        ToggleGroup group_;

        public ToggleEvent onValueChanged = new ToggleEvent();

        public ToggleGroup group
        {
            get => group_;
            set
            {
                group_?.toggles.Remove(this);
                group_ = value;
                group_?.toggles.Add(this);
            }
        }

        // Setting a new value raises onValueChanged with it; setting the same value does nothing.
        public bool isOn
        {
            get => isOn_;
            set => Set(value, true);
        }

        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        // In an active group, turning on turns the others off first, and the last one on stays on.
        void Set(bool value, bool notify)
        {
            if (isOn_ == value)
            {
                return;
            }
            isOn_ = value;
            if (group_ != null && group_.isActiveAndEnabled && isActiveAndEnabled && (isOn_ || !group_.allowSwitchOff && !group_.toggles.Exists(t => t.isOn_)))
            {
                isOn_ = true;
                foreach (var other in group_.toggles.ToArray())
                {
                    if (other != this)
                    {
                        other.Set(false, notify);
                    }
                }
            }
            if (notify)
            {
                onValueChanged.Invoke(isOn_);
            }
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        [NonSerialized] internal readonly System.Collections.Generic.List<Toggle> toggles = new System.Collections.Generic.List<Toggle>();

        public bool allowSwitchOff { get; set; }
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
