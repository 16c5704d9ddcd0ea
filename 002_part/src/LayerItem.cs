/*
 * One row in a layer list, with a preview, an editable name and up and down arrows. Setting
 * IsFirst, IsLast or BackGround refreshes the arrows. A background row shows a lock flag instead
 * of arrows, and the first and last rows cannot move up or down respectively. Select and UnSelect
 * change only the row's displayed sprite.
 */
using UnityEngine;
using UnityEngine.UI;

public class LayerItem : MonoBehaviour
{
    public Image preview;
    public InputField layerName;
    public GameObject up;
    public GameObject down;
    public GameObject lockFlag;

    private bool isFirst;

    public bool IsFirst
    {
        get { return isFirst; }
        set
        {
            isFirst = value;
            InternalRefresh();
        }
    }

    private bool isLast;

    public bool IsLast
    {
        get { return isLast; }
        set
        {
            isLast = value;
            InternalRefresh();
        }
    }

    private bool background = false;

    public bool BackGround
    {
        get { return background; }
        set
        {
            background = value;
            preview.gameObject.SetActive(!value);
            layerName.enabled = !value;
            if (value)
            {
                layerName.text = Language.GetTips("Background");
            }
            InternalRefresh();
        }
    }

    private Image image;
    private Selectable selectable;

    private void Awake()
    {
        image = GetComponent<Image>();
        selectable = GetComponent<Selectable>();
    }

    private void InternalRefresh()
    {
        lockFlag.SetActive(background);
        up.SetActive(!background);
        down.SetActive(!background);
        // For example, a non-background row that is first but not last keeps its up arrow visible
        // but not clickable, while down stays clickable.
        up.GetComponent<Button>().interactable = !background && !isFirst;
        down.GetComponent<Button>().interactable = !background && !isLast;
    }

    public void Init(string name, Texture2D texture2D)
    {
        layerName.text = name;
        preview.gameObject.SetActive(true);
        preview.sprite = Sprite.Create(texture2D, new Rect(0, 0, texture2D.width, texture2D.height), Vector2.one / 2);
    }

    public void Select()
    {
        // The override shows the Selectable's selected sprite regardless of the EventSystem
        // selection, and null returns to the normal sprite.
        image.overrideSprite = selectable.spriteState.selectedSprite;
    }

    public void UnSelect()
    {
        image.overrideSprite = null;
    }
}
