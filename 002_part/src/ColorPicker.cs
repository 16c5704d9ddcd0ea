using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Picks a colour: the hue from a pointer on the HueRing, saturation and value from the ColorCircle's
/// marker in its square (x saturation, y value).
/// </summary>
public class ColorPicker : MonoBehaviour, IPointerDownHandler, IDragHandler
{
    public GameObject root;
    public Toggle toggle;
    public HueRing hueRing;
    public ColorCircle colorCircle;

    public delegate void ValueChanged(Color color);
    public ValueChanged OnValueChanged;

    private float hue;
    private Vector2 saturationValue = Vector2.one;

    private void Awake()
    {
        colorCircle.getPos += OnMarkerMoved;
    }

    private void OnDestroy()
    {
        colorCircle.getPos -= OnMarkerMoved;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        PickHue(eventData);
    }

    public void OnDrag(PointerEventData eventData)
    {
        PickHue(eventData);
    }

    /// <summary>
    /// On the ring, the hue is the angle counter-clockwise from the right, as HueRing paints it.
    /// </summary>
    private void PickHue(PointerEventData eventData)
    {
        var ringRect = hueRing.GetComponent<RectTransform>();
        Vector2 local;
        if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(ringRect, eventData.position, eventData.pressEventCamera, out local))
        {
            return;
        }
        var vec = local - ringRect.rect.center;
        float radius = new Vector2(vec.x * 2 / ringRect.rect.width, vec.y * 2 / ringRect.rect.height).magnitude;
        if (radius < 1 - hueRing.RINGLEN || radius > 1)
        {
            return;
        }
        hue = Mathf.Repeat(Mathf.Atan2(vec.y, vec.x) * Mathf.Rad2Deg, 360) / 360;
        Raise();
    }

    private void OnMarkerMoved(Vector2 pos)
    {
        saturationValue = new Vector2(pos.x / (colorCircle.width - 1), pos.y / (colorCircle.height - 1));
        Raise();
    }

    private void Raise()
    {
        OnValueChanged?.Invoke(Color.HSVToRGB(hue, saturationValue.x, saturationValue.y));
    }

    /// <summary>
    /// Places the marker on the colour without showing the picker or raising OnValueChanged.
    /// </summary>
    public void SetColor(Color color)
    {
        float s, v;
        Color.RGBToHSV(color, out hue, out s, out v);
        saturationValue = new Vector2(s, v);
        colorCircle.GetComponent<RectTransform>().anchoredPosition = new Vector2(s * (colorCircle.width - 1), v * (colorCircle.height - 1));
    }
}
