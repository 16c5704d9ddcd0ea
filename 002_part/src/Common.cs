/*
 * Lazily created singleton that holds shared app state: render textures and cameras for character
 * screenshots, the assembled model, the clothes style and info lists, the pop-up panel count and
 * the selected sex. Static members hold the log settings, regexes for style names and export
 * folders, and the export root path. The export root is read from PlayerPrefs when one was saved
 * and otherwise falls back to Application.persistentDataPath. ExportArchivePath is built on top of
 * ExportRootPath, so setting the root also moves the archive folder.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Amazon.S3;
using DG.Tweening;
using DIYAvatar;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Common类使用单例模式
/// </summary>
public class Common
{
		/// <summary>
		/// Backing field for Instance; it stays null until Instance is first read.
		/// </summary>
		private static Common _instance;

		/// <summary>
		/// SLS相关配置
		/// </summary>
		public const string project = "ugc-log";
		public const string logstore = "ugc-log-store";
		public const string endpoint = "us-east-1.log.aliyuncs.com";
		public const string defaultTopic = "ugc";
		public const string accesskeyId = "YOUR_ACCESS_KEY_ID";
		public const string accessKey = "YOUR_ACCESS_KEY_SECRET";

		public static Common Instance
		{
				get
				{
						if (_instance == null)
						{
								// The single instance is created on the first read of Instance and
								// returned on every later read.
								_instance = new Common();
						}

						return _instance;
				}
		}

		public RenderTexture rtTex; //角色渲染纹理，用于透明png截图
		private Camera rtCamera; //角色渲染相机

		public Camera RTCamera
		{
				get { return rtCamera; }
				set { rtCamera = value; }
		}

		private Camera screenShotCamera; //截图相机

		public Camera ScreenShotCamera
		{
				get { return screenShotCamera; }
				set { screenShotCamera = value; }
		}

		/// <summary>
		/// Both cover textures are 512x512 with a 24-bit depth buffer and are created along with
		/// the singleton.
		/// </summary>
		public RenderTexture GlbCoverRT = new RenderTexture(512, 512, 24);
		public RenderTexture WebCoverRT = new RenderTexture(512, 512, 24);

		public string AlphaTex = "alpha";

		private GameObject wholeModel; //完整的模型对象

		public GameObject WholeModel
		{
				get { return wholeModel; }
				set { wholeModel = value; }
		}

		List<ClothesStyle> clothesStyles;

		public List<ClothesStyle> ClothesStyles
		{
				get { return clothesStyles; }
				set { clothesStyles = value; }
		}

		List<ClothesStyle> cartoonClothesStyles;

		public List<ClothesStyle> CartoonClothesStyles
		{
				get { return cartoonClothesStyles; }
				set { cartoonClothesStyles = value; }
		}

		List<ClothesStyle> westernClothesStyles;

		public List<ClothesStyle> WesternClothesStyles
		{
				get { return westernClothesStyles; }
				set { westernClothesStyles = value; }
		}

		List<ClothesInfo> clothesInfos;

		public List<ClothesInfo> ClothesInfos
		{
				get { return clothesInfos; }
				set { clothesInfos = value; }
		}

		private int popPanelNumber; //弹出的面板的数量

		public int PopPanelNumber
		{
				get { return popPanelNumber; }
				set { popPanelNumber = value; }
		}

		/// <summary>
		/// 一键搭配名称的正则表达式
		/// </summary>
		public static Regex RegexForGetStyleName = new Regex(@"\b.*(?=\()");

		/// <summary>
		/// 3个服装分类目录
		/// </summary>
		public static string Top = "Top";

		/// <summary>
		/// Field names and values differ: Bottoms holds "Bottom" and Shoe holds "Shoes". These
		/// strings are joined into RegexForSpecialExportDirectorys, so changing one changes which
		/// folders match.
		/// </summary>
		public static string Bottoms = "Bottom";
		public static string Shoe = "Shoes";
		public static string Archive = "Archive";

		/// <summary>
		/// 匹配需要特殊导出的文件夹
		/// </summary>
		public static Regex RegexForSpecialExportDirectorys =
				new Regex(string.Format("({0}|{1}|{2}|{3})", Top, Bottoms, Shoe, Archive));

		/// <summary>
		/// Read once, when the class's static fields are initialized.
		/// </summary>
		public static string DeviceID = SystemInfo.deviceUniqueIdentifier;
		public static string AnalysePoint = "AnalysePoint";

		private static string ExportFileRootPath = "ExportFileRootPath";

		public static string ExportRootPath
		{
				get
				{
						// A saved value always wins over the default.
						if (PlayerPrefs.HasKey(ExportFileRootPath))
						{
								var result = PlayerPrefs.GetString(ExportFileRootPath);
								LogSDK.Log.log(string.Format("Get {0} {1} from PlayerPrefs", ExportFileRootPath, result));
								return result;
						}

						LogSDK.Log.log(string.Format("Get {0} {1}", ExportFileRootPath, Application.persistentDataPath));
						return Application.persistentDataPath;
				}
				set
				{
						LogSDK.Log.log(string.Format("Set {0} {1}", ExportFileRootPath, value));
						PlayerPrefs.SetString(ExportFileRootPath, value);
						// Flushes PlayerPrefs right away instead of waiting for Unity to save it.
						PlayerPrefs.Save();
				}
		}

		public static string ExportFileRootPathSufFix = "UserResources";

		public static string ExportArchivePath
		{
				// With a saved root of "D:/out", this gives "D:/out/UserResources/Archive"; with
				// no saved root, it is placed under the persistent data path instead.
				get { return Path.Combine(ExportRootPath, ExportFileRootPathSufFix, Archive); }
		}

		/// <summary>
		/// SDK的类型
		/// </summary>
		public static ActionType ACTIONTYPE = ActionType.Preview;

		public Dictionary<string, string> extMsg = new Dictionary<string, string>();
		
		public float AspectRatioForScale = 1f;
		
		public bool LockRatio = false;

		Sex sex;

		public Sex Sex
		{
				get { return sex; }
				set { sex = value; }
		}
}
