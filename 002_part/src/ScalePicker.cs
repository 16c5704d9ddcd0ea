/*
 * Edits a scale through two text inputs. Each change parses its input into the stored scale. When
 * Common.Instance.LockRatio is set, it derives the other axis from the shared AspectRatioForScale,
 * then raises OnValueChanged with the whole vector. SetScale opens the panel, and SetScaleSilence
 * only writes the inputs without notification, so neither reaches the change handlers. Submitting
 * either input unchecks the toggle and hides the panel.
 */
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

    /// <summary>
    /// Keeps both axes between edits, so a change to x sends the y last set or parsed; z passes
    /// through from SetScale untouched.
    /// </summary>
    private Vector3 scale = Vector3.one;

    private void Awake()
    {
        xInput.onSubmit.AddListener(OnSubmit);
        yInput.onSubmit.AddListener(OnSubmit);
        xInput.onValueChanged.AddListener(XValueChanged);
        yInput.onValueChanged.AddListener(YValueChanged);
        lockRatio.onValueChanged.AddListener(OnLockRatio);
    }

    private void Start()
    {
        root.SetActive(false);
    }

    private void OnDestroy()
    {
        xInput.onSubmit.RemoveListener(OnSubmit);
        yInput.onSubmit.RemoveListener(OnSubmit);
        xInput.onValueChanged.RemoveListener(XValueChanged);
        yInput.onValueChanged.RemoveListener(YValueChanged);
        lockRatio.onValueChanged.RemoveListener(OnLockRatio);
    }

    /// <summary>
    /// Text that does not parse gives 0. With the ratio locked, y follows x.
    /// </summary>
    private void XValueChanged(string value)
    {
        float.TryParse(value, out scale.x);
        if (Common.Instance.LockRatio)
        {
            // The ratio is x over y: with AspectRatioForScale 2, typing 3 in x sets y to 1.5.
            scale.y = scale.x / Common.Instance.AspectRatioForScale;
            // Written without notification so YValueChanged does not run and derive x back from
            // the rounded y.
            yInput.SetTextWithoutNotify(MathF.Round(scale.y, 2).ToString());
        }
        OnValueChanged(scale);
    }

    private void YValueChanged(string value)
    {
        float.TryParse(value, out scale.y);
        if (Common.Instance.LockRatio)
        {
            scale.x = scale.y * Common.Instance.AspectRatioForScale;
            xInput.SetTextWithoutNotify(MathF.Round(scale.x, 2).ToString());
        }
        OnValueChanged(scale);
    }

    /// <summary>
    /// Locking keeps the x:y ratio of the scale at that moment.
    /// </summary>
    private void OnLockRatio(bool isOn)
    {
        Common.Instance.LockRatio = isOn;
        // A zero y would divide by zero, so the ratio falls back to 1 and the axes then follow
        // each other one to one.
        Common.Instance.AspectRatioForScale = scale.y != 0 ? scale.x / scale.y : 1f;
    }

    public void SetScale(Vector3 scale)
    {
        root.SetActive(true);
        SetScaleSilence(scale);
    }

    public void SetScaleSilence(Vector3 scale)
    {
        this.scale = scale;
        xInput.SetTextWithoutNotify(MathF.Round(scale.x, 2).ToString());
        yInput.SetTextWithoutNotify(MathF.Round(scale.y, 2).ToString());
    }

    public void OnSubmit(string text)
    {
        toggle.isOn = false;
        root.SetActive(false);
    }
}
