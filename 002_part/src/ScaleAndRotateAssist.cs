/*
 * Fits a gizmo rect over the selected layer and writes gizmo edits back to that layer.
 * SetRectTransformByLayer must run first, because it stores the layer that CaculateAssist and both
 * SetRectTransform overloads read. It also points the caculater's follow target at that layer.
 * SetOnScale and SetOnRotate switch the Scaler and Rotater children as two exclusive groups.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ScaleAndRotateAssist : MonoBehaviour
{
    public Vector4 offsetLimit = new Vector4(20,20,20,20);
    public Follow caculater;
    public RotatePicker rotatePicker;
    public int extend = 20;

    List<Scaler> scalers = new List<Scaler>();
    List<Rotater> rotaters = new List<Rotater>();

    RectTransform rectTransform;


    Layer layer;

    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        scalers = GetComponentsInChildren<Scaler>().ToList();
        rotaters = GetComponentsInChildren<Rotater>().ToList();
    }

    public void SetOnRotate()
    {
        scalers.ForEach(scaler=>scaler.gameObject.SetActive(false));
        rotaters.ForEach( rotater => rotater.gameObject.SetActive(true));

    }
    public void SetOnScale()
    {
        scalers.ForEach(scaler => scaler.gameObject.SetActive(true));
        rotaters.ForEach(rotater => rotater.gameObject.SetActive(false));
    }

    public void SetRectTransformByLayer(Layer layer)
    {
        this.layer = layer;
        caculater.beFollow = layer.GetComponent<BeFollow>();
        CaculateAssist();
        caculater.FollowTarget();
    }

    public void CaculateAssist()
    {
        rectTransform.localRotation = Quaternion.Euler(layer.EulerAngle);
        rectTransform.anchoredPosition = layer.AnchoredPosition;
        // The gizmo is the layer's scaled size plus extend on each axis: size (100, 50) at a scale
        // of 2 with extend 20 gives (220, 120).
        rectTransform.sizeDelta = layer.SizeDelta * layer.Scale + Vector2.one*extend;
    }
    public void SetRectTransform(Vector2 anchoredPosition ,Vector2 sizeDelta)
    {
        if (!Common.Instance.LockRatio)
        {
            layer.AnchoredPosition = anchoredPosition;
        }
        // This undoes CaculateAssist, so (220, 120) becomes (100, 50) again; the position is taken
        // over only while the ratio lock is off.
        layer.SizeDelta = (sizeDelta- Vector2.one * extend) / layer.Scale;
    }

    public void SetRectTransform(Quaternion quaternion)
    {

        layer.EulerAngle = quaternion.eulerAngles;
        // SetRotate also makes the rotate picker's panel visible.
        rotatePicker.SetRotate(quaternion.eulerAngles);
    }

    public void FollowTarget()
    {
        caculater.FollowTarget();
    }
}
