/*
 * Runs the clothing editor's main screen. Awake fixes the culture, and Start then initializes
 * Addressables and the language tables, loads every clothes style, splits the styles into cartoon
 * and western lists, builds the menus and shows the first cartoon upper-body style. The ACTIONTYPE
 * property switches the screen between preview and edit mode. Actions that leave the current edit
 * state (picking another part, going back, importing, quitting) first open the save dialog and ask
 * before overwriting an archive of the same name. They go on only after a save succeeds or the
 * user declines to save. Start subscribes the event handlers and OnDestroy removes them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using DG.Tweening;
using Microsoft.Win32;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;
using UnityGLTF;

public class UIManager : MonoBehaviour
{
    public ClothesMenuOne menuOne;
    public ClothesMenuTwo menuTwo;
    public ClothesMenuSex menuSex;
    public ClothesVersionMenu menuVersion;
    public ClothesEditMenu editMenu;
    public ModelGenerater modelGenerater;

    public Button btnBackToPreview;
    public Button btnSave;
    public Button btnExportPng;

    public Toggle tog_cartoon;
    public Toggle tog_western;

    public ModelPreview modelPreview;

    public TextMeshProUGUI version;
    public Text clothesName;

    public List<GameObject> winToolbtns;

    public UserInfo userinfo;

    /// <summary>
    /// The setter also pushes the value into editMenu.currentStyle. Assign through this property
    /// rather than the backing field, or the edit menu keeps the old style.
    /// </summary>
    public ClothesStyle CurrentStyle
    {
        set
        {
            currentStyle = value;
            editMenu.currentStyle = currentStyle;
        }
        get { return currentStyle; }
    }

    private ClothesStyle currentStyle;
    /// <summary>
    /// Static flag that WantsToQuit checks. Once the user has settled the save dialog it is
    /// cleared, so the next Application.Quit call passes through instead of being cancelled again.
    /// </summary>
    private static bool AskBeforeQuit = true;

    /// <summary>
    /// The style-type toggle whose list is committed. It is updated from
    /// currentClickStyleTypeToggle only when PartSelect actually switches the menu.
    /// </summary>
    private Toggle lastClickStyleTypeToggle;
    /// <summary>
    /// The style-type toggle clicked most recently, which may still be pending because no part has
    /// been chosen after the click.
    /// </summary>
    private Toggle currentClickStyleTypeToggle;

    private void Awake()
    {
        // Uses en-US for the main thread and as the default for new threads, so number and text
        // formatting does not depend on the machine's locale.
        CultureInfo newCulture = new CultureInfo("en-US");
        CultureInfo.DefaultThreadCurrentCulture = newCulture;
        CultureInfo.DefaultThreadCurrentUICulture = newCulture;
        System.Threading.Thread.CurrentThread.CurrentCulture = newCulture;
        System.Threading.Thread.CurrentThread.CurrentUICulture = newCulture;

        //*先禁用后启用，否则屏幕按键动画会重置
        winToolbtns.ForEach(go => go.SetActive(false));
        winToolbtns.ForEach(go => go.SetActive(true));

        // Puts the edit menu into preview mode before Start begins its asynchronous loading.
        editMenu.EnterPreviewMode();
    }

    private async void Start()
    {
        // Shows the "t:" prefix when the test setting is on and "ver:" otherwise.
        version.text = (ConfigSetting.GetOrCreateSettings().Test ? "t:" : "ver:") + Application.version;

        Debug.Log("v:" + Application.version);

        // Setting the value through the property disables the save, export and back buttons and
        // shows the clothes name label.
        ACTIONTYPE = ActionType.Preview;
        Application.wantsToQuit += WantsToQuit;
        EventCenter.Save += editMenu.SaveToXML;
        EventCenter.ReInit += ReInit;
        // Must be set before InitializeAsync so that catalog locations are rewritten from the
        // first load.
        Addressables.InternalIdTransformFunc = DownLoadPathTransform.MyCustomTransform;
        await Addressables.InitializeAsync().Task;

        await Language.Init();

        // The styles must be loaded before the cartoon and western lists and the menus can be
        // built from them.
        Common.Instance.ClothesStyles = await LoaderManager.Instance.CollectionStyleClothesesInfo();

        Common.Instance.CartoonClothesStyles = Common.Instance.ClothesStyles.FindAll(style => style.Default.StyleType == StyleType.Cartoon);
        Common.Instance.WesternClothesStyles = Common.Instance.ClothesStyles.FindAll(style => style.Default.StyleType == StyleType.Western);

        await InitMenu(Common.Instance.CartoonClothesStyles);

        menuOne.up.SetIsOnWithoutNotify(true);

        EventCenter.MenuSexItemClick += CurrentSelectClothesInfo;

        tog_cartoon.SetIsOnWithoutNotify(true);

        tog_cartoon.Select();

        // Needs at least one cartoon UP style, or indexing [0] on the empty result throws.
        CurrentStyle = Common.Instance.ClothesStyles.FindAll(style => style.Default.Tag == Tag.UP && style.Default.StyleType == StyleType.Cartoon)[0];

        // The menu item is marked first, and then the model for the same part and style is
        // generated.
        EventCenter.MenuTwoItemClick(Tag.UP.ToString(), CurrentStyle);

        await EventCenter.GenerateModelAsync(Tag.UP.ToString(), CurrentStyle);

    }

    /// <summary>
    /// Reloads all styles, for example after a catalog update, and tries to reselect what was shown
    /// before. Returns true on success. Any exception is logged as a warning and gives false.
    /// </summary>
    private async Task<bool> ReInit()
    {
        try
        {
            // The identifying fields are copied before the reload because the reload replaces the
            // style objects and CurrentStyle would then be stale.
            int id = CurrentStyle.Default.CurrentSelectVersion.ID;
            var styleType = CurrentStyle.Default.CurrentSelectVersion.StyleType;
            var tag = CurrentStyle.Default.CurrentSelectVersion.Tag;
            var sameStyle = CurrentStyle.Default.CurrentSelectVersion.SameStyle;

            Common.Instance.ClothesStyles = await LoaderManager.Instance.CollectionStyleClothesesInfo();

            Common.Instance.CartoonClothesStyles = Common.Instance.ClothesStyles.FindAll(style => style.Default.StyleType == StyleType.Cartoon);
            Common.Instance.WesternClothesStyles = Common.Instance.ClothesStyles.FindAll(style => style.Default.StyleType == StyleType.Western);

            // Rebuilds the menu for the same style type, opened on the previous part.
            if (CurrentStyle.Default.StyleType == StyleType.Cartoon)
                await InitMenu(Common.Instance.CartoonClothesStyles, tag);
            else
                await InitMenu(Common.Instance.WesternClothesStyles, tag);


            // The old style is matched by type, part and SameStyle. If no match is found, the
            // first style of the same type and part is used and the choice is flagged as removed.
            CurrentStyle = Common.Instance.ClothesStyles.Find(style => style.Default.StyleType == styleType && style.Default.Tag == tag && style.Default.SameStyle == sameStyle);

            bool isRemoved = false;

            if (CurrentStyle == null)
            {
                isRemoved = true;
                // Throws if no style of that type and part remains. The catch below then returns
                // false.
                CurrentStyle = Common.Instance.ClothesStyles.FindAll(style => style.Default.StyleType == styleType && style.Default.Tag == tag)[0];
            }
            else
                isRemoved = false;

            // For example, with IDs [11, 12, 15] and an old ID of 12, index 1 is reselected. If
            // the old ID was 13, IndexOf gives -1, so the last version (Versions.Count - 1) is
            // chosen and the removal tip is shown.
            var versionIds = CurrentStyle.Default.IDs.ToList();
            var index = versionIds.IndexOf(id);
            CurrentStyle.Default.CurrentSelectVersionIndex = index >= 0 ? index : CurrentStyle.Default.Versions.Count - 1;
            Debug.Log($"ClothesRemoved TEST:{isRemoved}{index < 0}");
            isRemoved = isRemoved || index < 0;

            if (isRemoved)
                UIPopBase<UITips>.Instance.Show(Language.GetTips("CurrentlySelectedRemoved"));

            EventCenter.MenuTwoItemClick(tag.ToString(), CurrentStyle);

            await EventCenter.GenerateModelAsync(tag.ToString(), CurrentStyle);

            return true;
        }
        catch (Exception e)
        {
            LogSDK.Log.warning($"Found Error When ReInit {e.Message}{Environment.NewLine}{e.StackTrace}", false, Common.Instance.extMsg);
        }
        return false;
    }

    private void OnDestroy()
    {
        // Removes the same handlers Start added, so the static events no longer call into this
        // destroyed object.
        Application.wantsToQuit -= WantsToQuit;

        EventCenter.Save -= editMenu.SaveToXML;
        EventCenter.ReInit -= ReInit;
        EventCenter.MenuSexItemClick -= CurrentSelectClothesInfo;
    }

    /// <summary>
    /// The part and clothes callbacks are handed to menuOne. The tag picks the part the menu opens
    /// on.
    /// </summary>
    public async Task InitMenu(List<ClothesStyle> clothesStyles, Tag tag = Tag.UP)
    {
        await menuOne.Init(clothesStyles, PartSelect, ClotheSelect, tag);
    }
    /// <summary>
    /// Only the two style-type toggles are handled. Any other toggle is ignored.
    /// </summary>
    public async void OnStyleBtnClick(Toggle toggle)
    {
        if (toggle == tog_cartoon)
        {
            await OnCartoonStyleType(toggle);
        }
        else if (toggle == tog_western)
        {
            await OnWesternStyleType(toggle);
        }
    }


    /// <summary>
    /// Clicking the committed style toggle again just keeps it on. Otherwise the toggle is shown as
    /// off until a part is chosen, because PartSelect is what commits the new type and turns the
    /// toggle pair on or off.
    /// </summary>
    private async Task OnCartoonStyleType(Toggle toggle)
    {
        currentClickStyleTypeToggle = toggle;
        if (lastClickStyleTypeToggle == toggle)
        {
            toggle.SetIsOnWithoutNotify(true);
            return;
        }

        toggle.SetIsOnWithoutNotify(false);
        await InitMenu(Common.Instance.CartoonClothesStyles);
        menuOne.UnselectedAll();
        // The part toggle that matches the edit menu's part is turned on with notification, unlike
        // the SetIsOnWithoutNotify calls, so its listeners run.
        if (editMenu.part == Tag.UP.ToString())
            menuOne.up.isOn = true;

        if (editMenu.part == Tag.MID.ToString())
            menuOne.mid.isOn = true;

        if (editMenu.part == Tag.DOWN.ToString())
            menuOne.down.isOn = true;

    }

    /// <summary>
    /// Same flow as the cartoon handler, but the menu is built from the western style list.
    /// </summary>
    private async Task OnWesternStyleType(Toggle toggle)
    {
        currentClickStyleTypeToggle = toggle;
        if (lastClickStyleTypeToggle == toggle)
        {
            toggle.SetIsOnWithoutNotify(true);
            return;
        }

        toggle.SetIsOnWithoutNotify(false);
        await InitMenu(Common.Instance.WesternClothesStyles);
        menuOne.UnselectedAll();
        if (editMenu.part == Tag.UP.ToString())
            menuOne.up.isOn = true;

        if (editMenu.part == Tag.MID.ToString())
            menuOne.mid.isOn = true;

        if (editMenu.part == Tag.DOWN.ToString())
            menuOne.down.isOn = true;
    }

    /// <summary>
    /// Handles a part toggle from menuOne. In preview mode the menu switches at once. In edit mode
    /// the save dialog comes first: Save checks for an existing archive, No switches without
    /// saving, and closing the dialog clears the part selection.
    /// </summary>
    private void PartSelect(Toggle toggle, Action InitMenuTwo)
    {
        // Rebuilds menu two for the part and resets the edit functions. It then commits any
        // pending style-type click.
        Action MenuAction = () =>
        {
            menuOne.UnselectedAll();

            toggle.SetIsOnWithoutNotify(true);

            InitMenuTwo();
            editMenu.ResetFunctionsToggle();

            // Only the item whose Style is the very same object as CurrentStyle is marked. An
            // equal copy, such as one from a reload, would not match.
            menuTwo.itemCache.ForEach(_item => _item.Select(ReferenceEquals(_item.Style, CurrentStyle)));

            if (lastClickStyleTypeToggle != currentClickStyleTypeToggle)
            {
                //update style type
                lastClickStyleTypeToggle = currentClickStyleTypeToggle;
                if (lastClickStyleTypeToggle == tog_cartoon)
                {
                    tog_cartoon.SetIsOnWithoutNotify(true);
                    tog_western.SetIsOnWithoutNotify(false);
                }
                else if (lastClickStyleTypeToggle == tog_western)
                {
                    tog_cartoon.SetIsOnWithoutNotify(false);
                    tog_western.SetIsOnWithoutNotify(true);
                }

            }
        };
        Action<string> SaveAction = (xmlName) =>
        {
            // If saving fails, the dialog stays up and the menu choice waits.
            if (!editMenu.SaveToXML(xmlName))
                return;
            MenuAction();
            UIPopBase<UISaveXMLPanel>.Instance.Close();
        };
        Action<string> OverrideAction = (xmlName) =>
        {
            // The archive path is ExportArchivePath/<name>.xml, so the name "coat" is checked as
            // coat.xml in that folder.
            if (File.Exists(Path.Combine(Common.ExportArchivePath, xmlName + ".xml")))
            {
                UIPopBase<UIPopPanel>.Instance.Show(b =>
                {
                    if (b)
                        SaveAction(xmlName);
                }, null, Language.GetTips("SameNameResource"), popType: PopType.SaveCancel);

            }
            else
            {
                SaveAction(xmlName);
            }
        };

        if (ACTIONTYPE == ActionType.Edit)
        {
            UIPopBase<UISaveXMLPanel>.Instance.Show((b, xmlName) =>
            {
                if (b)
                {
                    OverrideAction(xmlName);
                }
                else
                {
                    MenuAction();
                }
            }, () =>
            {
                menuOne.UnselectedAll();
            }, PopType.SaveCancelNo);
        }
        else
            MenuAction();

    }

    /// <summary>
    /// Also writes Common.ACTIONTYPE, which ClotheSelect reads to pick the camera. Save, export and
    /// back work only in Edit mode, and the clothes name label shows only in Preview mode.
    /// </summary>
    ActionType ACTIONTYPE
    {
        set
        {
            actionType = value;
            Common.ACTIONTYPE = value;
            btnSave.interactable = actionType == ActionType.Edit;
            btnExportPng.interactable = actionType == ActionType.Edit;
            btnBackToPreview.interactable = actionType == ActionType.Edit;
            clothesName.gameObject.SetActive(actionType == ActionType.Preview);
        }
        get
        {
            return actionType;
        }
    }

    ActionType actionType;

    /// <summary>
    /// Callback from the menus when a clothes item is picked. It updates the edit menu's part and
    /// clothes, CurrentStyle and the name label, and aims the camera at the current version.
    /// </summary>
    void ClotheSelect(string part, ClothesStyle clothesStyle)
    {
        editMenu.ResetFunctionsToggle();

        editMenu.part = part;
        CurrentStyle = clothesStyle;

        editMenu.clothes = CurrentStyle.Default.CurrentSelectVersion.ResourceName;
        clothesName.text = CurrentStyle.Default.CurrentSelectVersion.DirectoryForGLB;

        LogSDK.Log.log($"select default clothes: {clothesStyle.Default.CurrentSelectVersion.ResourceName}", false, Common.Instance.extMsg);

        // Uses the preview camera setup in preview mode and the edit setup otherwise. The
        // screenshot camera is then adjusted to the same version.
        if (Common.ACTIONTYPE == ActionType.Preview)
        {
            VirtualCamera.Instance.ShowVirtualCamera(clothesStyle.Default.CurrentSelectVersion.VCPreview, true);
        }
        else
        {
            VirtualCamera.Instance.ShowVirtualCamera(clothesStyle.Default.CurrentSelectVersion.VCEdit, true);
        }

        VirtualCameraForScreenshot.Instance.AdjustCamera(clothesStyle.Default.CurrentSelectVersion);
    }

    /// <summary>
    /// Hooked into Application.wantsToQuit, where returning false cancels the quit. In edit mode
    /// the quit is cancelled and the save dialog opens. A successful save or a No answer clears
    /// AskBeforeQuit and calls Quit again, and this handler then lets that call through.
    /// </summary>
    bool WantsToQuit()
    {

        if (AskBeforeQuit)
        {
            if (actionType == ActionType.Edit)
            {
                UIPopBase<UISaveXMLPanel>.Instance.Show((b, xmlName) =>
                {
                    Action<string> SaveAction = null;

                    if (b)
                    {
                        SaveAction = (a) =>
                        {
                            if (editMenu.SaveToXML(a))
                            {
                                // The flag is cleared before Quit, so that the re-entered
                                // WantsToQuit returns true.
                                AskBeforeQuit = false;
                                Application.Quit();
                                UIPopBase<UISaveXMLPanel>.Instance.Close();
                            }
                        };
                        if (File.Exists(Path.Combine(Common.ExportArchivePath, xmlName + ".xml")))
                        {
                            UIPopBase<UIPopPanel>.Instance.Show(c =>
                            {
                                if (c)
                                    SaveAction(xmlName);
                            }, null, Language.GetTips("SameNameResource"), popType: PopType.SaveCancel);

                        }
                        else
                        {
                            SaveAction(xmlName);
                        }
                    }
                    else
                    {
                        AskBeforeQuit = false;
                        Application.Quit();
                    }
                }, null, PopType.SaveCancelNo);
                // The quit stays cancelled while the dialog is open. The dialog callbacks decide
                // whether it is issued again.
                return false;
            }
            else
                return true;
        }
        else
            return true;
    }

    public async void OnEdit()
    {
        await PrepareIntoEdit();
    }

    /// <summary>
    /// If the catalog was updated, the styles are reloaded and the screen stays in preview mode
    /// without entering edit. Otherwise edit mode starts directly.
    /// </summary>
    private async Task PrepareIntoEdit()
    {
        if (await Utils.CheckAndUpdateCatalog())
        {
            await ReInit();
        }
        else
        {
            await EnterEdit();
        }
    }

    /// <summary>
    /// Hides the selection menus, slides in the version menu, and switches the model view and
    /// cameras to the edit setup. ACTIONTYPE is set last, after the edit menu has finished entering
    /// edit mode, so the edit buttons turn on only then.
    /// </summary>
    private async Task EnterEdit()
    {
        menuOne.up.SetIsOnWithoutNotify(false);
        menuOne.mid.SetIsOnWithoutNotify(false);
        menuOne.down.SetIsOnWithoutNotify(false);

        tog_cartoon.gameObject.SetActive(false);
        tog_western.gameObject.SetActive(false);
        menuOne.gameObject.SetActive(false);

        menuTwo.root.SetActive(false);
        menuSex.root.SetActive(false);

        menuVersion.TweenLeft().PlayForward();

        modelPreview.EnterEdit();

        VirtualCamera.Instance.ShowVirtualCamera(CurrentStyle.Default.CurrentSelectVersion.VCEdit, true);
        VirtualCameraForScreenshot.Instance.AdjustCamera(CurrentStyle.Default.CurrentSelectVersion);

        await editMenu.EnterEditMode();

        modelGenerater.OnEditModel();

        ACTIONTYPE = ActionType.Edit;
    }


    /// <summary>
    /// Restores the preview layout and resets the selection to the first cartoon UP style, the same
    /// way Start does.
    /// </summary>
    private async Task EnterPreview()
    {
        tog_cartoon.gameObject.SetActive(true);
        tog_western.gameObject.SetActive(true);
        menuOne.gameObject.SetActive(true);

        menuTwo.root.SetActive(true);
        // The sex menu is shown only for double styles. This reads CurrentStyle before it is reset
        // further down.
        menuSex.root.SetActive(CurrentStyle.IsDouble);

        menuVersion.TweenLeft().PlayBackwards();

        modelPreview.EnterPreview();
        editMenu.EnterPreviewMode();

        modelGenerater.BackFromEditModel();

        ACTIONTYPE = ActionType.Preview;

        await InitMenu(Common.Instance.CartoonClothesStyles);

        menuOne.up.SetIsOnWithoutNotify(true);
        tog_western.SetIsOnWithoutNotify(false);
        // The cartoon toggle is marked as committed so that a later click on it is treated as a
        // repeat.
        lastClickStyleTypeToggle = tog_cartoon;
        tog_cartoon.SetIsOnWithoutNotify(true);
        tog_cartoon.Select();

        CurrentStyle = Common.Instance.ClothesStyles.FindAll(style => style.Default.Tag == Tag.UP && style.Default.StyleType == StyleType.Cartoon)[0];
        EventCenter.MenuTwoItemClick(Tag.UP.ToString(), CurrentStyle);

        await EventCenter.GenerateModelAsync(Tag.UP.ToString(), CurrentStyle);

        VirtualCamera.Instance.ShowVirtualCamera(CurrentStyle.Default.CurrentSelectVersion.VCPreview, true);
        VirtualCameraForScreenshot.Instance.AdjustCamera(CurrentStyle.Default.CurrentSelectVersion);

        await Task.Yield();
    }
    /// <summary>
    /// Always shows the save dialog. Save goes through the overwrite check. No and closing the
    /// dialog both return to preview without saving.
    /// </summary>
    public async void BackToPreview()
    {
        Action<string> SaveAction = async (xmlName) =>
        {
            // If saving fails, edit mode and the dialog stay up.
            if (!editMenu.SaveToXML(xmlName))
                return;
            await EnterPreview();
            UIPopBase<UISaveXMLPanel>.Instance.Close();
        };
        Action<string> OverrideAction = (xmlName) =>
        {
            if (File.Exists(Path.Combine(Common.ExportArchivePath, xmlName + ".xml")))
            {
                UIPopBase<UIPopPanel>.Instance.Show(b =>
                {
                    if (b)
                        SaveAction(xmlName);
                }, null, Language.GetTips("SameNameResource"), popType: PopType.SaveCancel);

            }
            else
            {
                SaveAction(xmlName);
            }
        };

        UIPopBase<UISaveXMLPanel>.Instance.Show(async (b, xmlName) =>
        {
            if (b)
            {
                OverrideAction(xmlName);
            }
            else
            {
                await EnterPreview();
            }
        }, async () =>
        {
            await EnterPreview();
        }, PopType.SaveCancelNo);
        await Task.Yield();
    }

    /// <summary>
    /// Subscribed to MenuSexItemClick in Start and also called directly by ImportMemory. It updates
    /// the edit menu's part and clothes and the name label, but leaves CurrentStyle unchanged.
    /// </summary>
    public void CurrentSelectClothesInfo(string part, string clothes, Style style)
    {
        editMenu.part = part;
        editMenu.clothes = clothes;

        clothesName.text = style.CurrentSelectVersion.DirectoryForGLB;

        LogSDK.Log.log($"CurrentSelectClothesInfo: {style.CurrentSelectVersion.ResourceName}", log: false);
    }
    public void OnAppQuit()
    {
        Application.Quit();
    }
    
    /// <summary>
    /// Turns off the three pickers, then imports an archive XML. In edit mode the save dialog comes
    /// first, and it has no close callback, so closing it imports nothing.
    /// </summary>
    public async void ImportMemory()
    {
        editMenu.colorPicker.toggle.isOn = false;
        editMenu.rotatePicker.toggle.isOn = false;
        editMenu.scalePicker.toggle.isOn = false;

        Func<Task> ImportNew = async () =>
        {
            // The file browser starts in ExportRootPath/suffix/Archive. An empty string is passed
            // when that folder does not exist.
            var dataRoot = Path.Combine(Common.ExportRootPath, Common.ExportFileRootPathSufFix, Common.Archive);

            if (!Directory.Exists(dataRoot))
                dataRoot = "";
            XDocument xDoc = LoaderManager.Instance.LoadXmlManually(dataRoot);
            // A null document ends the import without changing anything.
            if (xDoc == null)
                return;
            else
            {
                editMenu.ClearSelectState();
                // Expects Root/Part and Root/Clothes elements. If either is missing, reading Value
                // throws.
                editMenu.part = xDoc.Element("Root").Element("Part").Value;
                var clothes = xDoc.Element("Root").Element("Clothes").Value;

                Style style = null;
                // Finds the first style whose male clothes, and then whose female clothes, has a
                // version with the saved ResourceName. The predicate also records the matching
                // Style. If both sides contain the name, the male clothes wins.
                ClothesStyle clothesStyle = Common.Instance.ClothesStyles.Find(_style =>
                {
                    bool is_done = false;
                    if (_style.maleClothes != null)
                    {
                        is_done = _style.maleClothes.Versions.Any(v => v.ResourceName == clothes);

                        if (is_done)
                            style = _style.maleClothes;
                    }

                    if (!is_done && _style.femaleClothes != null)
                    {
                        is_done = _style.femaleClothes.Versions.Any(v => v.ResourceName == clothes);
                        if (is_done)
                            style = _style.femaleClothes;
                    }

                    return is_done;
                });

                if (clothesStyle != null && style != null)
                {
                    Common.Instance.Sex = style.Sex;
                    var info = style.Versions.Find(v => v.ResourceName == clothes);
                    // Selects the version that carries the saved resource name.
                    clothesStyle.Default.CurrentSelectVersionIndex = style.Versions.IndexOf(info);

                    CurrentStyle = clothesStyle;

                    if (CurrentStyle.Default.CurrentSelectVersion != null)
                    {
                        CurrentSelectClothesInfo(editMenu.part, clothes, style);

                        EventCenter.MenuSexItemClick(editMenu.part, clothes, style);
                        // The model is generated from the XML before the menu is rebuilt. Edit
                        // mode is entered and the node tree restored from the same document only
                        // when generation reports success.
                        var isOk = await EventCenter.GenerateModelWithXmlAsync(editMenu.part, clothes, style);
                        if (CurrentStyle.Default.StyleType == StyleType.Cartoon)
                        {
                            await InitMenu(Common.Instance.CartoonClothesStyles);
                            // Both toggle fields are set, so a later PartSelect does not see a
                            // pending style-type change.
                            currentClickStyleTypeToggle = lastClickStyleTypeToggle = tog_cartoon;
                            tog_cartoon.SetIsOnWithoutNotify(true);
                            tog_western.SetIsOnWithoutNotify(false);
                        }
                        else
                        {
                            await InitMenu(Common.Instance.WesternClothesStyles);
                            currentClickStyleTypeToggle = lastClickStyleTypeToggle = tog_western;
                            tog_cartoon.SetIsOnWithoutNotify(false);
                            tog_western.SetIsOnWithoutNotify(true);
                        }


                        if (isOk)
                        {
                            await EnterEdit();
                            await editMenu.nodeTree.Apply(xDoc);
                        }
                    }
                    Analyser.PrintPoint(Analyser.AnalysePoint.ImportXML);

                    LogSDK.Log.log($"ImportMemory，part:{editMenu.part} clothes:{clothes} Successed", log: false, extMsg: Common.Instance.extMsg);
                }
                else
                {
                    LogSDK.Log.log($"ImportMemory，part:{editMenu.part} clothes:{clothes} Failed", log: false, extMsg: Common.Instance.extMsg);
                }
            }
        };
        // The save dialog closes whether or not saving worked, but the import runs only after a
        // successful save.
        Func<string, Task> SaveAction = async (xmlName) =>
        {
            if (editMenu.SaveToXML(xmlName))
                await ImportNew();
            UIPopBase<UISaveXMLPanel>.Instance.Close();
        };
        Func<string, Task> OverrideAction = async (xmlName) =>
        {
            if (File.Exists(Path.Combine(Common.ExportArchivePath, xmlName + ".xml")))
            {
                UIPopBase<UIPopPanel>.Instance.Show(async b =>
                {
                    if (b)
                        await SaveAction(xmlName);
                }, null, Language.GetTips("SameNameResource"), popType: PopType.SaveCancel);

            }
            else
            {
                await SaveAction(xmlName);
            }
        };

        if (ACTIONTYPE == ActionType.Edit)
        {
            UIPopBase<UISaveXMLPanel>.Instance.Show(async (b, xmlName) =>
            {
                if (b)
                {
                    await OverrideAction(xmlName);
                }
                else
                {
                    await ImportNew();
                }
            }, null, PopType.SaveCancelNo);
        }
        else
            await ImportNew();
    }

    /// <summary>
    /// When a user is logged in, this only opens the log-out confirmation. Otherwise it shows the
    /// login popup and tries the entered key.
    /// </summary>
    public void Login()
    {
        if (UserData.isLogin)
        {
            userinfo.LogOut();
            return;
        }

        Action<bool> CheckAction = async (b) =>
        {
            if (b && !string.IsNullOrEmpty(UIPopBase<UILoginPopPanel>.Instance.inputKey.text))
            {
                UIPopBase<UILoginPopPanel>.Instance.ShowLoading();
                var key = UIPopBase<UILoginPopPanel>.Instance.inputKey.text;
                var isLogin = await UserData.Instance.Login(key);
                if (isLogin)
                {
                    UIPopBase<UILoginPopPanel>.Instance.Close();
                    userinfo.Init(UserData.Instance.userName, UserData.Instance.headIconTex);
                    Analyser.PrintPoint(Analyser.AnalysePoint.Login);
                }
                else
                {
                    UIPopBase<UILoginPopPanel>.Instance.HideLoading();
                }
            }
            else
            {
                // Cancelling and confirming with an empty key both end here and show the
                // InvalidKey tip.
                UIPopBase<UILoginPopPanel>.Instance.HideLoading();
                UIPopBase<UILoginPopPanel>.Instance.tips.text = Language.GetTips("InvalidKey");
            }
        };
        UIPopBase<UILoginPopPanel>.Instance.Show(CheckAction);
    }

    /// <summary>
    /// A logged-in user gets the upload panel at once. Otherwise a prompt appears, confirming it
    /// opens the login popup, and a successful login opens the upload panel.
    /// </summary>
    public void UploadToShop()
    {
        if (!UserData.isLogin)
        {
            Action<bool> CheckAction = (b) =>
            {
                if (b)
                {
                    Action<bool> LoginAction = async (c) =>
                    {
                        if (c && !string.IsNullOrEmpty(UIPopBase<UILoginPopPanel>.Instance.inputKey.text))
                        {
                            UIPopBase<UILoginPopPanel>.Instance.ShowLoading();
                            var key = UIPopBase<UILoginPopPanel>.Instance.inputKey.text;
                            var isLogin = await UserData.Instance.Login(key);
                            if (isLogin)
                            {
                                userinfo.Init(UserData.Instance.userName, UserData.Instance.headIconTex);
                                UIPopBase<UILoginPopPanel>.Instance.Close();
                                UIPopBase<UIUploadPanel>.Instance.Show();
                            }
                            else
                            {
                                UIPopBase<UILoginPopPanel>.Instance.HideLoading();
                            }

                            // The login analytics point is recorded after every attempt with a
                            // non-empty key, whether or not the login succeeded.
                            Analyser.PrintPoint(Analyser.AnalysePoint.Login);
                        }
                        else
                        {
                            UIPopBase<UILoginPopPanel>.Instance.HideLoading();
                            UIPopBase<UILoginPopPanel>.Instance.tips.text = Language.GetTips("InvalidKey");
                        }
                    };
                    UIPopBase<UILoginPopPanel>.Instance.Show(LoginAction);
                }
            };
            UIPopBase<UIUploadPopPanel>.Instance.Show(CheckAction);
        }
        else
        {
            UIPopBase<UIUploadPanel>.Instance.Show();
        }
    }

    public async void GetFilesAsync()
    {
        await UserData.Instance.GetFilesAsync();
    }

    public async void DownLoadFileFromS3()
    {
        await UserData.Instance.DownloadFileFromS3Async();
    }

    public void FilterGLB()
    {
        // Called with fixed arguments: the UP part, cartoon style, female sex and an empty string.
        Utils.FilterMenuDataFormExportedGlb(Tag.UP, StyleType.Cartoon, Sex.Female, "");
    }

    public void ChangeExportRootPath()
    {
        UIPopBase<UIChangeExportPathPanel>.Instance.Show();
    }

    public async void LoadAlpha(Image image)
    {
        // Loads every sprite under the "alpha" key. The per-asset callback does nothing.
        AsyncOperationHandle<IList<Sprite>> handle = Addressables.LoadAssetsAsync<Sprite>("alpha", tex =>
        {
        });
        var list = await handle.Task;

        Debug.Log(list.Count);

        // Assigns the second sprite loaded, so the key must give at least two sprites.
        image.sprite = list[1];
    }

}
