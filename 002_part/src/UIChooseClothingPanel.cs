/*
 * Lists exported .glb clothes that match a style and sex, optionally also a same-style value, and
 * hands the chosen path and ClothesInfo to the caller. Show cancels any running refresh and starts
 * a new one, which reads the info for each file, filters, and fills reusable ChooseClothesItem
 * entries while reporting progress. Entries are shown only once the whole list is filled.
 * Selection is single, and Close cancels the work and hides every entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using static LogSDK.LogBaseObject;

public class UIChooseClothingPanel : UIPopBase<UIChooseClothingPanel>
{
    public ChooseClothesItem templete;
    public Transform content;
    public GameObject tips;
    private System.Action<string, ClothesInfo> Confirm;

    private List<ChooseClothesItem> items = new List<ChooseClothesItem>();

    private Dictionary<string, ClothesInfo> glbInfoDic = new Dictionary<string, ClothesInfo>();
    private CancellationTokenSource cancel= new CancellationTokenSource();
    public override void Init()
    {
        //首个item做模版
        items.Add(templete);
        base.Init();
    }

    public void Show(Action<string, ClothesInfo> confirm, StyleType styleType, Sex sex,int sameStyle=-1)
    {
        // The old refresh sees its token cancelled at its next check and stops, so only the newest
        // list is built.
        cancel.Cancel();
        cancel = new CancellationTokenSource();
        Confirm = confirm;
        base.Show();
        // Not awaited; errors and cancellation are handled inside RefreshList.
        RefreshList(styleType,sex,sameStyle,cancel.Token);
    }

    private async Task RefreshList(StyleType styleType, Sex sex,int sameStyle,CancellationToken token)
    {
        try
        {
            UIUploadRatePanel.Instance.Show(Language.GetTips("NowLoading"));
            glbInfoDic.Clear();
            token.ThrowIfCancellationRequested();
            var list = Utils.GetAllExportedFilePaths("*.glb");
            await Task.Yield();
            for (int i = 0; i < list.Count; i++)
            {
                token.ThrowIfCancellationRequested();

                string resourceName = Utils.GetClothesName2(list[i]);
                await Task.Yield();
                token.ThrowIfCancellationRequested();

                var clothesInfo = Utils.GetClothesInfoByResourceName(resourceName);
                await Task.Yield();
                token.ThrowIfCancellationRequested();
                if (clothesInfo != null)
                {
                    glbInfoDic.Add(list[i], clothesInfo);
                }
                else
                {
                    LogSDK.Log.warning($"Can Not Get ClothesInfo Fron Path:{list[i]}{Environment.NewLine} ResourceName: {resourceName}", false, Common.Instance.extMsg);
                }
                // The scan fills the first 66% of the bar: with 10 files, i = 5 reports 3.3 of 10.
                EventCenter.UploadProgress(0.66f* i, 1f* list.Count);
            }
            token.ThrowIfCancellationRequested();
            // -1 accepts any same-style value; otherwise entries must also match it exactly.
            if (sameStyle == -1)
            {
                glbInfoDic = glbInfoDic.ToList().FindAll(p =>
                p.Value.StyleType == styleType && p.Value.Sex == sex).ToDictionary(p => p.Key, p => p.Value);
            }
            else
            {
                glbInfoDic = glbInfoDic.ToList().FindAll(p => 
                p.Value.StyleType == styleType && p.Value.Sex == sex && p.Value.SameStyle==sameStyle).ToDictionary(p => p.Key, p => p.Value);
            }

            await Task.Yield();
            token.ThrowIfCancellationRequested();

            tips.SetActive(glbInfoDic.Count <= 0);


            int index = 0;
            foreach (var keyValue in glbInfoDic)
            {
                if (index < items.Count)
                {
                    // items[0] is the template itself, so it is reused as the first entry.
                    await items[index].SetInfo(keyValue.Key, keyValue.Value);
                }
                else
                {
                    ChooseClothesItem item = Instantiate(templete);
                    item.transform.SetParent(content,false);
                    await item.SetInfo(keyValue.Key, keyValue.Value);
                    // New entries stay hidden while the list fills; the loops below then show
                    // exactly the first Count entries and hide the rest.
                    item.gameObject.SetActive(false);
                    items.Add(item);
                }
                index++;
                // Filling covers the last 34%: with 4 matches, the second entry reports 2.64 +
                // 0.68 = 3.32 of 4.
                EventCenter.UploadProgress(0.66f * glbInfoDic.Count + 0.34f * index, 1f* glbInfoDic.Count);

            }
            for (int i = 0; i < glbInfoDic.Count; i++)
            {

                items[i].gameObject.SetActive(true);
            }
            for (int i = glbInfoDic.Count; i < items.Count; i++)
            {

                items[i].gameObject.SetActive(false);
            }
        
        }
        catch(Exception e)
        {
            // Cancellation arrives here as OperationCanceledException and is logged like any other
            // error.
            LogSDK.Log.warning($"Found Error When RefreshList,Err:{e.Message}{Environment.NewLine}{e.StackTrace}", false, Common.Instance.extMsg);
        }
        finally
        {
            // Runs on success, failure and cancellation; a refresh that a newer Show replaced
            // leaves the loading panel to the newer one.
            if (token == cancel.Token)
                UIPopBase<UIUploadRatePanel>.Instance.Close();
        }
    }

    public void SelectItem(ChooseClothesItem item)
    {
        // Only one entry is selected at a time.
        items.ForEach(a => a.Selected = false);
        item.Selected = true;
    }

    public void OnConfirm()
    {
        // Confirm fires only with a selected entry and a callback, and the panel then closes;
        // otherwise a tip is shown.
        ChooseClothesItem item = items.Find(item => item.Selected == true);
        if (item != null&&Confirm != null)
        {
            Confirm(item.GlbPath, item.ClothesInfo);
            Close();
        }
        else
        {
            UITips.Instance.Show(Language.GetTips("NoResourceSelected"));
        }
    }

    public override void Close()
    {
        // Cancelling stops a running refresh, and every entry, template included, is unselected
        // and hidden.
        cancel.Cancel();
        tips.SetActive(false);
        items.ForEach(item => { item.Selected = false; item.gameObject.SetActive(false); });
        base.Close();
    }
}
