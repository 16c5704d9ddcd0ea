// Stand-in for UnityEngine.Application, Time, Screen, PlayerPrefs and SystemInfo (Unity engine, not
// rebuilt here). The host sets the company, product and version, and the folders.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class Application
    {
        static string persistentDataPath_;

        public static string companyName { get; set; } = "DefaultCompany";
        public static string productName { get; set; } = "DefaultProduct";
        public static string version { get; set; } = "1.0";
        public static bool isPlaying { get; set; } = true;
        /// <summary>
        /// These are fixed values: Unity reports the platform it actually runs on, while here it is
        /// always a Linux player and never the editor.
        /// </summary>
        public static bool isEditor => false;
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;

        /// <summary>Assets/ of the project: the nearest one above the working folder or the program.</summary>
        public static string dataPath { get; set; } = FindAssets(Directory.GetCurrentDirectory()) ?? FindAssets(AppContext.BaseDirectory) ?? Path.GetFullPath("Assets");
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");

        /// <summary>UNITY_PERSISTENT_DATA overrides the default under the user's home.</summary>
        public static string persistentDataPath
        {
            get
            {
                if (persistentDataPath_ == null)
                {
                    var overridden = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA");
                    persistentDataPath_ = string.IsNullOrEmpty(overridden)
                        ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "unity3d", companyName, productName)
                        : overridden;
                    Directory.CreateDirectory(persistentDataPath_);
                }
                return persistentDataPath_;
            }
            set => persistentDataPath_ = value;
        }

        static string FindAssets(string folder)
        {
            for (var dir = new DirectoryInfo(folder); dir != null; dir = dir.Parent)
            {
                var assets = Path.Combine(dir.FullName, "Assets");
                if (Directory.Exists(Path.Combine(assets, "Resources")))
                {
                    return assets;
                }
            }
            return null;
        }

        public static event Func<bool> wantsToQuit;
        public static event Action quitting;

        /// <summary>Asks every wantsToQuit handler; the first that answers false cancels. Else quitting is raised.</summary>
        public static void Quit()
        {
            if (wantsToQuit != null)
            {
                foreach (Func<bool> handler in wantsToQuit.GetInvocationList())
                {
                    if (!handler())
                    {
                        return;
                    }
                }
            }
            quitting?.Invoke();
        }

        /// <summary>
        /// Unity opens the URL in the system's browser; this stub only logs it.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL " + url);
    }

    public enum RuntimePlatform
    {
        WindowsEditor = 7,
        WindowsPlayer = 2,
        LinuxPlayer = 13,
    }

    public static class Time
    {
        /// <summary>
        /// This is fixed at one sixtieth of a second and not scaled by timeScale, whereas Unity
        /// measures the last frame's time and multiplies it by timeScale; unscaledDeltaTime here
        /// equals it.
        /// </summary>
        public static float deltaTime => 1f / 60f;
        public static float unscaledDeltaTime => deltaTime;
        public static float time { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
        static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static bool fullScreen { get; set; }
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }

    /// <summary>Kept in a JSON file under persistentDataPath, written by Save.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string valuesFile;

        static string File => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        /// <summary>Read again when persistentDataPath names another folder.</summary>
        static Dictionary<string, string> Values
        {
            get
            {
                if (values == null || valuesFile != File)
                {
                    valuesFile = File;
                    values = System.IO.File.Exists(File)
                        ? JsonConvert.DeserializeObject<Dictionary<string, string>>(System.IO.File.ReadAllText(File))
                        : new Dictionary<string, string>();
                }
                return values;
            }
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => Values.TryGetValue(key, out var v) ? v : defaultValue;
        public static void SetString(string key, string value) => Values[key] = value;
        public static void Save() => System.IO.File.WriteAllText(File, JsonConvert.SerializeObject(Values));
    }

    public static class SystemInfo
    {
        /// <summary>The machine id, as Unity reads it on Linux; the host name where there is none.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                foreach (var file in new[] { "/etc/machine-id", "/var/lib/dbus/machine-id" })
                {
                    if (File.Exists(file))
                    {
                        return File.ReadAllText(file).Trim();
                    }
                }
                var hash = System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName));
                return Convert.ToHexString(hash).ToLowerInvariant();
            }
        }
    }
}
