/*
 * Lets the user pick a new export root folder: after a confirmation popup, existing exports are
 * moved there behind a progress panel and the root setting is switched. The input shows the
 * current root when the panel opens.
 */
using SFB;
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

public class UIChangeExportPathPanel : UIPopBase<UIChangeExportPathPanel>
{
    public InputField currentPathInput;
    public Text currentPath;
    /// <summary>
    /// Matches four dot-separated groups of one to three digits anywhere in a path; a chosen path
    /// containing that form is refused with a tip.
    /// </summary>
    Regex regex = new Regex(@"(\d{1,3}\.){3}(\d{1,3})");
    public override void Show()
    {
        this.currentPathInput.text = Common.ExportRootPath;
        base.Show();
    }

    public void ChangePath()
    {
        var paths = StandaloneFileBrowser.OpenFolderPanel("Select One Folder", "", false);
        if (paths.Length != 0)
        {
            if (!regex.IsMatch(paths[0]))
            {
                // The dialog closes itself before it runs this callback, so the move goes on
                // after the dialog is gone.
                UIPopPanel.Instance.Show(async (b) =>
                {
                    // Only the confirm button starts the move; the popup uses SaveCancel, so it
                    // has no No button.
                    if (b)
                    {
                        if (Directory.Exists(paths[0]))
                        {

                            currentPathInput.text = paths[0];
                            currentPath.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
                            UIUploadRatePanel.Instance.Show(Language.GetTips("ResourceTransfer"));
                            await Utils.MoveExportFileDirection(paths[0]);
                            await Task.Yield();
                            UIPopBase<UIUploadRatePanel>.Instance.Close();
                            // The root changes only after the move has been awaited, so a move
                            // that throws leaves the setting unchanged.
                            Common.ExportRootPath = paths[0];
                            UIPopBase<UITips>.Instance.Show(Language.GetTips("ChangeSucceeded") );
                        }
                        else
                        {
                            LogSDK.Log.log($"Can Not Change To Target Directory,{ paths[0]}", false, null, false);
                        }
                    }
                }, null, Language.GetTips("WhetherChangeSavePath") , Language.GetTips("ChangeSavePath"), PopType.SaveCancel);
          
            }
            else
            {
                UIPopBase<UITips>.Instance.Show(Language.GetTips("WrongFolderPath"));
            }
        }
    }

    public override void Close()
    {
        // The path text's position is reset to zero both here and when the path changes.
        this.currentPath.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
        base.Close();
    }
}
