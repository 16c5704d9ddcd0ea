using System.Collections;
using TMPro;
using UnityEngine;

/// <summary>
/// 消息提示
/// </summary>
public class UITips : UIPopBase<UITips>
{
    public TextMeshProUGUI tips;
    public float endY = 100;
    public float duration = 1f;
    public Animation moveToUpAnimation;
    /// <summary>
    /// Messages are queued so that each one is shown only after the previous one has had its
    /// display time plus 0.2 seconds.
    /// </summary>
    Queue queue = new Queue();
    float curTime;

    public override void Init()
    {
    }



    private void Update()
    {
        if (queue.Count>0)
        {
            // 根据显示时间限制显示效果
            if(Time.realtimeSinceStartup - curTime> duration + 0.2f)
            {
                var str = queue.Dequeue() as string;
                _Show(str);
                curTime = Time.realtimeSinceStartup;
            }
        }
    }

    public void Show(string msg)
    {
        // The popup is opened before the message is queued; Update then takes the message off the
        // queue.
        base.Show();
        queue.Enqueue(msg);
    }

    void _Show(string msg)
    {
        // The popup is opened again (the previous message's clip closed it) and the root moved back
        // to the origin before the rise animation plays, so each message starts from the same place.
        base.Show();
        root.transform.localPosition = Vector3.zero;
        tips.text = msg;
        moveToUpAnimation.Play();
    }

    public override void Close()
    {
        base.Close();
    }
}
