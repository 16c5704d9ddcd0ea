/*
 * Read-me popup that relies only on the base show and close behaviour.
 */
using UnityEngine;

public class UIPopReadMePanel : UIPopBase<UIPopReadMePanel>
{
    #region 自身方法
    public override void Show()
    {
        base.Show();
    }
    #endregion

    #region web

    public override void Close()
    {
        base.Close();
    }
    #endregion
}
