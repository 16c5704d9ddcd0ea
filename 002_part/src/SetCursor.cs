using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Shows the move cursor while the pointer is over a draggable layer; enabled with the move tool,
/// and the event system skips it while it is disabled.
/// </summary>
public class SetCursor : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public Texture2D cursor;
    public Vector2 hotspot;

    public void OnPointerEnter(PointerEventData eventData)
    {
        Cursor.SetCursor(cursor, hotspot, CursorMode.Auto);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
    }

    private void OnDisable()
    {
        Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
    }
}
