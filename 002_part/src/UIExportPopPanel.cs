/*
 * Asks for an export name while showing the camera's render texture as a preview, and reports the
 * choice through a callback.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIExportPopPanel : UIPopBase<UIExportPopPanel>
{
    public Button Yes;
    public Button Cancel;
    public TMP_InputField NamingGlbAndCover;
    public RawImage cover;
    private System.Action<bool, string> cb;
    private System.Action cancel;
    public void Show(Camera camera, System.Action<bool, string> cb, System.Action cancel)
    {
        base.Show();
        cover.texture = camera.targetTexture;
        this.cb = cb;
        this.cancel = cancel;
    }

    /// <summary>
    /// Confirm leaves the panel open, so the callback decides when to close it; No and Cancel close
    /// it themselves.
    /// </summary>
    public void OnComfirm()
    {
        if (cb != null)
        {
            cb(true, NamingGlbAndCover.text);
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
            cb(false, NamingGlbAndCover.text);
        }
        Close();
    }

    public override void Close()
    {
        // The name field is cleared on every close.
        base.Close();
        NamingGlbAndCover.text = "";
    }
}
