using UnityEngine.UI;

/// <summary>
/// Extensions of the legacy UI Text.
/// </summary>
public static class TextExtensions
{
    /// <summary>
    /// Sets the text; where it is wider than the rect, cuts it and ends it with the ellipsis.
    /// </summary>
    public static void StringEllipsis(this Text text, string value, string ellipsis = "...")
    {
        text.text = value;
        float width = text.rectTransform.rect.width;
        for (int length = value.Length - 1; length >= 0 && text.preferredWidth > width; length--)
        {
            text.text = value.Substring(0, length) + ellipsis;
        }
    }
}
