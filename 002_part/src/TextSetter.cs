/*
 * On each enable, sets the attached label's text to the localized string for key. ExecuteAlways
 * makes this also happen in the editor.
 */
using UnityEngine;
using TMPro;

[ExecuteAlways]
public class TextSetter : MonoBehaviour
{
    public string key;

    void Set()
    {
        string text = Language.GetTips(key);
        UnityEngine.UI.Text uiText = GetComponent<UnityEngine.UI.Text>();
        TextMeshProUGUI tmpText = GetComponent<TextMeshProUGUI>();
        // When both components are present, the legacy Text is filled and the TextMeshPro label is
        // left unchanged.
        if (uiText)
        {
            uiText.StringEllipsis(text);
        }
        else if (tmpText)
        {
            tmpText.text = text;
        }
    }

    private void OnEnable()
    {
        Set();
    }
}
