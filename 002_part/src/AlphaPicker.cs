/*
 * Turns a percentage typed into a text field into an alpha from 0 to 1 and reports it through
 * OnValueChanged. The panel under root starts hidden, SetAlpha shows it, and submitting the field
 * hides it again and clears the toggle. SetAlphaSilence writes the field without firing the change
 * handler.
 */
using System;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class AlphaPicker : MonoBehaviour
{
    public delegate void ValueChanged(float alpha);

    public GameObject root;
    public ValueChanged OnValueChanged;
    public Toggle toggle;
    public TMP_InputField valueInput;

    private int value;
    private string valueString;

    private void Awake()
    {
        root.SetActive(false);
        valueInput.onSubmit.AddListener(OnSubmit);
        valueInput.onValueChanged.AddListener(InputValueChanged);
    }

    private void OnDestroy()
    {
        valueInput.onSubmit.RemoveListener(OnSubmit);
        valueInput.onValueChanged.RemoveListener(InputValueChanged);
    }

    /// <summary>
    /// Any text that fails to parse becomes 0, and values are kept within 0..100; 150 becomes 100,
    /// giving alpha 1.0.
    /// </summary>
    private void InputValueChanged(string valueString)
    {
        value = 0;
        int.TryParse(valueString, out value);

        value = Math.Max(0, Math.Min(value, 100));

        valueInput.text = value.ToString();

        // OnValueChanged is called without a null check, so a listener must be assigned before any
        // text change.
        OnValueChanged(value * 1.0f / 100);
    }


    public void SetAlpha(float alpha)
    {
        root.SetActive(true);
        SetAlphaSilence(alpha);
    }

    public void SetAlphaSilence(float alpha)
    {
        // The field shows a rounded percentage: alpha 0.456 becomes 45.6, which is shown as 46.
        valueInput.SetTextWithoutNotify(Math.Round(alpha * 100).ToString());
    }

    public void OnSubmit(string text)
    {
        toggle.isOn = false;
        root.SetActive(false);
    }
}
