/*
 * Shows upload progress as a percentage while it is subscribed to EventCenter.UploadProgress, from
 * Init until OnDestroy. The event handler only stores the text, and Update copies it to the label
 * when the two differ.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIUploadRatePanel : UIPopBase<UIUploadRatePanel>
{
    public Text tips;
    public Text rate;
    string rateText;
    public override void Init()
    {
        EventCenter.UploadProgress += UploadProgress;
        rate.text = rateText = "0%";
        base.Init();
    }

    private void UploadProgress(float current,float total)
    {
        // Rounded to two places, so 1.5 of 2 becomes 0.75 and shows as " 75%".
        rateText = $" {Math.Round(current/total,2)*100}%";
    }

    private void Update()
    {
        if (rate.text != rateText)
        {
            rate.text = rateText;
        }
    }

    public void Show(string msg)
    {
        tips.text = msg;
        rate.text = rateText = "0%";
        base.Show();
    }

    public override void Close()
    {
        base.Close();
    }

    private void OnDestroy()
    {
        EventCenter.UploadProgress -= UploadProgress;
    }
}
