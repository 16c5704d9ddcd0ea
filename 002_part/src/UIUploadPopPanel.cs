/*
 * Asks a yes/no question and reports the answer through the callback given to Show. OnComfirm
 * passes true, OnNo passes false, and OnCancel does not call the callback at all. Each of these
 * handlers closes the panel afterwards.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIUploadPopPanel : UIPopBase<UIUploadPopPanel>
{
    public string msg = "Do you want to save your current project?";

    public Text tips;
    public Button Yes;
    public Button Cancel;

    Action<bool> cb;
    /// <summary>
    /// Nothing assigns cancel, so OnCancel only closes the panel.
    /// </summary>
    Action cancel;

    public void Show(Action<bool> cb)
    {
        base.Show();
        // Each call to Show replaces the earlier callback.
        this.cb = cb;
    }

    public void OnComfirm()
    {
        if (cb != null)
        {
            cb(true);
        }
        Close();
    }

    public void OnCancel()
    {
        if (cancel != null)
        {
            cancel();
        }
        Close();
    }

    public void OnNo()
    {
        if (cb != null)
        {
            cb(false);
        }
        Close();
    }

    public override void Close()
    {
        base.Close();
    }

    public void OpenLink()
    {
        Application.OpenURL(Language.GetTips("SlSpace"));
    }
}
