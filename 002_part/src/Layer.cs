/*
 * Wraps one editable image layer, caching its RectTransform, Image, Graphic, BeFollow, SetCursor
 * and MyDrag and exposing their values as properties. OriTexPath and OriAnchoredPosition hold the
 * starting state. Changed compares current values against that state, and Reset restores it,
 * reloading the original texture. Init runs in Awake, and the rect-based properties depend on it
 * having run first.
 */
using UnityEngine;
using UnityEngine.UI;

public class Layer : MonoBehaviour
{
    private string oriTexPath;

    public string OriTexPath
    {
        get { return oriTexPath; }
        set { oriTexPath = value; }
    }

    private string texPath;

    public string TexPath
    {
        get { return texPath; }
        set { texPath = value; }
    }

    /// <summary>
    /// Rotation is kept here rather than read back from the transform, so EulerAngle returns
    /// exactly what was set. For example, it gives -90 rather than the 270 a quaternion would give.
    /// </summary>
    private Vector3 eulerAngle = Vector3.zero;

    private Follow follow;
    public Follow Follow
    {
        get { return follow; }
        set { follow = value; }
    }

    private BeFollow beFollow;
    public BeFollow BeFollow
    {
        get { return beFollow; }
    }

    private Image image;
    public Image Image
    {
        get { return image; }
    }

    private MyDrag myDrag;
    public MyDrag MyDrag
    {
        get { return myDrag; }
    }

    private SetCursor setCursor;
    public SetCursor SetCursor
    {
        get { return setCursor; }
    }

    public Sprite Sprite
    {
        get { return image?.sprite; }
        set
        {
            if (image)
            {
                image.sprite = value;
            }
        }
    }

    public Vector3 EulerAngle
    {
        get { return eulerAngle; }
        set
        {
            eulerAngle = value;
            transform.localRotation = Quaternion.Euler(eulerAngle);
        }
    }

    private Vector2 oriAnchoredPosition;
    private RectTransform rectTransform;

    public Vector2 AnchoredPosition
    {
        get { return rectTransform.anchoredPosition; }
        set { rectTransform.anchoredPosition = value; }
    }

    public Vector2 OriAnchoredPosition
    {
        get { return oriAnchoredPosition; }
        set { oriAnchoredPosition = value; }
    }

    public Vector2 Position
    {
        get { return rectTransform.localPosition; }
        set { rectTransform.localPosition = value; }
    }

    public Vector3 Scale
    {
        get { return rectTransform.localScale; }
        set { rectTransform.localScale = value; }
    }

    public Vector2 SizeDelta
    {
        get { return rectTransform.sizeDelta; }
        set { rectTransform.sizeDelta = value; }
    }

    private Graphic graphic;
    public Color Color
    {
        get { return graphic.color; }
        set { graphic.color = value; }
    }

    /// <summary>
    /// 图层改动
    /// </summary>
    public bool Changed
    {
        get
        {
            // Rotation, texture path and sprite identity are not compared. A layer counts as
            // unchanged when it sits at its original anchored position with scale one and white
            // colour, and its size equals its sprite texture, for example 256 by 128 for a 256 by
            // 128 texture.
            return AnchoredPosition != oriAnchoredPosition
                   || Scale != Vector3.one
                   || SizeDelta != new Vector2(image.sprite.texture.width, image.sprite.texture.height)
                   || Color != Color.white;
        }
    }

    private void Awake()
    {
        Init();
    }

    public void Init()
    {
        rectTransform = GetComponent<RectTransform>();
        image = GetComponent<Image>();
        beFollow = GetComponent<BeFollow>();
        // follow comes from the BeFollow link and stays null when there is no BeFollow.
        follow = beFollow?.follow;
        graphic = GetComponent<Graphic>();
        setCursor = GetComponent<SetCursor>();
        myDrag = GetComponent<MyDrag>();
    }

    public void Reset()
    {
        EulerAngle = Vector3.zero;
        AnchoredPosition = OriAnchoredPosition;
        Scale = Vector3.one;
        Color = Color.white;

        TexPath = OriTexPath;
        var texture2D = ResourcesLoader.Instance.LoadTexture2D(OriTexPath);
        // The pivot Vector2.one / 2 is (0.5, 0.5), the centre of the texture.
        Sprite = Sprite.Create(texture2D, new Rect(0, 0, texture2D.width, texture2D.height), Vector2.one / 2);
        // The size is the texture's, which Changed counts as unchanged.
        SizeDelta = new Vector2(texture2D.width, texture2D.height);

        // Switching editing off relies on the SetCursor and MyDrag components that Init cached.
        SetCursor.enabled = false;
        MyDrag.IsEnabled = false;
    }
}
