/*
 * Drives the clothes editing panel. Picker and toggle events are applied to the currently selected
 * Part and its current Layer; the panel also maintains the layer list and runs the XML, PNG and
 * GLB save flows. Selection lives in curSelectPart and curSelectPartName. SelectPartX sets them
 * and is subscribed to EventCenter.ReverseSelect; EnterEditMode and EnterPreviewMode clear them.
 * Most handlers dereference curSelectPart, so they assume a part has been selected. A LayerIndex
 * of -1 addresses the part itself rather than a layer. EnterEditMode awaits building the node
 * tree, which SaveToXML later turns into an XDocument.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System;
using System.IO;
using System.Xml.Linq;
using DG.Tweening;
using System.Threading.Tasks;


/// <summary>
/// Every view reference is assigned in the inspector. Awake wires the layer list callbacks, and
/// Start subscribes to the pickers and to EventCenter.
/// </summary>
public class ClothesEditMenu : MonoBehaviour
{
    //UIManager
    public UIManager uiManager;

    //view
    public GameObject functionButtonsRoot;
    /// <summary>
    /// Shown by EnterEditMode and hidden by EnterPreviewMode, together with layerRoot and
    /// functionButtonsRoot.
    /// </summary>
    public GameObject uvTextureRoot;
    public GameObject layerRoot;
    /// <summary>
    /// ExportGLB points this camera at Common.Instance.GlbCoverRT. It is rendered just before
    /// export, and its target texture is used both for the GLB call and for the saved cover image.
    /// </summary>
    public Camera ScreenshotCamera;
    //展示的UI
    public Transform uiEditorRoot;
    /// <summary>
    /// Supplies the original texture, part names and part images for the node tree. ExportGLB
    /// zeroes the rotation of the first child under its preview and part roots.
    /// </summary>
    public ModelGenerater modelGenerater;
    //set assist axis
    public ScaleAndRotateAssist scaleAndRotateAssist;


    public RectTransform functionTitleBar;
    public Text functionTitleBarName;
    /// <summary>
    /// Each tool toggle that turns on clears this button's listeners and adds its own reset, so the
    /// button only resets the active tool.
    /// </summary>
    public Button functionResetBtn;
    //Color
    public ColorPicker colorPicker;
    //Rotate
    public RotatePicker rotatePicker;
    //scale
    public ScalePicker scalePicker;
    //Alpha
    public AlphaPicker alphaPicker;

    //block bar
    public RectTransform layerTitleBar;
    public Button resetPartBtn;
    /// <summary>
    /// Raises selection, rename and reorder callbacks back into this class through the delegates
    /// assigned in Awake. It is rebuilt with Init whenever the selected part or its layer set
    /// changes.
    /// </summary>
    public LayerList layerList;
    /// <summary>
    /// Built in EnterEditMode and cleared in EnterPreviewMode. SaveToXML serialises it into the
    /// saved document.
    /// </summary>
    public UVMappingLayerNodeTree nodeTree;

    //Move
    public Toggle tog_move;
    //Scale
    public Toggle tog_scale;
    //Rotate 
    public Toggle tog_rotate;
    //Color
    public Toggle tog_color;
    //Alpha
    public Toggle tog_alpha;

    //Reset
    public Button resetLayerBtn;
    //Delete
    public Button deleteLayerBtn;
    //Add
    public Button addLayerBtn;

    /// <summary>
    /// Its Default.CurrentSelectVersion supplies the tag that picks the GLB export folder, and it
    /// is the model version handed to SaveManager.ExportGLB.
    /// </summary>
    [HideInInspector]
    public ClothesStyle currentStyle;

    /// <summary>
    /// Null until SelectPartX runs, and reset to null by both mode switches. Picker lambdas and
    /// layer handlers use it without a null check.
    /// </summary>
    private Part curSelectPart;
    /// <summary>
    /// SelectPartX compares against this to ignore reselecting the same part. OnAddLayer requires
    /// it to be non-empty. ClearSelectState empties it while keeping curSelectPart, so the same
    /// part can be selected again.
    /// </summary>
    private string curSelectPartName;

    /// <summary>
    /// Passed together with clothes to the loader, to layerList.Init and to nodeTree.Init to
    /// identify what is being edited.
    /// </summary>
    [HideInInspector]
    public string part;
    [HideInInspector]
    public string clothes;
    /// <summary>
    /// Length of each half of the flash. The sequence fades to toColor in 0.5 s and back in 0.5 s,
    /// so one full cycle takes 1 s.
    /// </summary>
    float duration = 0.5f;
    /// <summary>
    /// Channels are stored as 0 to 1 floats: r = 1, g = 50/255 ≈ 0.196, b = 5/255 ≈ 0.020, and
    /// alpha defaults to 1.
    /// </summary>
    public Color toColor = new Color(1, 50.0f / 255f, 5f / 255f);
    /// <summary>
    /// The colour the flashed graphic had when flashing began. It is restored when the flash is cut
    /// short or when a save runs.
    /// </summary>
    private Color oriColor = Color.white;
    /// <summary>
    /// The graphic currently animated by tweenColor. It is the Graphic found on the hovered part's
    /// maskBeFollow object.
    /// </summary>
    private Graphic partImage;
    /// <summary>
    /// The delegates are assigned with "=", so each one replaces whatever handler the list held
    /// before.
    /// </summary>
    void Awake()
    {
        layerList.LayerSelected = OnLayerSelected;
        layerList.ChangeLayerName = OnLayerNameChanged;
        layerList.LayerDown = OnLayerDown;
        layerList.LayerUp = OnLayerUp;
    }

    // Start is called before the first frame update
    void Start()
    {
        // The axis assist stays hidden until the rotate or scale tool turns on.
        scaleAndRotateAssist.gameObject.SetActive(false);

        //Add EventListener
        colorPicker.OnValueChanged += (c) =>
        {
            // With no layer selected (index -1), the colour goes to the part itself. Both branches
            // keep the existing alpha so that the colour picker never changes opacity, which
            // belongs to alphaPicker.
            if (curSelectPart.LayerIndex == -1)
            {
                curSelectPart.Color = new Color(c.r, c.g, c.b, curSelectPart.Color.a);
            }
            else
            {
                curSelectPart.CurrentLayer.Color = new Color(c.r, c.g, c.b, curSelectPart.CurrentLayer.Color.a);
            }
        };

        // After each change the assist is recomputed so that its axes follow the rotated layer.
        rotatePicker.OnValueChanged += (v3) =>
        {
            curSelectPart.CurrentLayer.EulerAngle = v3;
            scaleAndRotateAssist.CaculateAssist();
        };

        scalePicker.OnValueChanged += (scale) =>
        {
            // Writes the transform's localScale directly and indexes with LayerIndex, so it relies
            // on a real layer being selected. OnScale only opens the tool when CanEdit holds.
            curSelectPart.Layers[curSelectPart.LayerIndex].transform.localScale = scale;
            scaleAndRotateAssist.CaculateAssist();
        };

        alphaPicker.OnValueChanged += (alpha) =>
        {
            // Only alpha changes. For example, a layer coloured (1, 0.5, 0.5, 1) with alpha 0.3
            // becomes (1, 0.5, 0.5, 0.3).
            Layer layer = curSelectPart.Layers[curSelectPart.LayerIndex];
            Color preColor = layer.Color;
            layer.Color = new Color(preColor.r, preColor.g, preColor.b, alpha);
        };
        // Unsubscribed in OnDestroy, so the static event does not keep calling a destroyed menu.
        EventCenter.ReverseSelect += SelectPartX;
    }

    /// <summary>
    /// Setting the picker events to null drops every subscriber, not only the lambdas added in
    /// Start.
    /// </summary>
    private void OnDestroy()
    {
        //Remove EventListener
        colorPicker.OnValueChanged = null;
        rotatePicker.OnValueChanged = null;
        scalePicker.OnValueChanged = null;
        alphaPicker.OnValueChanged = null;
        EventCenter.ReverseSelect -= SelectPartX;
    }

    /// <summary>
    /// The edit-mode check runs silently here, so outside edit mode nothing happens and no tip is
    /// shown. Confirming the save panel leads to the overwrite check. Declining it resets every
    /// layer of the selected part.
    /// </summary>
    public void SaveToXml()
    {
        if (!ActionCheck(true))
        {
            return;
        }

        UIPopBase<UISaveXMLPanel>.Instance.Show((b, xmlName) =>
        {
            if (b)
            {
                // Saves, then closes the save panel whether or not SaveToXML reported success.
                Action<string> AfterAction = (a) =>
                {
                    SaveToXML(a);
                    UIPopBase<UISaveXMLPanel>.Instance.Close();

                };
                // For a name such as "shirt", this checks for shirt.xml under
                // Common.ExportArchivePath. An existing file triggers an overwrite prompt first.
                if (File.Exists(Path.Combine(Common.ExportArchivePath, xmlName + ".xml")))
                {
                    // Declining the overwrite prompt does nothing here, so the save panel stays
                    // open for another name.
                    UIPopBase<UIPopPanel>.Instance.Show((c) =>
                    {
                        if (c)
                        {
                            AfterAction.Invoke(xmlName);
                        }
                    },
                    null,
                    Language.GetTips("SameNameResource"),
                    "",
                    PopType.SaveCancel);
                }
                else
                {
                    //name is ok
                    AfterAction.Invoke(xmlName);
                }
            }
            else
            {
                ResetAllLayerAllFunction();
            }
        },
        null,
        PopType.SaveCancel);
    }

    /// <summary>
    /// Returns SaveManager's result. The "Saving" tip and the analytics point fire only when the
    /// save succeeds.
    /// </summary>
    public bool SaveToXML(string xmlName)
    {
        // A running flash is paused, and both the flashed mask graphic and the matching part's own
        // Image are set back to oriColor before the tree is serialised.
        if (tweenColor != null && tweenColor.IsPlaying())
        {
            tweenColor.Pause();
            // Finds the Part whose maskBeFollow is the flashed graphic by comparing GameObjects.
            Part tempPart = uiEditorRoot.GetComponentsInChildren<Part>().FirstOrDefault((p) => p.maskBeFollow.gameObject == partImage.gameObject);
            if (tempPart != null)
            {
                tempPart.GetComponent<Image>().color = oriColor;
            }
            partImage.color = oriColor;
        }
        XDocument doc = new XDocument();

        //把树结构转化为XML结构
        nodeTree.GenerateXml(doc);
        // The XDocument filled by nodeTree is written under the given name.
        bool b = SaveManager.Instance.SaveXmlWithName(doc, xmlName);
        if (b)
        {
            UIPopBase<UITips>.Instance.Show(Language.GetTips("Saving"));
            Analyser.PrintPoint(Analyser.AnalysePoint.SaveXML);

        }

        return b;
    }

    /// <summary>
    /// Zeroes the model's rotation and deselects the active part immediately, so the capture shows
    /// the model squarely and without selection visuals. The part is selected again after an export
    /// attempt, on cancel, and in the panel's third callback.
    /// </summary>
    public void ExportGLB()
    {
        modelGenerater.previewRoot.GetChild(0).rotation = Quaternion.Euler(Vector3.zero);
        modelGenerater.partRoot.GetChild(0).rotation = Quaternion.Euler(Vector3.zero);
        Part[] parts = uiEditorRoot.GetComponentsInChildren<Part>();
        // Only a selected part that is also active in the hierarchy is picked. Inactive selected
        // parts are left alone.
        Part selectPart = parts.FirstOrDefault((p) => p.Selected&&p.gameObject.activeInHierarchy);
        if(selectPart != null)
        {
            selectPart.Selected = false;
            selectPart.SetSelectStateImmediately(false);
        }
        //使用glbCover图层
        Common.Instance.GlbCoverRT.name = "GlbCoverRT";
        // The camera now renders into the shared cover texture. The export panel receives the
        // camera.
        ScreenshotCamera.targetTexture = Common.Instance.GlbCoverRT;
        UIPopBase<UIExportPopPanel>.Instance.Show(
            ScreenshotCamera,
            (b, _name) =>
            {
                if (b)
                {
                    //save cover 
                    Action<string, string> SaveGlbCoverAction = (directory, coverName) =>
                    {
                        SaveManager.Instance.ExportCover(ScreenshotCamera.targetTexture, directory, coverName);
                    };

                    //export glb
                    Action<string, string> ExportGlbAction = async (directory, glbName) =>
                    {
                        modelGenerater.OnPostRender();
                        ScreenshotCamera.Render();
                        bool back = await SaveManager.Instance.ExportGLB(currentStyle.Default.CurrentSelectVersion, glbName, ScreenshotCamera.targetTexture);
                        if (back)
                        {
                            UIPopBase<UITips>.Instance.Show(Language.GetTips("Exporting"));
                            Analyser.PrintPoint(Analyser.AnalysePoint.Export);
                            SaveGlbCoverAction(directory, glbName);
                        }
                        else
                        {
                            UIPopBase<UITips>.Instance.Show(Language.GetTips("FailExportGlb"));
                        }
                        if (selectPart != null)
                        {
                            selectPart.Selected = true;
                        }
                        UIPopBase<UIExportPopPanel>.Instance.Close();
                    };
                    //glb 导出管理
                    Action<string> OperateGlbExportAction = (glbName) =>
                    {
                        string holderPath = "";
                        // Maps the version tag to a folder: UP uses Common.Top, DOWN uses
                        // Common.Shoe and MID uses Common.Bottoms. Any other tag leaves holderPath
                        // empty.
                        switch (currentStyle.Default.CurrentSelectVersion.Tag)
                        {
                            case Tag.UP:
                                holderPath = Common.Top;
                                break;
                            case Tag.DOWN:
                                holderPath = Common.Shoe;
                                break;
                            case Tag.MID:
                                holderPath = Common.Bottoms;
                                break;
                        }
                        // For an UP version named "jacket", the check below looks for jacket.glb
                        // in ExportRootPath/ExportFileRootPathSufFix/Top/DirectoryForGLB.
                        string directoryPath = Path.Combine(Common.ExportRootPath, Common.ExportFileRootPathSufFix,
                            holderPath, currentStyle.Default.CurrentSelectVersion.DirectoryForGLB);
                        if (File.Exists(Path.Combine(directoryPath, glbName + ".glb")))
                        {
                            // An existing file needs confirmation. Declining skips the export and
                            // leaves the panel open.
                            UIPopBase<UIPopPanel>.Instance.Show((c) =>
                            {
                                if (c)
                                {
                                    ExportGlbAction(directoryPath, glbName); // glb
                                }
                            },
                            null,
                            Language.GetTips("SameNameResource"),
                            "",
                            PopType.SaveCancel);
                        }
                        else
                        {
                            ExportGlbAction(directoryPath, glbName); // glb
                        }
                    };
                    //判断重名+元素是否正确
                    if (!string.IsNullOrEmpty(_name))
                    {
                        if (!ActionCheck(false))
                        {
                            return;
                        }
                        OperateGlbExportAction(_name);


                    }
                    else
                    {
                        UIPopBase<UITips>.Instance.Show(Language.GetTips("NameEmpty"));
                    }
                }
                else
                {
                    // Cancelling the panel restores the selection state that was cleared before
                    // capture.
                    if (selectPart != null)
                    {
                        selectPart.Selected = true;
                    }
                }
            },
             () =>
             {
                 if (selectPart != null)
                 {
                     selectPart.Selected = true;
                 }
             }
            
            );
    }

    /// <summary>
    /// The selection is cleared immediately so that the render texture is saved without selection
    /// visuals. It is then restored through the Selected property.
    /// </summary>
    public void SavePng()
    {
        if (!ActionCheck())
        {
            return;
        }
        Part prePart = uiEditorRoot.GetComponentsInChildren<Part>().FirstOrDefault((p) => p.Selected);
        if (prePart != null)
        {
            prePart.SetSelectStateImmediately(false);
        }
        // Saves the node tree's render camera output as a PNG, using clothes as the file
        // identifier.
        SaveManager.Instance.SaveRTTextureToPng(clothes, nodeTree.rt_camera);
        if (prePart != null)
        {
            prePart.Selected = true;
        }
    }

    /// <summary>
    /// An empty relative path from the loader means no texture was taken, and nothing changes.
    /// Otherwise the same texture is added as a new layer to every Part under uiEditorRoot.
    /// </summary>
    public void ReImportPng()
    {

        string imageRelativePath = "";
        Texture2D tex = LoaderManager.Instance.LoadTexture2DManually(part, clothes, out imageRelativePath);

        if (!string.IsNullOrEmpty(imageRelativePath))
        {
            //*  create a new sprite for ui image.
            Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.one / 2);
            //* set all part's image
            uiEditorRoot.GetComponentsInChildren<Part>().ToList().ForEach((part) =>
            {
                // The entry at Count - 1 is read as the layer just added. It is sized to its
                // texture and centred with no rotation at unit scale.
                part.AddLayer(tex, imageRelativePath, "");
                Layer layer = part.Layers[part.Layers.Count - 1];
                layer.Image.SetNativeSize();
                layer.AnchoredPosition = Vector3.zero;
                layer.EulerAngle = Vector3.zero;
                layer.Scale = Vector3.one;
                layer.TexPath = imageRelativePath;

            });
            //resort node tree.
            nodeTree.AO(false);
            // The layer list is refreshed only when a part is selected, because it shows that
            // part's layers.
            if (curSelectPart != null)
            {
                // The selected part's list shows the new layer as its current row, as after a delete.
                layerList.Init(this.part, this.clothes, curSelectPart.LayerNames, curSelectPart.Layers.Select(layer => layer.GetComponent<Image>().sprite.texture).ToList());
                layerList.SelectLayer(curSelectPart.LayerIndex);
                deleteLayerBtn.interactable = curSelectPart.LayerIndex != -1;
            }
        }
    }

    //-----------Function Button Event -----------------

    public void OnMove(Toggle toggle)
    {
        // Turning the tool on needs a selected, editable part. The CanEdit rejection uses
        // SetIsOnWithoutNotify, so this handler is not re-entered. The no-part case sets isOn,
        // which re-enters the handler with false and runs the off branch.
        if (toggle.isOn)
        {
            if (curSelectPart != null)
            {
                if (!curSelectPart.CanEdit)
                {
                    UIPopBase<UITips>.Instance.Show("Select a layer other than background to use this tool");
                    toggle.SetIsOnWithoutNotify(false);
                    return;
                }
                // Dragging and the cursor are enabled only on the current layer. OnLayerSelected
                // moves them when the layer changes.
                curSelectPart.CurrentLayer.MyDrag.IsEnabled = true;
                curSelectPart.CurrentLayer.SetCursor.enabled =true;
                functionTitleBarName.text = Language.GetTips("Move");
                // set reset btn
                functionResetBtn.interactable = true;
                // The old reset listener is removed first. The lambda reads CurrentLayer at click
                // time, so it resets whichever layer is current when pressed.
                functionResetBtn.onClick.RemoveAllListeners();
                functionResetBtn.onClick.AddListener(() =>
                {
                    OnResetLayerPosition(curSelectPart.CurrentLayer);
                });
            }
            else
            {
                UIPopBase<UITips>.Instance.Show(Language.GetTips("SelectPartFirst"));
                toggle.isOn = false;
            }
        }
        else
        {
            // Drag is disabled under the same CanEdit condition that guarded enabling it.
            if(curSelectPart != null && curSelectPart.CanEdit)
            {
                curSelectPart.CurrentLayer.MyDrag.IsEnabled = false;
                curSelectPart.CurrentLayer.SetCursor.enabled = false;
            }

            functionTitleBarName.text = Language.GetTips("Tools");
            functionResetBtn.interactable = false;
        }
    }
    //旋转
    public void OnRotate(Toggle toggle)
    {
        // Rotation needs an editable layer. The assist is shown in rotate mode, fitted to the
        // layer, and the picker is synced to the layer's Euler angles.
        if (toggle.isOn)
        {
            if (curSelectPart != null)
            {
                if (!curSelectPart.CanEdit)
                {
                    UIPopBase<UITips>.Instance.Show("Select a layer other than background to use this tool");
                    toggle.SetIsOnWithoutNotify(false);
                    return;
                }
                //show Axis
                scaleAndRotateAssist.gameObject.SetActive(true);
                scaleAndRotateAssist.SetOnRotate();
                scaleAndRotateAssist.SetRectTransformByLayer(curSelectPart.Layers[curSelectPart.LayerIndex]);
                // sync angel
                rotatePicker.SetRotate(curSelectPart.CurrentLayer.EulerAngle);

                functionTitleBarName.text = Language.GetTips("Rotate");
                // set reset btn
                functionResetBtn.interactable = true;
                functionResetBtn.onClick.RemoveAllListeners();
                functionResetBtn.onClick.AddListener(() =>
                {
                    OnResetLayerRotate(curSelectPart.CurrentLayer);
                });
            }
            else
            {
                UIPopBase<UITips>.Instance.Show(Language.GetTips("SelectPartFirst"));
                toggle.isOn = false;
            }
        }
        else
        {
            // Turning the tool off hides both the picker and the axis assist.
            rotatePicker.root.SetActive(false);
            scaleAndRotateAssist.gameObject.SetActive(false);
            functionTitleBarName.text = Language.GetTips("Tool");
            functionResetBtn.interactable = false;
        }
    }

    /// <summary>
    /// Same pattern as OnRotate. The picker is loaded from transform.localScale, the same value
    /// that the scale lambda in Start writes.
    /// </summary>
    public void OnScale(Toggle toggle)
    {
        if (toggle.isOn)
        {
            if (curSelectPart != null)
            {
                if (!curSelectPart.CanEdit)
                {
                    UIPopBase<UITips>.Instance.Show("Select a layer other than background to use this tool");
                    toggle.SetIsOnWithoutNotify(false);
                    return;
                }
                //show Axis
                scaleAndRotateAssist.gameObject.SetActive(true);
                scaleAndRotateAssist.SetOnScale();
                scaleAndRotateAssist.SetRectTransformByLayer(curSelectPart.Layers[curSelectPart.LayerIndex]);

                scalePicker.SetScale(curSelectPart.CurrentLayer.transform.localScale);

                functionTitleBarName.text = Language.GetTips("Scale");
                // set reset btn
                functionResetBtn.interactable = true;
                functionResetBtn.onClick.RemoveAllListeners();
                functionResetBtn.onClick.AddListener(() =>
                {
                    OnResetLayerScale(curSelectPart.CurrentLayer);
                });
            }
            else
            {
                UIPopBase<UITips>.Instance.Show(Language.GetTips("SelectPartFirst"));
                toggle.isOn = false;
            }
        }
        else
        {
            // Turning the tool off hides the scale picker and the assist.
            scalePicker.root.SetActive(false);
            scaleAndRotateAssist.gameObject.SetActive(false);
            functionTitleBarName.text = Language.GetTips("Tool");
            functionResetBtn.interactable = false;
        }
    }


    /// <summary>
    /// Alpha has no axis assist. The picker starts from the current layer's alpha, and the reset
    /// button restores alpha 1.
    /// </summary>
    public void OnAlpha(Toggle toggle)
    {
        if (toggle.isOn)
        {
            if (curSelectPart != null)
            {
                if (!curSelectPart.CanEdit)
                {
                    UIPopBase<UITips>.Instance.Show("Select a layer other than background to use this tool");
                    toggle.SetIsOnWithoutNotify(false);
                    return;
                }
                alphaPicker.SetAlpha(curSelectPart.CurrentLayer.Color.a);
                functionTitleBarName.text = Language.GetTips("Opacity");
                // set reset btn
                functionResetBtn.interactable = true;
                functionResetBtn.onClick.RemoveAllListeners();
                functionResetBtn.onClick.AddListener(() =>
                {
                    OnResetLayerAlpha(curSelectPart.CurrentLayer);
                });
            }
            else
            {
                UIPopBase<UITips>.Instance.Show(Language.GetTips("SelectPartFirst"));
                toggle.isOn = false;
            }
        }
        else
        {
            alphaPicker.root.SetActive(false);
            functionTitleBarName.text = Language.GetTips("Tool");
            functionResetBtn.interactable = false;
        }
    }

    /// <summary>
    /// Unlike the other tools, colour does not require CanEdit, because with index -1 the colour
    /// applies to the part. The reset lambda reads LayerIndex at click time, and -1 resets the part
    /// colour.
    /// </summary>
    public void OnColor(Toggle toggle)
    {
        if (toggle.isOn)
        {
            if (curSelectPart != null)
            {
                colorPicker.root.SetActive(true);
                ResetColorPicker();
                functionTitleBarName.text = Language.GetTips("Color");
                // set reset btn
                functionResetBtn.interactable = true;
                functionResetBtn.onClick.RemoveAllListeners();
                functionResetBtn.onClick.AddListener(() =>
                {
                    OnResetLayerColor(curSelectPart.LayerIndex);
                });
                // The layer list switches to its colour-mode sizing while the picker is open, and
                // NormalSize restores it when the tool closes.
                layerList.ColorSize();
            }
            else
            {
                UIPopBase<UITips>.Instance.Show(Language.GetTips("SelectPartFirst"));
                toggle.isOn = false;
            }
        }
        else
        {
            colorPicker.root.SetActive(false);
            functionTitleBarName.text = Language.GetTips("Tool");
            functionResetBtn.interactable = false;
            layerList.NormalSize();
        }
    }
    //Reset Part Btn
    public void ResetPart()
    {
        // Resets the part colour and every layer of the selected part.
        ResetAllLayerAllFunction();
    }

    // ---------------------------------------------------------
    public void ResetFunctionsToggle()
    {
        // Setting isOn, unlike SetIsOnWithoutNotify, raises each toggle's change event when its
        // value actually changes.
        tog_color.isOn = false;
        tog_scale.isOn = false;
        tog_rotate.isOn = false;
        tog_move.isOn = false;
        tog_alpha.isOn = false;
    }
    //-----------------Action Check -------------------------
    private bool ActionCheck(bool silence = false)
    {
        // Passes only in edit mode. With silence false, which is the default that SavePng uses, a
        // refusal also shows the CanNotDoThisAction tip.
        if (Common.ACTIONTYPE != ActionType.Edit)
        {
            if(!silence)
                UIPopBase<UITips>.Instance.Show(Language.GetTips("CanNotDoThisAction"));
            return false;
        }
        return true;
    }


    /// <summary>
    /// Flashing runs only in edit mode and when no popup is open. A running flash is stopped and
    /// its colour restored before a new one starts, so at most one graphic flashes at a time.
    /// </summary>
    public void TweenCoverPartImageColor(string partName)
    {
        if (Common.ACTIONTYPE != ActionType.Edit)
        {
            return;
        }

        if (Common.Instance.PopPanelNumber != 0)
            return;

        if (tweenColor != null && tweenColor.IsPlaying())
        {
            tweenColor.Pause();
            partImage.color = oriColor;
            tweenColor.Kill();
        }
        // The child is looked up by name. For example, partName "sleeve" finds "part_sleeve".
        Transform tempPart = uiEditorRoot.Find(string.Format("part_{0}", partName));
        Part part = tempPart.GetComponent<Part>();

        partImage = part.maskBeFollow.GetComponent<Graphic>();
        oriColor = partImage.color;
        tweenColor = DOTween.Sequence();
        // Fades to toColor and back. SetAutoKill(false) keeps the sequence alive after completion
        // or pause, and SetTarget ties it to the graphic for target-based DOTween calls.
        tweenColor.Append(partImage.DOColor(toColor, duration)).Append(partImage.DOColor(oriColor, duration)).SetAutoKill(false).SetTarget(partImage);
        // A loop count of -1 repeats the sequence until it is killed.
        tweenColor.SetLoops(-1);

    }

    /// <summary>
    /// Shared by the start and stop flash methods and by SaveToXML. It stays null until the first
    /// flash.
    /// </summary>
    Sequence tweenColor;

    public void StopTweenCoverPartImageColor(string partName)
    {
        if (Common.ACTIONTYPE != ActionType.Edit)
        {
            return;
        }
        // Only a playing sequence is rewound. Rewinding returns the graphic to the colour it had
        // when the sequence was built, and the sequence is then killed.
        if (tweenColor != null && tweenColor.IsPlaying())
        {
            tweenColor.Rewind(true);
            tweenColor.Kill();
        }

    }

    // When Mouse Click or Esc can receive the Message.
    public void SelectPartX(string partName)
    {
        // Ignored outside edit mode, when the same part is selected again, or while a popup is
        // open. Otherwise the tools are closed, the flash is stopped, the old part is deselected,
        // the new part is selected and the layer and function buttons are re-armed.
        if (Common.ACTIONTYPE != ActionType.Edit)
        {
            return;
        }

        if (curSelectPartName == partName)
        {
            return;
        }
        if (Common.Instance.PopPanelNumber != 0)
            return;

        // 重置Toggle
        ResetFunctionsToggle();


        //Stop Part Tween Cover Color
        StopTweenCoverPartImageColor(partName);

        // The previous part loses selection and its current layer's drag before the new part takes
        // over.
        if (curSelectPart != null)
        {
            curSelectPart.Selected = false;
            if (curSelectPart.CanEdit)
            {
                curSelectPart.CurrentLayer.MyDrag.IsEnabled = false;
                curSelectPart.CurrentLayer.SetCursor.enabled = false;
            }
        }
        curSelectPartName = partName;
        // The part is looked up under uiEditorRoot with the same "part_" prefix used for flashing.
        Transform tempPart = uiEditorRoot.Find(string.Format("part_{0}", partName));
        Part part = tempPart.GetComponent<Part>();
        part.Selected = true;
        curSelectPart = part;

        // reset state 
        scaleAndRotateAssist.gameObject.SetActive(false);


        //Layer Up Bar
        layerList.Init(
            this.part,
            this.clothes,
            curSelectPart.LayerNames,
            curSelectPart.Layers.Select(layer => layer.GetComponent<Image>().sprite.texture).ToList()
            );


        //enable Function Buttons
        tog_color.interactable = true;
        // The delete button starts disabled after selection, and OnLayerSelected enables it for
        // any index other than -1.
        functionResetBtn.interactable = false;
        //Layer Bar
        resetLayerBtn.interactable = true;
        resetPartBtn.interactable = true;
        deleteLayerBtn.interactable = false;
        addLayerBtn.interactable = true;


        // set reset btn
        resetLayerBtn.onClick.RemoveAllListeners();
        // The reset listener reads LayerIndex at click time, so it resets whatever layer is
        // current when pressed, or only the part colour at -1.
        resetLayerBtn.onClick.AddListener(() =>
        {
            OnResetLayerAllFunction(curSelectPart, curSelectPart.LayerIndex);
        });
    }


    /// <summary>
    /// Clears the selection, shows the edit views and disables every action until a part is
    /// selected. It then rebuilds the node tree from modelGenerater's part names, part images and
    /// original texture at that texture's size. The task completes only after the tree is built.
    /// </summary>
    public async Task EnterEditMode()
    {
        curSelectPart = null;
        curSelectPartName = "";
        //reset
        functionButtonsRoot.SetActive(true);
        uvTextureRoot.SetActive(true);
        layerRoot.SetActive(true);

        ResetFunctionsToggle();
        functionTitleBarName.text = Language.GetTips("Tool");
        functionResetBtn.interactable = false;
        resetLayerBtn.interactable = false;
        resetPartBtn.interactable = false;
        deleteLayerBtn.interactable = false;
        addLayerBtn.interactable = false;


        layerList.HideAllItem();

        // The tree is sized to the original texture's dimensions before its contents are cleared
        // and regenerated.
        nodeTree.Init(modelGenerater.OriTexture.width, modelGenerater.OriTexture.height, part, clothes);

        nodeTree.ClearNodeTree();
        //切换至编辑的时候才生成
        await nodeTree.GenerateOriginalNodeTree(
            modelGenerater.Parts.Select((f,index)=>f.name).ToArray(), 
            modelGenerater.PartImages.ToArray(), 
            modelGenerater.OriTexture, 
            modelGenerater.OriTexture.width, 
            modelGenerater.OriTexture.height
            );
        // Called with true here, and with false after ReImportPng adds layers.
        nodeTree.AO(true);
    }

    public void EnterPreviewMode()
    {
        // The toggles are reset before the selection is dropped.
        ResetFunctionsToggle();

        curSelectPart = null;
        curSelectPartName = "";
        nodeTree.ClearNodeTree();
        functionButtonsRoot.SetActive(false);
        uvTextureRoot.SetActive(false);
        layerRoot.SetActive(false);

    }


    /// <summary>
    /// Only the name is cleared. curSelectPart keeps its reference, so the next SelectPartX still
    /// deselects it, and the same part can be selected again.
    /// </summary>
    public void ClearSelectState()
    {
        if (curSelectPart != null)
        {
            curSelectPart.Selected = false;
            curSelectPartName = "";
        }
    }

    // ------------------Layer Operation --------------
    #region  LAYER
    public void OnLayerSelected(int index)
    {
        //the old layer can not sleect
        if (curSelectPart.CanEdit)
        {
            // Drag is disabled on the old layer before LayerIndex changes, because CurrentLayer
            // follows LayerIndex.
            curSelectPart.CurrentLayer.MyDrag.IsEnabled = false;
            curSelectPart.CurrentLayer.SetCursor.enabled = false;
        }

        curSelectPart.LayerIndex = index;

        //new select layer 
        if (curSelectPart.CanEdit && tog_move.isOn)
        {
            curSelectPart.CurrentLayer.MyDrag.IsEnabled = true;
            curSelectPart.CurrentLayer.SetCursor.enabled = true;
        }

        // The assist is fitted to the newly selected layer while rotate or scale is on.
        if (curSelectPart.CanEdit && (tog_rotate.isOn || tog_scale.isOn))
        {
            scaleAndRotateAssist.gameObject.SetActive(true);
            scaleAndRotateAssist.SetRectTransformByLayer(curSelectPart.CurrentLayer);
        }
            // Index -1 means the part itself is selected, which has no layer to delete.
            deleteLayerBtn.interactable = index == -1 ? false : true;


        //add , 切换的时候取消功能
        tog_move.isOn = false;
        // All tools except colour are switched off after every layer change. The colour picker is
        // reloaded instead, so it shows the colour of the part or of the newly selected layer.
        tog_scale.isOn = false;
        tog_rotate.isOn = false;
        tog_alpha.isOn = false;


        //change color layer 
        ResetColorPicker();


        // set reset btn
        resetLayerBtn.onClick.RemoveAllListeners();
        // The layer reset listener is re-registered so that it reads the selection at click time.
        resetLayerBtn.onClick.AddListener(() =>
        {
            OnResetLayerAllFunction(curSelectPart, curSelectPart.LayerIndex);
        });
    }

    /// <summary>
    /// Needs a selected part with a non-empty name. If the load returns an empty relative path,
    /// nothing changes and no message is shown.
    /// </summary>
    public void OnAddLayer()
    {
        if (curSelectPart != null && curSelectPartName != "")
        {
            //close move action
            string imageRelativePath = "";
            Texture2D tex = LoaderManager.Instance.LoadTexture2DManually(part, clothes,out imageRelativePath );
            if (!string.IsNullOrEmpty(imageRelativePath))
            {
            // The notifying setter turns the move tool off while the old layer is still current,
            // so its drag is disabled before LayerIndex moves to the new layer.
            tog_move.isOn = false;
                curSelectPart.AddLayer(tex, imageRelativePath, "");
                // The new layer becomes current. For example, a part with 3 layers has 4 after the
                // add, and the index becomes 3.
                curSelectPart.LayerIndex = curSelectPart.Layers.Count - 1;

                layerList.Init(
                    this.part,
                    this.clothes,
                    curSelectPart.LayerNames,
                    curSelectPart.Layers.Select(layer => layer.GetComponent<Image>().sprite.texture).ToList()
                    );

                layerList.SelectLayer(curSelectPart.LayerIndex);
                deleteLayerBtn.interactable = curSelectPart.LayerIndex == -1 ? false : true;

                // The remaining tools are closed without notification, so their pickers, the
                // assist, the title and the list size are reset by hand below.
                tog_alpha.SetIsOnWithoutNotify(false);
                tog_color.SetIsOnWithoutNotify(false);
                tog_rotate.SetIsOnWithoutNotify(false);
                tog_scale.SetIsOnWithoutNotify(false);
                colorPicker.root.SetActive(false);
                rotatePicker.root.SetActive(false);
                scalePicker.root.SetActive(false);
                alphaPicker.root.SetActive(false);
                scaleAndRotateAssist.gameObject.SetActive(false);
                functionTitleBarName.text = Language.GetTips("Tools");
                layerList.NormalSize();
                ResetColorPicker();
            }
           
        }
        else
        {
            UIPopBase<UITips>.Instance.Show(Language.GetTips("SelectPartFirst"));
        }
    }

    public void DeleteLayer()
    {
        //close move action
        tog_move.isOn = false;


        curSelectPart.DeleteLayer();//零下1就是没有选中

        // The list is rebuilt from the remaining layers and selects whatever LayerIndex the part
        // reports after the deletion. Delete stays enabled only when that index is not -1.
        layerList.Init(
            this.part,
            this.clothes,
            curSelectPart.LayerNames,
            curSelectPart.Layers.Select(layer => layer.GetComponent<Image>().sprite.texture).ToList()
            );

        layerList.SelectLayer(curSelectPart.LayerIndex);
        deleteLayerBtn.interactable = curSelectPart.LayerIndex == -1 ? false : true;

        tog_alpha.SetIsOnWithoutNotify(false);
        tog_color.SetIsOnWithoutNotify(false);
        tog_rotate.SetIsOnWithoutNotify(false);
        tog_scale.SetIsOnWithoutNotify(false);
        colorPicker.root.SetActive(false);
        rotatePicker.root.SetActive(false);
        scalePicker.root.SetActive(false);
        alphaPicker.root.SetActive(false);
        scaleAndRotateAssist.gameObject.SetActive(false);
        functionTitleBarName.text = Language.GetTips("Tools");
        layerList.NormalSize();
        ResetColorPicker();
    }
    public void OnLayerNameChanged(int index, string newName)
    {
        // Writes straight into the part's LayerNames at the list's index.
        curSelectPart.LayerNames[index] = newName;
    }
    public void OnLayerUp(int index)
    {
        // The list reselects whatever index the part reports after the reorder, so the highlight
        // follows the selection.
        curSelectPart.LayerUp(index);
        layerList.SelectLayer(curSelectPart.LayerIndex);
    }

    public void OnLayerDown(int index)
    {
        curSelectPart.LayerDown(index);
        layerList.SelectLayer(curSelectPart.LayerIndex);
    }

    #endregion LAYER
    // ------------------Reset Function -------------------
    public void ResetAllLayerAllFunction()
    {
        //重置所有层
        OnResetLayerColor(-1);
        // The part colour is reset first, then every layer is fully reset. IndexOf gives each
        // layer's position, and a layer present twice would map to its first index.
        curSelectPart.Layers.ForEach(
            (layer) =>
            {
                OnResetLayerAllFunction(curSelectPart, curSelectPart.Layers.IndexOf(layer));
            }
            );
    }

    /// <summary>
    /// Index -1 resets only the part colour. A layer gets rotation, alpha, scale, position and
    /// colour reset, and the assist is refitted last so it matches the restored rect.
    /// </summary>
    public void OnResetLayerAllFunction(Part part, int layerIndex)
    {
        if (layerIndex == -1)
        {
            OnResetLayerColor(-1);
        }
        else
        {
            Layer layer = part.Layers[layerIndex];
            OnResetLayerRotate(layer);
            OnResetLayerAlpha(layer);
            OnResetLayerScale(layer);
            OnResetLayerPosition(layer);
            OnResetLayerColor(layerIndex);

            scaleAndRotateAssist.SetRectTransformByLayer(layer);
        }
    }

    private void OnResetLayerPosition(Layer layer)
    {
        // Restores the stored original anchored position.
        layer.AnchoredPosition = layer.OriAnchoredPosition; 

    }

    private void OnResetLayerScale(Layer layer)
    {
        // Unit scale plus SetNativeSize gives the image its texture's pixel size again. The picker
        // is updated through its Silence setter.
        layer.transform.localScale = Vector3.one;
        layer.GetComponent<Image>().SetNativeSize();
        //这里写死了。。。
        scalePicker.SetScaleSilence(Vector3.one);
        scaleAndRotateAssist.SetRectTransformByLayer(layer);
    }

    private void OnResetLayerAlpha(Layer layer)
    {
        // Only alpha goes back to 1, and the colour channels are kept.
        layer.Color = new Color(layer.Color.r, layer.Color.g, layer.Color.b, 1f);
        alphaPicker.SetAlphaSilence(1);
    }

    private void OnResetLayerRotate(Layer layer)
    {
        // Clears rotation on the layer and in the picker, then refits the assist to the unrotated
        // rect.
        layer.EulerAngle = Vector3.zero;
        rotatePicker.SetRotateSilence(Vector3.zero);
        scaleAndRotateAssist.SetRectTransformByLayer(layer);
    }

    private void OnResetLayerColor(int layerIndex)
    {
        // Color.white also has alpha 1, so this resets opacity as well as tint. For example, (0.2,
        // 0.4, 0.6, 0.5) becomes (1, 1, 1, 1).
        if (layerIndex == -1)
        {
            //part color
            curSelectPart.Color = Color.white;
        }
        else
        {
            //layer color
            curSelectPart.Layers[layerIndex].Color = Color.white;
        }
        colorPicker.SetColor(Color.white);
    }

    private void ResetColorPicker()
    {
        Color color = Color.white;
        // The picker shows the part's colour at index -1 and the current layer's colour otherwise,
        // matching where the colour lambda writes.
        if (curSelectPart.LayerIndex == -1)
        {
            color = curSelectPart.Color;
        }
        else
        {
            color = curSelectPart.CurrentLayer.Color;
        }
        colorPicker.SetColor(color);
    }
}
