using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The target side of a Follow: the Follow copies this object's chosen aspects onto its own.
/// </summary>
public class BeFollow : MonoBehaviour
{
    public Follow follow;

    private Image image;
    public Image Image
    {
        get
        {
            if (image == null)
            {
                image = GetComponent<Image>();
            }
            return image;
        }
    }
}
