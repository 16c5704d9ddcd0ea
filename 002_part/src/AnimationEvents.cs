/*
 * Gives animation events a method that closes the UITips popup.
 */
using DG.Tweening.Plugins;
using UnityEngine;

public class AnimationEvents : MonoBehaviour
{
    public void CloseUITips()
    {
        UIPopBase< UITips>.Instance.Close();
    }
}
