using System;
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

    public static void Start()
    {
        Player.Install();
        Scene.Unload();
        typeof(Common).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "designer-tests", Path.GetRandomFileName());
        Directory.CreateDirectory(Application.persistentDataPath);
        Log.GetStringBuilder().Clear();
        Console.SetOut(Log);
        DesignerScene.Build();
        Scene.Load();
        Player.Wait();
    }

    /// <summary>Runs a command, then the frames until the work it started is done.</summary>
    public static void Run(string command)
    {
        commands.Run(command);
        Player.Wait();
    }

    public static GameObject Find(string path) => Commands.Find(path);

    public static string Text(string path) => Find(path).GetComponent<Text>()?.text ?? Find(path).GetComponent<TMPro.TMP_Text>().text;

    public static bool IsOn(string path) => Find(path).GetComponent<Toggle>().isOn;

    public static bool Active(string path) => Find(path).activeSelf;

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
