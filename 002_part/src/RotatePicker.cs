/*
 * Edits only the Z rotation through a text field inside a panel that starts hidden. Each edit
 * reports (0, 0, z) through OnValueChanged. SetRotate shows the panel, and submitting switches the
 * toggle off and hides the panel again.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RotatePicker : MonoBehaviour
{
    public GameObject root;
    public Toggle toggle;
    public TMP_InputField zInput;

    public delegate void ValueChanged(Vector3 eulerAngle);
    public ValueChanged OnValueChanged;

    private float z;

    private void Awake()
    {
        zInput.onSubmit.AddListener(OnSubmit);
        zInput.onValueChanged.AddListener(InputFieldValueChanged);
    }
    private void Start()
    {
        root.SetActive(false);
    }

    private void OnDestroy()
    {
        zInput.onValueChanged.RemoveListener(InputFieldValueChanged);
        zInput.onSubmit.RemoveListener(OnSubmit);
    }

    private void InputFieldValueChanged(string value)
    {
        zInput.text = value;
        z = 0;
        // TryParse writes 0 when parsing fails, so partial text such as "-" reports a rotation of
        // 0.
        float.TryParse(value, out z);
        OnValueChanged(new Vector3(0, 0, z));
    }

    public void SetRotate(Vector3 eulerAngle)
    {
        root.SetActive(true);
        SetRotateSilence(eulerAngle);
    }

    public void SetRotateSilence(Vector3 eulerAngle)
    {
        z = eulerAngle.z;
        // The text is rounded to one decimal and set without notify, so it does not echo back
        // through OnValueChanged; 45.678 shows as 45.7.
        zInput.SetTextWithoutNotify(MathF.Round(z,1).ToString());
    }

    public void OnSubmit(string text)
    {
        toggle.isOn = false;
        root.SetActive(false);
    }
}
