/*
 * Lets a UI image be dragged inside its parent rectangle. On pointer down the pointer is converted
 * to the parent's local space and the gap to the image's anchored position is kept in offset, so
 * during a drag the image follows the pointer while holding its grab point. IsEnabled also
 * switches the image's raycast target, which decides whether it gets pointer events.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MyDrag : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler
{
    private bool isEnabled;

    public bool IsEnabled
    {
        get
        {
            return isEnabled;
        }
        set
        {
            isEnabled = value;
            // image is assigned in Start, so IsEnabled must not be set before Start has run.
            image.raycastTarget = isEnabled;
        }
    }

    private Vector2 offset = new Vector3(0, 0, 0);
    public RectTransform parentRectTransform;
    private RectTransform imgRect;
    private Image image;

    // Start is called before the first frame update
    void Start()
    {
        image = GetComponent<Image>();
        imgRect = GetComponent<RectTransform>();
        parentRectTransform = transform.parent.GetComponent<RectTransform>();
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (this.enabled)
        {
            RectTransformUtility.ScreenPointToLocalPointInRectangle(parentRectTransform, eventData.position, eventData.pressEventCamera, out Vector2 localPoint);
            offset = imgRect.anchoredPosition - localPoint;
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (this.enabled)
        {
            RectTransformUtility.ScreenPointToLocalPointInRectangle(parentRectTransform, eventData.position, eventData.pressEventCamera, out Vector2 localPoint);
            imgRect.anchoredPosition = offset + localPoint;
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        offset = Vector2.zero;
    }
}
