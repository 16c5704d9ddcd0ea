/*
 * Turns left clicks into a serialized UnityEvent and, in SpriteSwap mode, swaps the target Image
 * between the highlighted sprite on hover and the disabled sprite on exit.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System;

public class MyButton : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler {
    public Image target;
    public SpriteState m_SpriteState;

    [SerializeField]
    private Selectable.Transition m_Transition = Selectable.Transition.SpriteSwap;
    [Serializable]
    public class ButtonClickedEvent : UnityEvent { }

    [SerializeField]
    private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

    public virtual void OnPointerClick(PointerEventData eventData) {
        // Right and middle clicks return early, so only the left button fires the listeners.
        if (eventData.button != PointerEventData.InputButton.Left)
            return;

        m_OnClick.Invoke();
    }

    public virtual void OnPointerEnter(PointerEventData eventData) {
        // The entered object's nearest MyButton must be this one, so pointers over a nested
        // MyButton leave this sprite alone.
        if (eventData != null && eventData.pointerEnter != null && eventData.pointerEnter.GetComponentInParent<MyButton>() == this && m_Transition == Selectable.Transition.SpriteSwap) {
            target.sprite = m_SpriteState.highlightedSprite;
            // The image is resized to the new sprite's pixel size, so differently sized sprites
            // aren't stretched.
            target.SetNativeSize();
        }
    }
    public virtual void OnPointerExit(PointerEventData eventData) {
        if (eventData != null && eventData.pointerEnter != null && eventData.pointerEnter.GetComponentInParent<MyButton>() == this && m_Transition == Selectable.Transition.SpriteSwap) {
            // The disabled sprite serves as the resting look after the pointer leaves.
            target.sprite = m_SpriteState.disabledSprite;
            target.SetNativeSize();
        }
    }
}
