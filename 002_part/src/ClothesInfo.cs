/*
 * Data types for clothing items and how they group into styles. ClothesInfo is one serializable
 * garment version with its model path, camera pose and style attributes. Style groups versions and
 * tracks the selected one, and ClothesStyle pairs a male and a female Style and picks which one to
 * show. Both name getters cut a name down to the part matched by Common's style-name regex.
 * DownLoadPathTransform rewrites Addressables download locations when the test setting is on.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;

[Serializable]
public class ClothesInfo
{
    public int ID;
    public string Name;
    public string DirectoryForGLB;
    public Tag Tag;
    /// <summary>
    /// 对应glb地址 server/1000/main2.glb
    /// </summary>
	public string ResourcePath;
    public string VCPreview;
    public string VCEdit;
    public bool Springbone;

    public string ResourceName { get { return ResourcePath; } }

    public Vector3 Position;
    public Vector3 Rotation;
    public int SameStyle;
    public Sex Sex;
    public StyleType StyleType;

    /// <summary>
    /// Returns the first match of the shared regex within Name, or the whole Name when nothing
    /// matches; a null Name makes Regex.Match throw.
    /// </summary>
    public string CommonClothesName
    {
        get
        {
            var match = Common.RegexForGetStyleName.Match(Name);
            if (!match.Success)
            {
                return Name;
            }
            return match.Value;
        }
    }
}

public class Style
{
    public int ID;
    public string Icon;
    public string Name;

    public string[] VersionNames;
    public int[] IDs;
    public System.Collections.Generic.List<ClothesInfo> Versions;
    Tag tag;
    public Tag Tag { get => tag; set => tag = value; }
    
    int sameStyle;
    public int SameStyle { get => sameStyle; set => sameStyle = value; }

    Sex sex;
    public Sex Sex { get => sex; set => sex = value; }

    public StyleType styleType;
    public StyleType StyleType { get => styleType; set => styleType = value; }

    int currentSelectVersionIndex;

    public int CurrentSelectVersionIndex { get => currentSelectVersionIndex; set => currentSelectVersionIndex = value; }

    /// <summary>
    /// Valid only while CurrentSelectVersionIndex lies inside Versions, since the setter stores any
    /// value unchecked and the list indexer throws otherwise.
    /// </summary>
    public ClothesInfo CurrentSelectVersion { get => Versions[currentSelectVersionIndex]; }

    public string CommonClothesName
    {
        get
        {
            var match = Common.RegexForGetStyleName.Match(Name);
            if (!match.Success)
            {
                return Name;
            }
            return match.Value;
        }
    }
}

public class ClothesStyle
{
    public Style maleClothes;
    public Style femaleClothes;
    /// <summary>
    /// 默认数据， 默认显示女装或者说只有一种性别的服装
    /// </summary>
    public Style Default
    {
        //女装中有的数据
        get
        {
            // Female wins when it exists and Common's current sex is Female, or when there is no
            // male style; for example, a male user with only female clothes still gets
            // femaleClothes. Returns null only when both are null.
            if ((femaleClothes != null && Common.Instance.Sex == Sex.Female) || maleClothes == null)
            {
                return femaleClothes;
            }
            return maleClothes;
        }
    }

    public string StyleName { get { return Default.CommonClothesName; } }

    public bool IsDouble { get { return maleClothes != null && femaleClothes != null; } }
}

public static class DownLoadPathTransform
{
    /// <summary>
    /// 变换下载路径
    /// </summary>
    public static string MyCustomTransform(UnityEngine.ResourceManagement.ResourceLocations.IResourceLocation location)
    {
        // In test mode, an absolute InternalId has its scheme, host and port text replaced by the
        // configured download address while the path stays; Replace swaps every occurrence of that
        // text. Relative ids, or test mode off, return InternalId unchanged.
        if (ConfigSetting.GetOrCreateSettings().Test)
        {
            if (System.Uri.TryCreate(location.InternalId, System.UriKind.Absolute, out var uri))
            {
                var httpHost = uri.GetComponents(System.UriComponents.Scheme | System.UriComponents.Host | System.UriComponents.Port, System.UriFormat.Unescaped);
                return location.InternalId.Replace(httpHost, ConfigSetting.GetOrCreateSettings().AddressablesDownLoadAddress);
            }
        }
        return location.InternalId;
    }
}
