/*
 * Forwards each pointer-down on its object to the EventCenter.PassClick subscribers; the click
 * handler does nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;
public class PointClick : MonoBehaviour, IPointerClickHandler,IPointerDownHandler
{
    public void OnPointerClick(PointerEventData eventData)
    {
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (EventCenter.PassClick != null)
        {
            EventCenter.PassClick(eventData);
        }
    }
}
