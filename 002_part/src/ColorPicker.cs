using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Picks a colour: the hue from the HueRing, saturation and value from the ColorCircle's marker.
/// </summary>
public class ColorPicker : MonoBehaviour
{
    public GameObject root;
    public Toggle toggle;
    public HueRing hueRing;
    public ColorCircle colorCircle;

    public delegate void ValueChanged(Color color);
    public ValueChanged OnValueChanged;

    /// <summary>
    /// Places the pickers on the colour without showing the picker or raising OnValueChanged.
    /// </summary>
    public void SetColor(Color color)
    {
        throw new NotImplementedException("[3/8]");
    }
}
