/*
 * Login popup whose confirm and no buttons report through a callback, with a looping animation
 * that can take the button text's place while work runs.
 */
using UnityEngine;
using UnityEngine.UI;

public class UILoginPopPanel : UIPopBase<UILoginPopPanel>
{
    public Text tips;
    public Text btnText;
    public InputField inputKey;
    public Animation ani;
    private System.Action<bool> cb;
    private System.Action cancel;
    public void Show(System.Action<bool> cb)
    {
        ani.wrapMode = WrapMode.Loop;
        this.cb = cb;
        base.Show();
    }

    /// <summary>
    /// Confirm keeps the panel open, unlike No and Cancel.
    /// </summary>
    public void OnComfirm()
    {
        if (cb != null)
        {
            cb(true);
        }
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
        // Closing restores the button text, hides the animation and clears both the key input and
        // the tip.
        base.Close();
        btnText.gameObject.SetActive(true);
        ani.gameObject.SetActive(false);
        inputKey.text = tips.text = "";
    }
    public void ShowLoading()
    {
        btnText.gameObject.SetActive(false);
        ani.gameObject.SetActive(true);
        ani.Play();
    }

    public void HideLoading()
    {
        btnText.gameObject.SetActive(true);
        ani.gameObject.SetActive(false);
    }

    public void StartUrl()
    {
        // The address opened comes from the language table.
        Application.OpenURL(Language.GetTips("SlSpaceLogin"));
    }
}
