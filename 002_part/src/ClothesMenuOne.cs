/*
 * Drives the first clothes menu, whose up, mid and down toggles each fill menuTwo with the styles
 * of one Tag. A toggle change is switched back off and handed to partSelect along with an async
 * continuation. That continuation filters allStyles, rebuilds menuTwo, raises MenuTwoItemClick for
 * the part's first style and awaits the model build. Within this class, toggle states are
 * otherwise set only by SimulationToggleChanged and UnselectedAll, which raise no toggle events.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using TMPro;

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 菜单一 上衣 裤子
/// </summary>
public class ClothesMenuOne : MonoBehaviour
{
    public Toggle up;
    public Toggle mid;
    public Toggle down;

    public ClothesMenuTwo menuTwo;
    private List<ClothesStyle> allStyles;

    /// <summary>
    /// 每次选择衣服类型修改成功的回调
    /// </summary>
    private Action<string, ClothesStyle> clothesSelect;
    private Action<Toggle, Action> partSelect;

    /// <summary>
    /// Fills menuTwo with the styles of the given part (UP by default) without raising a click.
    /// Enum.GetName turns Tag.UP into the part string "UP" that every part comparison here uses.
    /// </summary>
    public async Task Init(List<ClothesStyle> allStyles, Action<Toggle, Action> partSelect, Action<string, ClothesStyle> clothesSelect, Tag tag = Tag.UP)
    {
        this.allStyles = allStyles;

        this.partSelect = partSelect;
        this.clothesSelect = clothesSelect;

        await menuTwo.Init(Enum.GetName(typeof(Tag), tag), allStyles.FindAll(style => style.Default.Tag == tag), clothesSelect);
    }

    public void OnToggleChanged(Toggle tog)
    {
        // The toggle is unchecked without notification, and partSelect receives the continuation
        // that actually switches the part.
        tog.SetIsOnWithoutNotify(false);
        partSelect(tog, async () =>
        {
            List<ClothesStyle> styles;
            if (tog == up)
            {
                styles = allStyles.FindAll(style => style.Default.Tag == Tag.UP);
                await menuTwo.Init(Enum.GetName(typeof(Tag), Tag.UP), styles, clothesSelect);
                // The part's first style becomes the selection, so the filtered list needs at
                // least one entry. The raised click reaches subscribers such as ClothesMenuTwo,
                // which highlights the item and calls clothesSelect.
                EventCenter.MenuTwoItemClick(Enum.GetName(typeof(Tag), Tag.UP), styles[0]);
                await EventCenter.GenerateModelAsync(Enum.GetName(typeof(Tag), Tag.UP), styles[0]);
            }
            else if (tog == mid)
            {
                styles = allStyles.FindAll(style => style.Default.Tag == Tag.MID);
                await menuTwo.Init(Enum.GetName(typeof(Tag), Tag.MID), styles, clothesSelect);
                EventCenter.MenuTwoItemClick(Enum.GetName(typeof(Tag), Tag.MID), styles[0]);
                await EventCenter.GenerateModelAsync(Enum.GetName(typeof(Tag), Tag.MID), styles[0]);
            }
            else if (tog == down)
            {
                styles = allStyles.FindAll(style => style.Default.Tag == Tag.DOWN);
                await menuTwo.Init(Enum.GetName(typeof(Tag), Tag.DOWN), styles, clothesSelect);
                EventCenter.MenuTwoItemClick(Enum.GetName(typeof(Tag), Tag.DOWN), styles[0]);
                await EventCenter.GenerateModelAsync(Enum.GetName(typeof(Tag), Tag.DOWN), styles[0]);
            }
        });
    }

    public void SimulationToggleChanged(string part)
    {
        // Compares against the Tag names, and an unknown part leaves every toggle as it is.
        // SetIsOnWithoutNotify keeps OnToggleChanged from running.
        if (part == Enum.GetName(typeof(Tag), Tag.UP))
        {
            up.SetIsOnWithoutNotify(true);
            return;
        }
        if (part == Enum.GetName(typeof(Tag), Tag.MID))
        {
            mid.SetIsOnWithoutNotify(true);
            return;
        }
        if (part == Enum.GetName(typeof(Tag), Tag.DOWN))
        {
            down.SetIsOnWithoutNotify(true);
            return;
        }
    }

    public void UnselectedAll()
    {
        up.SetIsOnWithoutNotify(false);
        mid.SetIsOnWithoutNotify(false);
        down.SetIsOnWithoutNotify(false);
    }
}
