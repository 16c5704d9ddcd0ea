/*
 * Base for popup panels: each subclass has one static Instance, set in Awake, and Show and Close
 * keep a shared count of open popups.
 */
using UnityEngine;

public abstract class UIPopBase<T> : MonoBehaviour where T : UIPopBase<T>
{
    private bool isShow = false;
    public GameObject root;
    private static T instance;
    public static T Instance
    {
        get { return instance; }
    }



    void Awake()
    {
        instance = this as T;
        Init();
    }

    public virtual void Init()
    {

    }

    public virtual void Show()
    {
        // Reshowing an open panel closes it first, so the count rises only once per open panel.
        if (isShow)
        {
            Close();
        }
        isShow = true;
        root.SetActive(true);
        transform.SetAsLastSibling();
        Common.Instance.PopPanelNumber += 1;
    }

    public virtual void Close()
    {
        isShow = false;
        root.SetActive(false);
        Common.Instance.PopPanelNumber -= 1;
        if (Common.Instance.PopPanelNumber < 0)
            Common.Instance.PopPanelNumber = 0;
    }
}
