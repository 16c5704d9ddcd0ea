/*
 * General confirmation popup with a title, a message and an optional No button, reporting the
 * answer through callbacks.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPopPanel : UIPopBase<UIPopPanel>
{
    public string msg = "Do you want to save your current project?";
    public Text title;
    public Text tips;
    public Button Yes;
    public Button No;
    public Button Cancel;
    private System.Action<bool> cb;
    private System.Action cancel;

    public void Show(System.Action<bool> cb, System.Action cancel = null,string title="",string msg="", PopType popType = PopType.SaveCancelNo)
    {
        base.Show();

        this.cb = cb;
        this.cancel = cancel;
        // An empty title falls back to the default text in the msg field.
        this.title.text = title != "" ? title : this.msg;
        this.tips.text = msg;
        // SaveCancel hides No, leaving only confirm and cancel.
        No.gameObject.SetActive(popType != PopType.SaveCancel);
    }

    /// <summary>
    /// The panel closes before the callback runs, so a callback can reopen it.
    /// </summary>
    public void OnComfirm()
    {
        Close();
        if (cb != null)
        {
            cb(true);
        }
    }

    public void OnCancel()
    {
        if (cancel != null)
        {
            // Cancel runs its callback before closing, the reverse of the order used by confirm
            // and No.
            cancel();
        }
        Close();
    }

    public void OnNo()
    {
        Close();
        if (cb != null)
        {
            cb(false);
        }
    }

    public override void Close()
    {
        base.Close();
    }


}
