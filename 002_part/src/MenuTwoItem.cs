/*
 * A menu entry for one clothes style. Init stores the part and style, loads the style's icon
 * through Addressables and shows the style name, and Select toggles the highlight marker and the
 * name color. A click reports the part and style through EventCenter and then awaits the model
 * generation registered there.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

public class MenuTwoItem : MonoBehaviour
{
    public Image icon;
    public Text clothesName;
    public GameObject selected;
    public Color selectColor = new Color(0.98f, 1, 0);

    private Action<string, ClothesStyle> styleSelect;
    private string part;
    private ClothesStyle clothesStyle;
    private AsyncOperationHandle<Sprite> iconHandle;

    public string Part => part;
    public ClothesStyle Style => clothesStyle;

    // Start is called before the first frame update
    void Start()
    {

    }

    public async Task Init(string part, ClothesStyle clothesStyle, Action<string, ClothesStyle> styleSelect)
    {
        this.part = part;
        this.clothesStyle = clothesStyle;
        this.styleSelect = styleSelect;

        // With a null style only the fields change, and the icon and name keep their previous
        // values.
        if (clothesStyle != null)
        {
            // The icon is loaded with the default version's Icon key; the one it replaces is
            // released once it shows.
            AsyncOperationHandle<Sprite> handle = Addressables.LoadAssetAsync<Sprite>(clothesStyle.Default.Icon);
            icon.sprite = await handle.Task;
            if (iconHandle.IsValid())
                Addressables.Release(iconHandle);
            iconHandle = handle;
            clothesName.text = clothesStyle.StyleName;
        }
    }

    public void Select(bool isSelect)
    {
        selected.SetActive(isSelect);
        clothesName.color = isSelect ? selectColor : Color.white;
    }

    /// <summary>
    /// Nothing awaits this method, so the generation result is discarded.
    /// </summary>
    public async void OnClick()
	{
		EventCenter.MenuTwoItemClick(part, clothesStyle);
		await EventCenter.GenerateModelAsync.Invoke(part, clothesStyle);
	}
}
