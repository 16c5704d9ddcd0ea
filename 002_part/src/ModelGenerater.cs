/*
 * Builds the 3D clothes model for a chosen style version. Each request path (sex menu, version
 * menu, XML import, style click) cancels the pending request, destroys the previous models,
 * records style, part and clothes, and then calls DownLoadAndCreateModel. That method fetches
 * missing Addressables dependencies behind a progress panel, then Load instantiates the preview
 * model, the part model keyed by the resource name plus _A and, for springbone versions, an export
 * model keyed with _B, keeping every load handle so the next clear releases it. The renderers
 * collected by Load switch between the edit render texture and the original texture. EventCenter
 * delegates are set in Awake and cleared in OnDestroy.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.ResourceManagement.AsyncOperations;
using System.Threading.Tasks;
using System.Linq;
using LogSDK;
using System.Threading;
using DG.Tweening;

public class ModelGenerater : MonoBehaviour
{
	public Transform root;
	public Transform previewRoot;
	public Transform partRoot;
	public Transform exportRoot;
	public Camera rt_camera;
	public ClothesEditMenu clothesEditMenu;

	/// <summary>
	/// Renderers of the preview model and, when loaded, the _B export model; an entry is null when
	/// a model has no Renderer.
	/// </summary>
	private List<Renderer> modelRenders = new List<Renderer>();
	private Texture oriTexture;
	private string part;
	private string clothes;
	/// <summary>
	/// ID of the version last requested, -1 before any; the request handlers compare it to skip
	/// reloading the same version.
	/// </summary>
	private int versionId = -1;
	private CancellationTokenSource source = new CancellationTokenSource();

	private TaskCompletionSource<bool> completionSource = new TaskCompletionSource<bool>();
	private Tweener moveTween;
	private Style style;
	private List<AsyncOperationHandle> loadHandles = new List<AsyncOperationHandle>();

	public Texture OriTexture => oriTexture;

	/// <summary>
	/// Every transform under the first child of partRoot, with that child itself dropped because
	/// GetComponentsInChildren lists it first. partRoot needs a child, such as the _A model Load
	/// puts there.
	/// </summary>
	public List<Transform> Parts
	{
		get
		{
			List<Transform> transforms = partRoot.GetChild(0).GetComponentsInChildren<Transform>().ToList();
			transforms.RemoveAt(0);
			return transforms;
		}
	}

	/// <summary>
	/// Names of the Parts transforms, in the same order.
	/// </summary>
	public List<string> PartImages
	{
		get
		{
			List<string> partImages = new List<string>();
			Parts.ToList().ForEach(_part =>
			{
				partImages.Add(_part.name);
			});
			return partImages;
		}
	}


	/// <summary>
	/// Each handler takes an EventCenter slot by assignment, so only the most recently woken
	/// ModelGenerater answers those events.
	/// </summary>
	private void Awake()
	{
		EventCenter.GenerateModelWithSexAsync = OnSexMenuClick;
		EventCenter.GenerateModelWithXmlAsync = OnImportXml;
		EventCenter.GenerateModelWithVersionAsync = OnVersionMenuClick;
		EventCenter.GenerateModelAsync = OnStyleClick;
	}

	private void OnDestroy()
	{
		EventCenter.GenerateModelWithSexAsync = null;
		EventCenter.GenerateModelWithXmlAsync = null;
		EventCenter.GenerateModelWithVersionAsync = null;
		EventCenter.GenerateModelAsync = null;
	}

	/// <summary>
	/// Returns false without reloading when style is null or its current version ID equals the last
	/// one loaded, even if the style object differs.
	/// </summary>
	private async Task<bool> OnVersionMenuClick(string part, string clothes, Style style)
	{
		if (style == null || versionId == style.CurrentSelectVersion.ID) return false;
		source.Cancel();
		ClearOldModel();
		await Task.Yield();
		versionId = style.CurrentSelectVersion.ID;
		this.style = style;
		this.part = part;
		this.clothes = clothes;
		return await DownLoadAndCreateModel(clothes);
	}

	private async Task<bool> OnSexMenuClick(string part, string clothes, Style style)
	{
		// && binds tighter than ||, so this skips only when the style is null or both the style
		// object and its version match the last load. This path also moves both cameras for the
		// version.
		if (style == null || this.style == style && versionId == style.CurrentSelectVersion.ID) return false;
		source.Cancel();
		ClearOldModel();
		await Task.Yield();
		VirtualCamera.Instance.ShowVirtualCamera(style.CurrentSelectVersion.VCPreview, true);
		VirtualCameraForScreenshot.Instance.AdjustCamera(style.CurrentSelectVersion);
		versionId = style.CurrentSelectVersion.ID;
		this.style = style;
		this.part = part;
		this.clothes = clothes;
		return await DownLoadAndCreateModel(clothes);
	}

	/// <summary>
	/// Reloads even when the same version is already shown; style is read without a null test, so
	/// it must be non-null.
	/// </summary>
	private async Task<bool> OnImportXml(string part, string clothes, Style style)
	{
		source.Cancel();
		ClearOldModel();
		await Task.Yield();
		versionId = style.CurrentSelectVersion.ID;
		this.style = style;
		this.part = part;
		this.clothes = clothes;
		return await DownLoadAndCreateModel(clothes);
	}

	private async Task<bool> OnStyleClick(string part, ClothesStyle clothesStyle)
	{
		// The style's Default drives the load, and clothes becomes that version's ResourceName
		// rather than a passed value.
		Style style = clothesStyle.Default;

		if (style == null || this.style == style && versionId == style.CurrentSelectVersion.ID) return false;
		source.Cancel();
		ClearOldModel();
		await Task.Yield();
		versionId = style.CurrentSelectVersion.ID;
		this.style = style;
		this.part = part;
		clothes = clothesStyle.Default.CurrentSelectVersion.ResourceName;
		return await DownLoadAndCreateModel(clothes);
	}

	/// <summary>
	/// 下载可选ResourceName并生成对应模型
	/// </summary>
	private async Task<bool> DownLoadAndCreateModel(string respurceName)
	{
		// respurceName only picks what to download; Load reads part and clothes from the fields
		// and its asset keys from style. Returns false when the download fails or a newer request
		// cancelled this one meanwhile.
		bool downLoadAndCreateIsOk = true;
		// A fresh source per request, made before its download; Cancel on it by the next request
		// skips the Load, or stops a pending Load at the next ThrowIfCancellationRequested.
		source = new CancellationTokenSource();
		CancellationToken token = source.Token;
		if (!Utils.DependenceAssetBundleIsDownLoad(respurceName))
		{
			downLoadAndCreateIsOk = await DownLoadDepences(respurceName);
		}

		if (downLoadAndCreateIsOk && !token.IsCancellationRequested)
		{
			bool isOk = await Load((part, clothes, token));

			// In edit mode the menu is entered and the render texture applied even when Load
			// returned false.
			if (Common.ACTIONTYPE == ActionType.Edit)
			{
				await clothesEditMenu.EnterEditMode();
				OnEditModel();
			}

			return isOk;
		}
		else return false;
	}

	/// <summary>
	/// 全量下载指定资源
	/// </summary>
	public async Task<bool> DownLoadDepences(string key)
	{
		// Polls the handle on each yield, sending downloaded and total bytes to
		// EventCenter.UploadProgress, and returns true only for a Succeeded status, with any
		// exception giving false. The progress panel is closed on every path.
		bool isOk = false;
		Log.log(string.Format("Prepare To DownLoad {0}'s Dependence", key));
		try
		{
			UIPopBase<UIUploadRatePanel>.Instance.Show(Language.GetTips("NowLoading"));

			// false keeps the handle from being released automatically, so its Status can still be
			// read after IsDone; it is released by hand below.
			AsyncOperationHandle downLoadHandle = Addressables.DownloadDependenciesAsync(key, false);

			while (!downLoadHandle.IsDone)
			{
				DownloadStatus status = downLoadHandle.GetDownloadStatus();
				EventCenter.UploadProgress(1f * status.DownloadedBytes, 1f * status.TotalBytes);
				await Task.Yield();
			}

			isOk = downLoadHandle.Status == AsyncOperationStatus.Succeeded ? true : false;
			Addressables.Release(downLoadHandle);

			if (isOk)
			{
				Log.log(string.Format("DownLoad {0}'s Dependence Completed", key));
			}
			else
			{
				Log.warning(string.Format("DownLoad {0}'s Dependence Failed", key));
			}
		}
		catch
		{
			isOk = false;
			Log.warning(string.Format("DownLoad {0}'s Dependence Failed", key));
		}
		UIPopBase<UIUploadRatePanel>.Instance.Close();
		return isOk;
	}

	private void ClearOldModel()
	{
		// Cleared so the edit-texture swaps no longer touch renderers of the old models.
		modelRenders.Clear();
		// The loaded assets of the models being replaced are done with.
		loadHandles.ForEach(Addressables.Release);
		loadHandles.Clear();
		// Destroy takes effect at the end of the frame, so the children stay in place while the
		// loop walks indices downward.
		int childCount = previewRoot.childCount;
		while (childCount > 0)
		{
			Destroy(previewRoot.GetChild(--childCount).gameObject);
		}
		childCount = partRoot.childCount;
		while (childCount > 0)
		{
			Destroy(partRoot.GetChild(--childCount).gameObject);
		}
		childCount = exportRoot.childCount;
		while (childCount > 0)
		{
			Destroy(exportRoot.GetChild(--childCount).gameObject);
		}
	}

	/// <summary>
	/// request carries part, clothes and this request's token. The preview model, its texture and
	/// the _A model all use the current version's ResourceName as key, the texture sharing the
	/// preview's key. Cancellation is checked after each await from the texture onward, so a
	/// cancelled request stops before placing _A or _B, though the preview is already placed by
	/// then. Any exception, cancellation included, is logged and gives false.
	/// </summary>
	public async Task<bool> Load((string, string, CancellationToken) request)
	{
		bool isSuccessed = false;

		try
		{
			clothes = request.Item2;
			part = request.Item1;

			// An unknown resource key skips all loading and returns false.
			if (Utils.AddressablesHasKey(style.CurrentSelectVersion.ResourceName))
			{
				AsyncOperationHandle<GameObject> previewHandle = Addressables.LoadAssetAsync<GameObject>(style.CurrentSelectVersion.ResourceName);
				loadHandles.Add(previewHandle);
				GameObject previewModel = Instantiate(await previewHandle.Task, previewRoot);
				previewModel.name = previewModel.name.Replace("(Clone)", "");
				previewModel.transform.localScale = Vector3.one;
				previewModel.transform.localRotation = Quaternion.Euler(Vector3.zero);
				previewModel.transform.localPosition = Vector3.zero;

				Renderer render = previewModel.GetComponent<Renderer>();

				if (render == null)
				{
					render = previewModel.GetComponentInChildren<Renderer>();
				}
				// render may be null; the edit-texture loops skip null entries.
				modelRenders.Add(render);

				ChangeLayer(previewModel.transform, "3DModel");

				// Points at the preview here and is replaced by the export model when one loads.
				Common.Instance.WholeModel = previewModel;

				AsyncOperationHandle<Texture> textureHandle = Addressables.LoadAssetAsync<Texture>(style.CurrentSelectVersion.ResourceName);
				loadHandles.Add(textureHandle);
				// Kept so BackFromEditModel can restore it after edit mode.
				oriTexture = await textureHandle.Task;

				request.Item3.ThrowIfCancellationRequested();

				AsyncOperationHandle<GameObject> modelAHandle = Addressables.LoadAssetAsync<GameObject>(style.CurrentSelectVersion.ResourceName + "_A");
				loadHandles.Add(modelAHandle);
				GameObject modelAPrefab = await modelAHandle.Task;
				request.Item3.ThrowIfCancellationRequested();
				GameObject modelA = Instantiate(modelAPrefab, partRoot);
				modelA.name = modelA.name.Replace("(Clone)", "");
				modelA.transform.localScale = Vector3.one;
				modelA.transform.localRotation = Quaternion.Euler(Vector3.zero);
				modelA.transform.localPosition = Vector3.zero;

				ChangeLayer(modelA.transform, "3DModel");

				// Only springbone versions get the _B model, under exportRoot on the ForExport
				// layer, and its renderer joins modelRenders too.
				if (style.CurrentSelectVersion.Springbone)
				{
					AsyncOperationHandle<GameObject> modelBHandle = Addressables.LoadAssetAsync<GameObject>(style.CurrentSelectVersion.ResourceName + "_B");
					loadHandles.Add(modelBHandle);
					GameObject modelBPrefab = await modelBHandle.Task;
					request.Item3.ThrowIfCancellationRequested();
					GameObject modelB = Instantiate(modelBPrefab, exportRoot);
					modelB.name = modelB.name.Replace("(Clone)", "");
					modelB.transform.localScale = Vector3.one;
					modelB.transform.localRotation = Quaternion.Euler(Vector3.zero);
					modelB.transform.localPosition = Vector3.zero;

					ChangeLayer(modelB.transform, "ForExport");

					render = modelB.GetComponent<Renderer>();
					if (render == null)
					{
						render = modelB.GetComponentInChildren<Renderer>();
					}
					modelRenders.Add(render);

					Common.Instance.WholeModel = modelB; 
				}	

				isSuccessed = true;
			}
		}
		catch (Exception e)
		{
			isSuccessed = false;
			if (e is OperationCanceledException)
			{
				Log.log("Load Model Be Canceled");
			}
			else
			{
				Log.log(string.Format("Model Load Exception,Message:{0}{1} StackTrace:{2}", e.Message, Environment.NewLine, e.StackTrace));
			}
		}

		return isSuccessed;
	}

	/// <summary>
	/// 模型上色
	/// </summary>
	public void OnEditModel()
	{
		// Reading .material gives each renderer its own material instance, so the render texture
		// goes onto that instance and not onto a shared material.
		modelRenders.ForEach(modelRender =>
		{
			if (modelRender != null)
			{
				modelRender.material.mainTexture = rt_camera.targetTexture;
			}
		});
	}

	public void BackFromEditModel()
	{
		modelRenders.ForEach(modelRender =>
		{
			if (modelRender != null)
			{
				modelRender.material.mainTexture = oriTexture;
			}
		});
	}

	/// <summary>
	/// 修改GameObject的layer属性以应用特定摄像机渲染
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="targetLayer"></param>
	private void ChangeLayer(Transform trans, string targetLayer)
	{
		// An unknown layer name logs and changes nothing; otherwise the layer is set on trans and
		// then recursively on every descendant.
		if (LayerMask.NameToLayer(targetLayer) == -1)
		{
			Debug.Log("Layer Not Exist,Please Add LayerName Manually");
			return;
		}

		trans.gameObject.layer = LayerMask.NameToLayer(targetLayer);

		foreach (Transform child in trans)
		{
			ChangeLayer(child, targetLayer);
		}
	}

	/// <summary>
	/// Unity calls OnPostRender only on scripts attached to a camera; in edit mode it reapplies the
	/// render texture to every non-null renderer.
	/// </summary>
	public void OnPostRender()
	{
		modelRenders.ForEach(modelRender =>
		{
			if (modelRender != null && Common.ACTIONTYPE == ActionType.Edit)
			{
				modelRender.material.mainTexture = rt_camera.targetTexture;
			}
		});
	}

	/// <summary>
	/// 平移至编辑模式
	/// </summary>
	public Tweener TweenLeft()
	{
		// Built once, paused and not auto-killed, so the same tween can play forward and later run
		// backwards in TweenRight. It moves root to local x -5.5 over 0.5 seconds, and the caller
		// has to play the returned tween.
		if (moveTween == null)
		{
			moveTween = root.transform.DOLocalMoveX(-5.5f, 0.5f).SetAutoKill(false).Pause();
		}

		return moveTween;
	}

	/// <summary>
	/// 平移至预览模式
	/// </summary>
	public void TweenRight()
	{
		// Throws if TweenLeft has never been called, as moveTween is still null.
		moveTween.PlayBackwards();
	}
}
