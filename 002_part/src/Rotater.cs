/*
 * Turns the parent panel about Z while this handle is dragged. Pointer down saves the panel's
 * local Euler angles and the pointer's local position in the caculater rect. Each drag measures
 * the signed angle from that saved pointer vector to the current one and applies it on top of the
 * saved angles. The result goes to ScaleAndRotateAssist, which stores it on the layer and shows it
 * in the rotate picker. Ending the drag makes the assist re-follow its target.
 */
using UnityEngine;
using UnityEngine.EventSystems;


public class Rotater : MonoBehaviour,IPointerDownHandler, IEventSystemHandler, IDragHandler, IEndDragHandler, IPointerEnterHandler, IPointerExitHandler
{
    public GameObject virtualCursur;

    private ScaleAndRotateAssist assist;
    private RectTransform panelRectTransform;
    private RectTransform caculateRectTransform;

    private Vector2 originalLocalPointerPosition;
    float offsetToOriginal = 0;
    Vector3 originalEulerAngles;

    private void Awake()
    {
        virtualCursur.SetActive(false);
        assist = transform.parent.GetComponent<ScaleAndRotateAssist>();
        caculateRectTransform = assist.caculater.GetComponent<RectTransform>();
        panelRectTransform = transform.parent.GetComponent<RectTransform>();
    }

    // 按下：记录原来世界空间下的指向以及度数
    public void OnPointerDown(PointerEventData data)
    {
        originalEulerAngles = panelRectTransform.localRotation.eulerAngles;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(caculateRectTransform, data.position, data.pressEventCamera, out originalLocalPointerPosition);
    }

    //拖拽：当前世界空间下的指向和原始世界空间下的指向的夹角 = 物体旋转度数的增量
    public void OnDrag(PointerEventData data)
    {
        if (panelRectTransform == null)
            return;
        Vector2 localPointerPosition;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(caculateRectTransform, data.position, data.pressEventCamera, out localPointerPosition);
        // Swapping the arguments and measuring about back gives the angle from the original vector
        // to the current one about forward, the same axis AngleAxis uses, so the panel turns with
        // the pointer; starting at (100, 0) and dragging to (0, 100) gives 90.
        offsetToOriginal = Vector3.SignedAngle(localPointerPosition, originalLocalPointerPosition, Vector3.back);
        // eulerAngles returns a negative angle as 360 plus it, so -90 becomes (0, 0, 270);
        // Quaternion.Euler makes that sum the same turn as subtracting 90.
        Vector3 rotationOffset = originalEulerAngles + Quaternion.AngleAxis(offsetToOriginal, Vector3.forward).eulerAngles;
        panelRectTransform.localRotation = Quaternion.Euler(rotationOffset);
        assist.SetRectTransform(panelRectTransform.localRotation);
    }

    public void OnEndDrag(PointerEventData data)
    {
        assist.FollowTarget();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        virtualCursur.SetActive(true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        virtualCursur.SetActive(false);
    }
}
