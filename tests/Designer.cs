using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using Host;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;

/// <summary>
/// Starts the designer as the host does, on a fresh scene, user folder and Common, and runs typed
/// commands; what the program logs is kept in Log.
/// </summary>
static class Designer
{
    public static readonly StringWriter Log = new StringWriter();
    static readonly Commands commands = new Commands(Log);

    public static void Start(Action build = null)
    {
        Player.Install();
        Scene.Unload();
        typeof(Common).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        typeof(UIManager).GetField("AskBeforeQuit", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "designer-tests", Path.GetRandomFileName());
        Directory.CreateDirectory(Application.persistentDataPath);
        Log.GetStringBuilder().Clear();
        Console.SetOut(Log);
        Host.Pointer.Reset();
        Input.mousePosition = Vector3.zero;
        (build ?? (() => DesignerScene.Build()))();
        Scene.Load();
        Player.Wait();
    }

    /// <summary>Runs a command, then the frames until the work it started is done.</summary>
    public static void Run(string command)
    {
        commands.Run(command);
        Player.Wait();
    }

    /// <summary>
    /// Starts and enters edit mode: the first Edit click takes the remote catalog's update, the second
    /// enters. The button's one-second pause after a click is not waited for.
    /// </summary>
    public static void EnterEdit()
    {
        Start();
        Find("Canvas/MenuTwo/Edit").GetComponent<EnableButtonAfter>().duration = 0;
        Run("click Canvas/MenuTwo/Edit");
        Run("click Canvas/MenuTwo/Edit");
    }

    public static GameObject Find(string path) => Commands.Find(path);

    public static T Get<T>(string path) => Find(path).GetComponent<T>();

    /// <summary>"X Y": the screen point of an object's pivot plus an offset (on the overlay canvas a
    /// RectTransform's world position is its screen position).</summary>
    public static string At(string path, float dx = 0f, float dy = 0f)
    {
        var p = Find(path).transform.position;
        return Xy(p.x + dx, p.y + dy);
    }

    /// <summary>"X Y": the screen point of a model part's centre, seen through the main camera.</summary>
    public static string OnModel(string path)
    {
        var camera = Get<Camera>("Main Camera");
        var local = Quaternion.Inverse(camera.transform.rotation) * (Find(path).transform.position - camera.transform.position);
        float tan = Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad) * local.z;
        return Xy((local.x / (tan * camera.aspect) + 1f) * camera.pixelWidth / 2f, (local.y / tan + 1f) * camera.pixelHeight / 2f);
    }

    static string Xy(float x, float y) => x.ToString(CultureInfo.InvariantCulture) + " " + y.ToString(CultureInfo.InvariantCulture);

    /// <summary>The tip shown: tips queue and show one at a time, 1.2 s (wall clock) apart, so frames
    /// run until it is there (at most 2 s).</summary>
    public static string Tip()
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        while (Text("Canvas/Tips/Root/Text") == "" && clock.ElapsedMilliseconds < 2000)
        {
            Player.Frame();
        }
        return Text("Canvas/Tips/Root/Text");
    }

    /// <summary>The text of a label or an input field.</summary>
    public static string Text(string path)
    {
        var go = Find(path);
        return go.GetComponent<TMPro.TMP_InputField>()?.text ?? go.GetComponent<InputField>()?.text ?? go.GetComponent<Text>()?.text ?? go.GetComponent<TMPro.TMP_Text>().text;
    }

    public static bool IsOn(string path) => Find(path).GetComponent<Toggle>().isOn;

    public static bool Active(string path) => Find(path).activeSelf;

    public static bool Interactable(string path) => Find(path).GetComponent<Selectable>().interactable;

    /// <summary>The names of the children of a path.</summary>
    public static string[] Children(string path)
    {
        var transform = Find(path).transform;
        var names = new string[transform.childCount];
        for (int i = 0; i < names.Length; i++)
        {
            names[i] = transform.GetChild(i).name;
        }
        return names;
    }
}
