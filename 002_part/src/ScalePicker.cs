using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Edits the current layer's scale by its x and y inputs; the lock toggle keeps their ratio.
/// </summary>
public class ScalePicker : MonoBehaviour
{
    public GameObject root;
    public Toggle toggle;
    public Toggle lockRatio;
    public TMP_InputField xInput;
    public TMP_InputField yInput;

    public delegate void ValueChanged(Vector3 scale);
    public ValueChanged OnValueChanged;

    public void SetScale(Vector3 scale)
    {
        throw new NotImplementedException("[3/8]");
    }

    public void SetScaleSilence(Vector3 scale)
    {
        throw new NotImplementedException("[3/8]");
    }
}
