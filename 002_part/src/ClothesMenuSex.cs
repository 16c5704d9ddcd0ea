/*
 * Shows a male/female chooser under the second menu when a clicked style has both male and female
 * clothes, and remembers the clicked part and style for the two toggle handlers. Choosing a sex
 * stores it in Common.Instance.Sex, raises MenuSexItemClick and awaits the model build for that
 * sex's current version.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 菜单二子菜单 选择性别
/// </summary>
public class ClothesMenuSex : MonoBehaviour
{
    public GameObject root;
    public Toggle male;
    public Toggle female;

    private string part;
    private ClothesStyle style;

    private void Awake()
    {
        // Subscribed in Awake and removed in OnDestroy, so a destroyed chooser receives no further
        // clicks.
        EventCenter.MenuTwoItemClick += OnStyleClick;
    }

    private void OnDestroy()
    {
        EventCenter.MenuTwoItemClick -= OnStyleClick;
    }

    private void OnStyleClick(string part, ClothesStyle clothesStyle)
    {
        this.part = part;
        style = clothesStyle;
        if (style.maleClothes != null && style.femaleClothes != null)
        {
            root.SetActive(true);
            // Setting the toggles without notification mirrors the stored sex without calling
            // OnSelectMale or OnSelectFemale.
            male.SetIsOnWithoutNotify(Common.Instance.Sex == Sex.Male);
            female.SetIsOnWithoutNotify(Common.Instance.Sex == Sex.Female);
        }
        else
        {
            root.SetActive(false);
        }
    }

    public async void OnSelectMale(Toggle toggle)
    {
        // Only a toggle that is now on acts; a change to off is ignored.
        if (toggle.isOn)
        {
            Common.Instance.Sex = Sex.Male;
            EventCenter.MenuSexItemClick(part, style.maleClothes.CurrentSelectVersion.ResourceName, style.maleClothes);
            await EventCenter.GenerateModelWithSexAsync(part, style.maleClothes.CurrentSelectVersion.ResourceName, style.maleClothes);
        }
    }

    public async void OnSelectFemale(Toggle toggle)
    {
        if (toggle.isOn)
        {
            Common.Instance.Sex = Sex.Female;
            EventCenter.MenuSexItemClick(part, style.femaleClothes.CurrentSelectVersion.ResourceName, style.femaleClothes);
            await EventCenter.GenerateModelWithSexAsync(part, style.femaleClothes.CurrentSelectVersion.ResourceName, style.femaleClothes);
        }
    }
}
