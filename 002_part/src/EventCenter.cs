/*
 * Static delegate fields shared across the program, one per event or async operation: clothing
 * menu and sex clicks, model generation from a style, sex, XML or version, rotation and scale
 * changes, saving, click pass-through, reverse selection, upload progress and reinitialization.
 * Each field is null until something assigns it, and invoking a null delegate throws.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class EventCenter
{
    public static Action<string, ClothesStyle> MenuTwoItemClick;
    public static Func<string, ClothesStyle, Task> GenerateModelAsync;

    public static Action<string, string, Style> MenuSexItemClick;
    public static Func<string, string, Style, Task<bool>> GenerateModelWithSexAsync;
    public static Func<string, string, Style, Task<bool>> GenerateModelWithXmlAsync;
    public static Func<string, string, Style, Task> GenerateModelWithVersionAsync;

    public static Action<Vector3> RotateChanged;

    public static Action<Vector3> ScaleChanged;

    public static Func<string, bool> Save;
    public static Action<PointerEventData> PassClick;
    public static Action<string> ReverseSelect;

    public static Action<float,float> UploadProgress;

    public static Func<Task<bool>> ReInit;
}
