using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 版本菜单: one VersionMenuItem per version of the chosen style; a click loads that version.
/// </summary>
public class ClothesVersionMenu : MonoBehaviour
{
    public GameObject root;
    public GameObject layout;
    public VersionMenuItem itemTemplate;
    /// <summary>
    /// Local x that TweenLeft slides the menu to.
    /// </summary>
    public float leftX = -300f;

    private readonly List<VersionMenuItem> itemCache = new List<VersionMenuItem>();
    private string part;
    private Style style;
    private Tweener moveTween;

    private void Awake()
    {
        EventCenter.MenuTwoItemClick += OnStyleClick;
        EventCenter.MenuSexItemClick += OnSexClick;
        // The template is the first cached item, as in ClothesMenuTwo.
        AddItem(itemTemplate);
    }

    private void OnDestroy()
    {
        EventCenter.MenuTwoItemClick -= OnStyleClick;
        EventCenter.MenuSexItemClick -= OnSexClick;
    }

    private void AddItem(VersionMenuItem item)
    {
        itemCache.Add(item);
        item.GetComponent<Button>().onClick.AddListener(() => OnVersionClick(item));
    }

    private void OnStyleClick(string part, ClothesStyle clothesStyle)
    {
        Show(part, clothesStyle.Default);
    }

    private void OnSexClick(string part, string clothes, Style style)
    {
        Show(part, style);
    }

    /// <summary>
    /// Fills one item per version and checks the selected one; extra cached items are cleared and
    /// hidden.
    /// </summary>
    private void Show(string part, Style style)
    {
        this.part = part;
        this.style = style;
        int count = style.Versions.Count;
        for (int i = 0; i < count; i++)
        {
            if (i >= itemCache.Count)
            {
                AddItem(Instantiate(itemTemplate, layout.transform));
            }
            var item = itemCache[i];
            item.gameObject.SetActive(true);
            item.SetData(style, i, i == count - 1);
            item.Check = i == style.CurrentSelectVersionIndex;
        }
        for (int i = count; i < itemCache.Count; i++)
        {
            itemCache[i].ReSet();
            itemCache[i].Check = false;
            itemCache[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Selects the version, tells the other menus through MenuSexItemClick, then loads it; the same
    /// version again loads nothing.
    /// </summary>
    private async void OnVersionClick(VersionMenuItem item)
    {
        style.CurrentSelectVersionIndex = itemCache.IndexOf(item);
        EventCenter.MenuSexItemClick(part, style.CurrentSelectVersion.ResourceName, style);
        await EventCenter.GenerateModelWithVersionAsync(part, style.CurrentSelectVersion.ResourceName, style);
    }

    /// <summary>
    /// Slides the menu out for edit mode; built once and replayed both ways.
    /// </summary>
    public Tweener TweenLeft()
    {
        if (moveTween == null)
        {
            moveTween = root.transform.DOLocalMoveX(leftX, 0.5f).SetAutoKill(false).Pause();
        }
        return moveTween;
    }
}
