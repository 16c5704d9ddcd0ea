using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A scale handle of ScaleAndRotateAssist: dragging it resizes the layer, the opposite side staying
/// in place. direction is the handle's side, e.g. (1, 1) the top-right corner, (-1, 0) the left edge.
/// </summary>
public class Scaler : MonoBehaviour, IPointerDownHandler, IDragHandler, IEndDragHandler
{
    public Vector2 direction = Vector2.one;

    private ScaleAndRotateAssist assist;
    private RectTransform panelRectTransform;
    private RectTransform caculateRectTransform;

    private Vector2 originalLocalPointerPosition;
    private Vector2 originalAnchoredPosition;
    private Vector2 originalSizeDelta;

    private void Awake()
    {
        assist = transform.parent.GetComponent<ScaleAndRotateAssist>();
        caculateRectTransform = assist.caculater.GetComponent<RectTransform>();
        panelRectTransform = transform.parent.GetComponent<RectTransform>();
    }

    public void OnPointerDown(PointerEventData data)
    {
        originalAnchoredPosition = panelRectTransform.anchoredPosition;
        originalSizeDelta = panelRectTransform.sizeDelta;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(caculateRectTransform, data.position, data.pressEventCamera, out originalLocalPointerPosition);
    }

    /// <summary>
    /// The pointer's move in the layer's own (rotated) space grows the side it pulls; with the ratio
    /// locked the height follows the width. The size stays above the frame's extend.
    /// </summary>
    public void OnDrag(PointerEventData data)
    {
        Vector2 localPointerPosition;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(caculateRectTransform, data.position, data.pressEventCamera, out localPointerPosition);
        // The calculator follows the layer's scale: its units are turned into the frame's.
        var delta = Vector2.Scale(Vector2.Scale(localPointerPosition - originalLocalPointerPosition, caculateRectTransform.localScale), direction);
        var size = originalSizeDelta + delta;
        if (Common.Instance.LockRatio)
        {
            size.y = (size.x - assist.extend) / Common.Instance.AspectRatioForScale + assist.extend;
        }
        size = Vector2.Max(size, Vector2.one * (assist.extend + 1));
        var moved = Vector2.Scale((size - originalSizeDelta) / 2, direction);
        var position = originalAnchoredPosition + (Vector2)(panelRectTransform.localRotation * moved);
        assist.SetRectTransform(position, size);
        assist.CaculateAssist();
    }

    public void OnEndDrag(PointerEventData data)
    {
        assist.FollowTarget();
    }
}
