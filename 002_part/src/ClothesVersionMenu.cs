using System;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// The version menu of the chosen style: one VersionMenuItem per version; a click loads that version.
/// </summary>
public class ClothesVersionMenu : MonoBehaviour
{
    public GameObject root;
    public VersionMenuItem itemTemplate;

    public Tweener TweenLeft()
    {
        throw new NotImplementedException("[2/8]");
    }
}
