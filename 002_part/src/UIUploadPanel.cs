/*
 * Runs the avatar upload form: clothing slots, a shared cover preview rendered by coverCamera, and
 * the checks and network calls that publish them. SelectGlb, SetAsGlbCover and DeleteGlb keep at
 * most one slot marked as cover and refresh the style flags and the upload button. Upload checks
 * the slots, then gets an avatar id for the name and fetches S3 credentials. It then uploads each
 * GLB in turn, saves the remote names with their sexes, and uploads a PNG rendered from the cover
 * camera. Progress goes out through EventCenter.UploadProgress, and a failure ends in a tip built
 * from the collected error text.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using LogSDK;
using System;

public class UIUploadPanel : UIPopBase<UIUploadPanel>
{
    public Camera coverCamera;
    public RawImage cover;
    public GameObject coverTips;
    public GameObject flagACG;
    public GameObject flagRealistic;
    public GameObject flagBoth;
    public GameObject coverPathError;
    public TMP_InputField avatarName;
    public Button uploadBtn;
    public Button resetBtn;
    public Animation loadingAni;

    public List<UIUploadItem> items = new List<UIUploadItem>();
    public List<BeFollow> beFollow = new List<BeFollow>();

    /// <summary>
    /// Lists the indices of filled slots whose path does not end in exactly ".glb" or whose file no
    /// longer exists; Upload colours these slots red.
    /// </summary>
    private List<int> glbInvalidPathIndex
    {
        get
        {
            return items.FindAll(item => item.ClothesInfo != null &&
                    (Path.GetExtension(item.GLBPath) != ".glb"
                    || !File.Exists(item.GLBPath)))
                    .Select(item => items.IndexOf(item)).ToList();
        }
    }
    /// <summary>
    /// True only when every filled slot shares one SameStyle value: [3, 3] gives one distinct value
    /// and passes, [3, 5] gives two and fails, and no filled slots gives zero and fails.
    /// </summary>
    private bool isSameStyle
    {
        get
        {
            var styles = new List<int>();
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].ClothesInfo != null)
                {
                    styles.Add(items[i].ClothesInfo.SameStyle);
                }
            }
            return styles.Distinct().ToList().Count == 1;
        }
    }

    /// <summary>
    /// Returns true at the first ResourceName already seen among filled slots, so any two slots
    /// with the same resource name block the upload.
    /// </summary>
    private bool isDuplicate
    {
        get
        {
            List<string> resourceNames = new List<string>();
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].ClothesInfo != null)
                {
                    //判断名字是否重复
                    var item = items[i].ClothesInfo.ResourceName;
                    if (resourceNames.IndexOf(item) < 0)
                    {
                        resourceNames.Add(item);
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            return false;

        }
    }

    /// <summary>
    /// Starts from a clean form each time the panel opens. The cover camera is pointed at the
    /// shared WebCoverRT here, which is the texture Upload later renders and reads back. With every
    /// slot reset, the upload button ends up disabled.
    /// </summary>
    public override void Show()
    {
        items.ForEach(item => item.Reset());
        flagACG.SetActive(false);
        flagRealistic.SetActive(false);
        flagBoth.SetActive(false);
        coverPathError.SetActive(false);
        avatarName.text = "";
        coverTips.SetActive(true);
        Common.Instance.WebCoverRT.name = "WebCoverRT";
        coverCamera.targetTexture = Common.Instance.WebCoverRT;
        UploadBtnEnable();
        base.Show();
    }
    void Update()
    {
        // Each frame, every BeFollow entry's follow runs FollowTarget again.
        beFollow.ForEach(item => item.follow.FollowTarget());
    }

    public override void Close()
    {
        Clear();
        base.Close();
    }

    public void SelectGlb(UIUploadItem item)
    {
        var sameStyle = -1;
        // The first filled slot's SameStyle is passed to the chooser, and -1 is passed while no
        // slot is filled.
        var same = items.Find(a => a.ClothesInfo != null);
        if (same)
        {
            sameStyle = same.SameStyle;
        }

        UIPopBase<UIChooseClothingPanel>.Instance.Show((glbPath, clothesInfo) =>
        {
            // This is checked when the chooser answers, before this slot is filled. The first
            // clothing chosen becomes the cover, loaded from the PNG beside its GLB, and a missing
            // PNG shows the path error and keeps the tip visible.
            if (!items.Any(g => g.ClothesInfo != null))
            {
                Texture2D tex;
                var sucess = LoaderManager.Instance.LoadTexture2DFromAbsolutePath(Path.ChangeExtension(glbPath, ".png"), out tex);
                if (sucess)
                {
                    cover.texture = tex;
                }
                coverPathError.SetActive(!sucess);
                coverTips.SetActive(!sucess);

                items.ForEach(h => h.UseAsAvatarCover = false);
                item.UseAsAvatarCover = true;
            }
            item.SetGlbInfo(glbPath, clothesInfo);
            RefreshCoverFlag();
            UploadBtnEnable();
        }, item.styleType, item.sex, sameStyle);
    }

    public void SetAsGlbCover(UIUploadItem item)
    {
        // Makes this slot the only cover. A slot without a PNG still becomes the cover but shows
        // the path error, and Upload then refuses to proceed.
        cover.texture = item.cover.texture as Texture2D;
        coverTips.SetActive(false);
        items.ForEach(b => b.UseAsAvatarCover = false);
        item.UseAsAvatarCover = true;
        coverPathError.SetActive(!item.HasCover);
        RefreshCoverFlag();
    }

    public void DeleteGlb(UIUploadItem item)
    {
        // The flag is read before Reset, which clears it.
        var useAsCover = item.UseAsAvatarCover;
        item.Reset();
        UploadBtnEnable();
        if (useAsCover)
        {

            // The cover passes to the first remaining filled slot; if none is left, the preview,
            // tip and flags return to their empty state.
            var g = items.Find(c => c.ClothesInfo != null);
            if (g)
            {
                g.UseAsAvatarCover = true;
                cover.texture = g.cover.texture;
                coverTips.SetActive(false);
                coverPathError.SetActive(!g.HasCover);
            }
            else
            {
                cover.texture = Resources.Load<Texture2D>(Common.Instance.AlphaTex);
                coverTips.SetActive(true);
                flagACG.SetActive(false);
                flagRealistic.SetActive(false);
                flagBoth.SetActive(false);
                coverPathError.SetActive(false);
            }
        }
        RefreshCoverFlag();
    }

    public async void Upload()
    {
        // An empty name stops at once; otherwise all four checks are computed before any of them
        // is reported.
        if (string.IsNullOrEmpty(avatarName.text))
        {
            UIPopBase<UITips>.Instance.Show(Language.GetTips("NameEmpty"));
            return;
        }
        UserData.CommonResult commonResult = new UserData.CommonResult();
        var invPaths = glbInvalidPathIndex;
        var sameStyle = isSameStyle;
        var duplicate = isDuplicate;
        var hasCover = items.Any(item => item.UseAsAvatarCover && item.HasCover);
        // Earlier red names are cleared first, so only slots that are still invalid turn red
        // below.
        items.ForEach(item => item.GlbValid());
        if (invPaths.Count <= 0 && sameStyle && !duplicate && hasCover)
        {
            UIPopBase<UIUploadRatePanel>.Instance.Show(Language.GetTips("Uploading"));
            //上传
            try
            {
                // Each step feeds the next: the avatar id goes into the credential check, and the
                // credentials go into every file upload.
                var gResult = await UserData.Instance.GetAvatarIdByFileName(avatarName.text);
                if (gResult.success)
                {
                    var s3CResult = await UserData.Instance.CheckS3Credentials(gResult.avatarId);
                    if (s3CResult.s3Credentials != null)
                    {
                        // upload glb file
                        List<UserData.ResultForUploadFile> results = new List<UserData.ResultForUploadFile>();
                        // Only filled slots are sent, in slot order, one awaited upload at a time,
                        // so results line up with _items by index.
                        var _items = items.FindAll(item => item.ClothesInfo != null);
                        for (int i = 0; i < _items.Count; i++)
                        {

                            var result = await UserData.Instance.UploadFileToS3Async(_items[i].GLBPath,
                                s3CResult.s3Credentials,
                                (total, current) =>
                                {
                                    Debug.Log($"uploading {current}-{total}");
                                    // Overall progress is the number of finished files plus this
                                    // file's fraction, out of the file count; halfway through the
                                    // second of two files reports 1.5 of 2, which the rate panel
                                    // shows as 75%.
                                    var filesDone = i * 1f;
                                    var fileCount = _items.Count * 1f;
                                    EventCenter.UploadProgress(current / (float)total + filesDone, fileCount);
                                }, (error) =>
                                {
                                    // Error messages accumulate line by line in errMeg and are
                                    // shown together at the end.
                                    commonResult.errMeg += (error + "\r\n");
                                    Log.warning($"{Language.GetTips("FaildUpload")},error message:{error}", useCache: Common.Instance.extMsg);
                                });
                            results.Add(result);
                        }
                        // A single upload without a remote path fails the whole attempt before
                        // anything is saved.
                        if (!results.Any(result => string.IsNullOrEmpty(result.remotePath)))
                        {
                            //添加资源到服务器
                            var remotePaths = results.ToList()
                                .Select(result => Path.GetFileName(result.remotePath)).ToList();
                            // Sexes are read again from each GLB's config, one per file, in the
                            // same order as remotePaths.
                            var sexs = _items.Select(item => Utils.GetSexFromConfigJson(item.GLBPath)).ToList();
                            var setting = ConfigSetting.GetOrCreateSettings();

                            // In test settings, Check compares both lists with the local paths and
                            // logs an error on a mismatch.
                            if (setting.Test)
                            {
                                var glbPaths = _items.Select((item, index) => item.GLBPath).ToList();
                                Check(glbPaths, remotePaths, sexs);
                            }

                            var sResult = await UserData.Instance.SaveResourceAsync(remotePaths, sexs, gResult.avatarId);
                            commonResult.success = sResult.success;

                            //上传头像
                            coverCamera.Render();
                            RenderTexture renderTexture = coverCamera.targetTexture;
                            RenderTexture.active = renderTexture;
                            Texture2D t2D = new Texture2D(renderTexture.width, renderTexture.height);
                            t2D.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
                            t2D.Apply();
                            var coverPng = t2D.EncodeToPNG();
                            Destroy(t2D);
                            var pResult = await UserData.Instance.UploadAvatarCover(coverPng, avatarName.text, gResult.avatarId);
                            // Success requires both the resource save and the cover upload to
                            // succeed.
                            commonResult.success &= pResult.success;
                        }
                        else
                        {
                            commonResult.success = false;
                        }
                    }
                    else
                    {
                        commonResult.success = false;
                        commonResult.errMeg += s3CResult.errMsg;
                        // When gResult marks the avatar as new, it is deleted after the credential
                        // failure.
                        if (gResult.isNew)
                        {
                            await UserData.Instance.DeleteAvatar(gResult.avatarId);
                        }
                    }
                }
                else
                {
                    commonResult.success = false;
                }
            }
            catch (Exception e)
            {
                // An exception anywhere in the chain is logged as a warning and marks the attempt
                // as failed, rather than leaving this method.
                Log.warning($"found error when upload file! error:{e.Message}", useCache: Common.Instance.extMsg);
                commonResult.success = false;
            }
            await Task.Yield();
            Analyser.PrintPoint(Analyser.AnalysePoint.UploadGLB);
            // A warning is logged whenever some error text was collected, even if the attempt
            // still succeeded.
            if (commonResult.errMeg != null)
            {
                Log.warning($"upload file {commonResult.success} {commonResult.errMeg}", useCache: Common.Instance.extMsg);
            }
            else
            {
                Log.log($"upload file {commonResult.success} {commonResult.errMeg}", useCache: Common.Instance.extMsg);
            }
            UIPopBase<UIUploadRatePanel>.Instance.Close();
            if (!commonResult.success)
            {
                // Shows the collected error text if there is any, and otherwise a generic failure
                // tip.
                UIPopBase<UITips>.Instance.Show(commonResult.errMeg != null ?
                    commonResult.errMeg : Language.GetTips("FaildUpload"));
            }
        }
        else
        {
            // Only one reason is reported, in this order: missing cover, invalid GLB paths, then
            // mixed styles or duplicate names.
            if(!hasCover)
            {
                UIPopBase<UITips>.Instance.Show(Language.GetTips("ErrorPng"));
                coverPathError.SetActive(true);
            }
            else if (invPaths.Count > 0)
            {
                //显示文件校验没有通过
                UIPopBase<UITips>.Instance.Show(Language.GetTips("ErrorGlb"));
                invPaths.ForEach(i => items[i].GlbInvalid());
                coverPathError.SetActive(false);
            }
            else if (!sameStyle | duplicate)
            {
                coverPathError.SetActive(false);
                UIPopBase<UITips>.Instance.Show(Language.GetTips("ErrorPrompt"));
            }
        }

        UploadBtnEnable();
        // On success, Close clears the form before the popup offers to open the SlSpace link.
        if (commonResult.success)
        {
            Close();
            //弹窗提示
            UIPopBase<UIPopPanel>.Instance.Show(b =>
            {
                if (b) Application.OpenURL(Language.GetTips("SlSpace")); 
            },
             null,
             Language.GetTips("SuccessUpload"),
             Language.GetTips("ViewInSL"),
             PopType.SaveCancel);
        }
    }

    public void Clear()
    {
        items.ForEach(i => i.Reset());
        cover.texture = Resources.Load<Texture2D>(Common.Instance.AlphaTex);
        coverTips.SetActive(true);
        flagACG.SetActive(false);
        flagRealistic.SetActive(false);
        flagBoth.SetActive(false);
        avatarName.text = "";
    }

    public void ShowReadMe()
    {
        UIPopBase<UIPopReadMePanel>.Instance.Show();
    }

    void UploadBtnEnable()
    {
        // Upload becomes possible as soon as any slot is filled.
        uploadBtn.interactable = items.Any(item => item.ClothesInfo != null);
    }

    void RefreshCoverFlag()
    {
        // hasCover takes the HasCover of the slot marked as cover, so every flag stays off while
        // that slot lacks a PNG or no slot is marked.
        var hasCover = false;
        var styleTypes = new List<int>();
        for (int i = 0; i < items.Count; i++)
        {
            if (items[i].ClothesInfo != null)
            {
                // Counts distinct StyleType values: two values show the "both" flag, and a single
                // Cartoon or Western value shows the ACG or realistic flag.
                styleTypes.Add((int)items[i].ClothesInfo.StyleType);
            }
            if (items[i].UseAsAvatarCover)
            {
                hasCover = items[i].HasCover;
            }
        }
        styleTypes = styleTypes.Distinct().ToList();
        flagBoth.SetActive(hasCover && styleTypes.Count == 2);
        flagACG.SetActive(hasCover && styleTypes.Count == 1 && styleTypes[0] == (int)StyleType.Cartoon);
        flagRealistic.SetActive(hasCover && styleTypes.Count == 1 && styleTypes[0] == (int)StyleType.Western);
    }
    bool Check(List<string> _glbPaths,List<string> fileNames,List<string> sexs)
    {
        // Passes when the three lists have the same length and, at each index, the remote name
        // contains the local file name and the sex read again from the GLB matches the saved one.
        var pass = _glbPaths.Count == fileNames.Count && _glbPaths.Count==sexs.Count;
        if (pass)
        {
            for (int i = 0; i < _glbPaths.Count; i++)
            {
                Debug.Log(_glbPaths[i]);
                if(!fileNames[i].Contains(Path.GetFileName(_glbPaths[i]))|| Utils.GetSexFromConfigJson(_glbPaths[i])!=sexs[i])
                {
                    pass = false;
                    break;
                }
            }
        }
        if (!pass)
        {
            Debug.LogError("upload data error");
        }
        return pass;
    }


    public  void OpenURL()
    {
        Application.OpenURL(Language.GetTips("SlSpace"));
    }
}
