using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A scale handle of ScaleAndRotateAssist: dragging it resizes the layer.
/// </summary>
public class Scaler : MonoBehaviour, IPointerDownHandler, IDragHandler, IEndDragHandler
{
    public void OnPointerDown(PointerEventData eventData)
    {
        throw new NotImplementedException("[3/8]");
    }

    public void OnDrag(PointerEventData eventData)
    {
        throw new NotImplementedException("[3/8]");
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        throw new NotImplementedException("[3/8]");
    }
}
