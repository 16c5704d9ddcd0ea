/*
 * Lets a UI handle be dragged inside a width-by-height area. Its anchored position is clamped to
 * 0..width-1 and 0..height-1, and the position is reported through getPos on every drag and on
 * setShowColor.
 */
using UnityEngine;
using UnityEngine.EventSystems; //事件系统
using UnityEngine.UI;
public class ColorCircle : MonoBehaviour, IDragHandler
{
    public int width = 256; //最后image的宽高均为256
    public int height = 256;
    private RectTransform rt;

    // Start is called before the first frame update
    void Start()
    {
        rt = GetComponent<RectTransform>();
    }

    // Update is called once per frame
    void Update()
    {

    }

     //当拖拽UI时
    public void OnDrag(PointerEventData eventData)
    {

        //在一个Rect区域内把屏幕坐标转换为世界坐标,返回一个bool值
        //参数1：需要转换的目标Rect ，参数2：UI定位的屏幕坐标，参数3：渲染相机，意思是渲染一个UI的相机，如果是Overlay模式则为null
        // 参数4：返回世界坐标
        Vector3 worldPoint;

        if (RectTransformUtility.ScreenPointToWorldPointInRectangle(rt, eventData.position, eventData.pressEventCamera, out worldPoint))
        {
            rt.position = worldPoint;
        }
        // Clamping runs after the move, so a drag past an edge leaves the handle on that edge;
        // e.g. x = 300 with width 256 becomes 255.
        if (rt.anchoredPosition.x <= 0)
            rt.anchoredPosition = new Vector2(0, rt.anchoredPosition.y);
        if (rt.anchoredPosition.y <= 0)
            rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, 0);
        if (rt.anchoredPosition.x >= width - 1)
            rt.anchoredPosition = new Vector2(width - 1, rt.anchoredPosition.y);
        if (rt.anchoredPosition.y >= height - 1)
            rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, height - 1);
        // getPos is raised without a null check, so a subscriber must be attached before the first
        // drag or setShowColor call.
        getPos(rt.anchoredPosition);
    }

    public delegate void RetureTextuePosition(Vector2 pos);

    // 创建事件实例
    public event RetureTextuePosition getPos;

    public void setShowColor()
    {
        getPos(rt.anchoredPosition);
    }
}
