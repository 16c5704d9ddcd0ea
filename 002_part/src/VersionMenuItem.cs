/*
 * One entry in a version list for a clothes style, showing the version name, a check mark, and a
 * red point for versions whose asset bundles are not yet downloaded. SetData binds it to one index
 * of the style's parallel VersionNames and Versions lists, and ReSet clears it.
 */
using TMPro;

using UnityEngine;
using UnityEngine.UI;

public class VersionMenuItem : MonoBehaviour
{
    public GameObject checkMark;
    public TextMeshProUGUI label;
    public GameObject redPoint;
    public Image imageBg;
    public Image imageBgSelect;
    public Sprite bg;
    public Sprite bgSelect;
    public Sprite roundBg;
    public Sprite roundBgSelect;

    private bool check;
    public bool Check
    {
        get { return check; }
        set
        {
            check = value;
            checkMark.SetActive(check);
        }
    }

    private ClothesInfo clothesInfo;
    public ClothesInfo ClothesInfo
    {
        get { return clothesInfo; }
    }

    /// <summary>
    /// 是否已下载
    /// </summary>
    private bool isDownLoad = true;
    public bool IsDownLoad
    {
        get
        {
            // A false result is rechecked on every read so a finished download is noticed; once
            // true, it is cached.
            if (!isDownLoad)
            {
                isDownLoad = Utils.DependenceAssetBundleIsDownLoad(clothesInfo.ResourceName);
            }
            return isDownLoad;
        }
    }

    public void SetData(Style style, int index, bool isLast = false)
    {
        label.text = style.VersionNames[index];
        clothesInfo = style.Versions[index];
        isDownLoad = Utils.DependenceAssetBundleIsDownLoad(style.Versions[index].ResourceName);
        // The selected version is loaded right after the menu shows it, so it gets no red point.
        redPoint.SetActive(!isDownLoad && index != style.CurrentSelectVersionIndex);
        // The last entry uses the rounded backgrounds.
        imageBg.sprite = isLast ? roundBg : bg;
        imageBgSelect.sprite = isLast ? roundBgSelect : bgSelect;
    }

    public void ReSet()
    {
        clothesInfo = null;
        label.text = "";
        // With isDownLoad true, the IsDownLoad getter returns without reading the now null
        // clothesInfo.
        isDownLoad = true;
        redPoint.SetActive(false);
        imageBg.sprite = bg;
        imageBgSelect.sprite = bgSelect;
    }
}
