/*
 * Copies chosen properties from a BeFollow target onto this object each time FollowTarget is
 * called. followType is a set of flags, and each set flag copies one group: transform values,
 * RectTransform layout, RawImage texture, Image sprite, Graphic colour, active state or sibling
 * index. With no target, nothing happens.
 */
using UnityEngine;
using UnityEngine.UI;

public class Follow : MonoBehaviour
{
    /// <summary>
    /// 跟随的类型
    /// </summary>
    [Enum]
    public FollowType followType = FollowType.Trans | FollowType.Raw;

    public BeFollow beFollow;

    public void FollowTarget()
    {
        if (beFollow == null)
        {
            return;
        }

        if ((followType & FollowType.Trans) == FollowType.Trans)
        {
            transform.localPosition = beFollow.transform.localPosition;
            transform.localRotation = beFollow.transform.localRotation;
            transform.localScale = beFollow.transform.localScale;
        }

        // This runs after the transform copy, so when both flags are set, the rect's position,
        // rotation and scale are the values that remain.
        if ((followType & FollowType.Rect) == FollowType.Rect)
        {
            var rect = beFollow.GetComponent<RectTransform>();
            var myRect = GetComponent<RectTransform>();
            myRect.anchoredPosition3D = rect.anchoredPosition3D;
            myRect.anchorMin = rect.anchorMin;
            myRect.anchorMax = rect.anchorMax;
            myRect.pivot = rect.pivot;
            // Rotation is copied in world space here, while the Trans flag copies local rotation.
            myRect.rotation = rect.rotation;
            myRect.localScale = rect.localScale;
            myRect.sizeDelta = rect.sizeDelta;
        }

        if ((followType & FollowType.Raw) == FollowType.Raw)
        {
            var raw = GetComponent<RawImage>();
            var beFollowRaw = beFollow.GetComponent<RawImage>();
            if (beFollowRaw.texture != raw.texture)
            {
                raw.texture = beFollowRaw.texture;
            }
        }

        if ((followType & FollowType.Image) == FollowType.Image)
        {
            var image = GetComponent<Image>();
            var beFollowImage = beFollow.GetComponent<Image>();
            if (image != null && beFollowImage != null && beFollowImage.sprite != image.sprite)
            {
                image.sprite = beFollowImage.sprite;
            }
        }

        if ((followType & FollowType.Color) == FollowType.Color)
        {
            var graphic = GetComponent<Graphic>();
            var beFollowGraphic = beFollow.GetComponent<Graphic>();
            graphic.color = beFollowGraphic.color;
        }

        if ((followType & FollowType.Active) == FollowType.Active)
        {
            // The target's activeInHierarchy becomes this object's own active flag, so a target
            // hidden only by its parent hides this object too.
            transform.gameObject.SetActive(beFollow.gameObject.activeInHierarchy);
        }

        if ((followType & FollowType.SiblingIndex) == FollowType.SiblingIndex)
        {
            transform.SetSiblingIndex(beFollow.transform.GetSiblingIndex());
        }
    }
}
