/*
 * Keeps a pool of MenuTwoItem entries for the second menu, starting with the template itself, and
 * creates entries only when the pool is too small for the styles given. A shared MenuTwoItemClick
 * handler forwards each click to the clothesSelect callback from the last Init, highlights the
 * matching item and reveals the edit button.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 衣服菜单二样式
/// </summary>
public class ClothesMenuTwo : MonoBehaviour
{
    public GameObject root;
    public Button editBtn;
    public GameObject itemTemplate;
    public GridLayoutGroup layout;

    [HideInInspector]
    public List<MenuTwoItem> itemCache = new List<MenuTwoItem>();

    private Action<string, ClothesStyle> clothesSelect;
    private Action<string, ClothesStyle> onItemClick;

    private void Awake()
    {
        editBtn.gameObject.SetActive(false);
        // The lambda is kept in onItemClick so OnDestroy can remove the very same delegate.
        EventCenter.MenuTwoItemClick += onItemClick = (part, clothesStyle) =>
        {
            clothesSelect?.Invoke(part, clothesStyle);
            // An entry is selected only if its Style is the clicked ClothesStyle instance.
            itemCache.ForEach(_item => _item.Select(_item.Style == clothesStyle));
            editBtn.gameObject.SetActive(true);
        };
        itemCache.Add(itemTemplate.GetComponent<MenuTwoItem>());
    }

    private void OnDestroy()
    {
        EventCenter.MenuTwoItemClick -= onItemClick;
    }

    public async Task Init(string part, List<ClothesStyle> styles, Action<string, ClothesStyle> clothesSelect)
    {
        this.clothesSelect = clothesSelect;

        layout.gameObject.SetActive(true);

        for (int i = 0; i < styles.Count; i++)
        {
            MenuTwoItem item;
            if (i < itemCache.Count)
            {
                item = itemCache[i];
            }
            else
            {
                item = GameObject.Instantiate(itemTemplate, layout.transform).GetComponent<MenuTwoItem>();
                itemCache.Add(item);
            }

            item.gameObject.SetActive(true);
            await item.Init(part, styles[i], clothesSelect);
        }

        // For example, with five cached entries and three styles, entries 0 to 2 are reused, while
        // 3 and 4 are hidden and cleared with empty data.
        for (int i = styles.Count; i < itemCache.Count; i++)
        {
            itemCache[i].gameObject.SetActive(false);
            await itemCache[i].Init("", null, null);
        }
    }
}
