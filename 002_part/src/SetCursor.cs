using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Shows the move cursor while the pointer is over a draggable layer; enabled with the move tool.
/// </summary>
public class SetCursor : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public Texture2D cursor;
    public Vector2 hotspot;

    public void OnPointerEnter(PointerEventData eventData)
    {
        throw new NotImplementedException("[3/8]");
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        throw new NotImplementedException("[3/8]");
    }

    private void OnDisable()
    {
        throw new NotImplementedException("[3/8]");
    }
}
