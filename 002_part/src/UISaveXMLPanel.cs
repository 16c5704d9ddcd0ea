/*
 * Asks for a save name, passes it to a callback on confirm or No, and clears it whenever the panel
 * closes.
 */
using TMPro;
using UnityEngine.UI;
/// <summary>
/// 保存文件面板
/// </summary>
public class UISaveXMLPanel : UIPopBase<UISaveXMLPanel>
{
    public Text tips;
    public Button Yes;
    public Button No;
    public Button Cancel;
    public TMP_InputField NamingXML;
    private System.Action<bool, string> cb;
    private System.Action cancel;

    public void Show(System.Action<bool, string> cb, System.Action cancel = null, PopType popType = PopType.SaveCancelNo)
    {
        base.Show();
        tips.text = Language.GetTips("ArchiveName");
        this.cb = cb;
        this.cancel = cancel;
        // The SaveCancel type hides the No button.
        No.gameObject.SetActive(popType != PopType.SaveCancel);
    }

    public void OnComfirm()
    {
        if (cb != null)
        {
            // An empty name is refused with a tip and the panel stays open; a valid confirm also
            // leaves it open for the callback to close.
            if (!string.IsNullOrEmpty(NamingXML.text))
            {
                cb(true, NamingXML.text);
            }
            else
            {
                UITips.Instance.Show(Language.GetTips("NameEmpty"));
            }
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
            // No passes whatever name was typed, an empty one included.
            cb(false, NamingXML.text);
        }
        Close();
    }

    public override void Close()
    {
        base.Close();
        NamingXML.text = "";
    }
}
