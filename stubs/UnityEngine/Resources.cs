// Stand-in for UnityEngine.Resources, TextAsset and AsyncOperation (Unity engine, not rebuilt here):
// loads Assets/Resources/<path>.png|.json|.txt and the prefabs the host registered.
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class Resources
    {
        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path, Type type)
        {
            var file = Path.Combine(Application.dataPath, "Resources", path);
            Object asset = null;
            if (typeof(ScriptableObject).IsAssignableFrom(type) && File.Exists(file + ".json"))
            {
                var instance = ScriptableObject.CreateInstance(type);
                JsonConvert.PopulateObject(File.ReadAllText(file + ".json"), instance);
                asset = instance;
            }
            else if (type.IsAssignableFrom(typeof(TextAsset)))
            {
                foreach (var extension in new[] { ".json", ".txt", ".bytes", ".xml" })
                {
                    if (File.Exists(file + extension))
                    {
                        asset = new TextAsset(File.ReadAllBytes(file + extension));
                        break;
                    }
                }
            }
            if (asset == null && (type.IsAssignableFrom(typeof(Texture2D)) || type == typeof(Sprite)) && File.Exists(file + ".png"))
            {
                var texture = new Texture2D(2, 2);
                texture.LoadImage(File.ReadAllBytes(file + ".png"));
                asset = type == typeof(Sprite) ? Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f)) : texture;
            }
            if (asset == null && type.IsAssignableFrom(typeof(GameObject)) && StandIn.Prefabs.TryGet(path, out var prefab))
            {
                return prefab;
            }
            if (asset != null)
            {
                asset.name = Path.GetFileName(path);
            }
            return asset;
        }

        /// <summary>The assets of the type in the folder at path, else the one at path.</summary>
        public static T[] LoadAll<T>(string path) where T : Object
        {
            var folder = Path.Combine(Application.dataPath, "Resources", path);
            var paths = Directory.Exists(folder) ? Directory.GetFiles(folder).Select(f => Path.Combine(path, Path.GetFileNameWithoutExtension(f))).Distinct() : new[] { path };
            return paths.Select(p => Load(p, typeof(T)) as T).Where(a => a != null).ToArray();
        }
    }

    public class TextAsset : Object
    {
        readonly byte[] bytes_;

        public TextAsset() : this("") { }

        public TextAsset(string text) : this(System.Text.Encoding.UTF8.GetBytes(text)) { }

        internal TextAsset(byte[] bytes)
        {
            bytes_ = bytes;
        }

        public string text => System.Text.Encoding.UTF8.GetString(bytes_);
        public byte[] bytes => bytes_;
        public override string ToString() => text;
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; protected internal set; }
        public float progress { get; protected internal set; }
        public bool allowSceneActivation { get; set; } = true;
        /// <summary>
        /// A handler added after Complete is never called here; Unity still calls it on the next
        /// frame.
        /// </summary>
        public event Action<AsyncOperation> completed;
        public int priority { get; set; }

        protected internal void Complete()
        {
            isDone = true;
            progress = 1f;
            completed?.Invoke(this);
        }
    }
}
