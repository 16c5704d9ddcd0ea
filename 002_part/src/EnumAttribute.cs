using System;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.AddressableAssets;


using Object = UnityEngine.Object;

/// <summary>
/// 在枚举上描述，使枚举在面板上按描述显示
/// </summary>
public class EnumAttribute : PropertyAttribute { }
