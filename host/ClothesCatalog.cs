// Stands in for Unity's part: the content the editor built into the player. The host reads the
// shipped clothes catalog (DataUgcResources, found through the Addressables catalog under Assets/)
// and the UV part names of each resource, to make the placeholder models and cameras the scene and
// the asset bundles hold.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Host
{
    public sealed class ClothesResource
    {
        public string Name;
        public int Tag;
        public bool Springbone;
        public string VcPreview;
        public string VcEdit;
        public Vector3 Position;
        public Vector3 Rotation;
        public List<string> Parts = new List<string>();
        /// <summary>The resource's UV texture file (absolute), or null.</summary>
        public string TextureFile;
        /// <summary>The spring bones of its config ("springBones"), or null.</summary>
        public JToken SpringBones;
    }

    public static class ClothesCatalog
    {
        const string CatalogFile = "aa/catalog.json";
        const string PartsFile = "aa/models.json";

        /// <summary>The resources of DataUgcResources, in catalog order, with their UV part names.</summary>
        public static List<ClothesResource> Read(string assets)
        {
            var catalog = JObject.Parse(File.ReadAllText(Path.Combine(assets, CatalogFile)));
            var entries = (JArray)catalog["Entries"];
            var data = Entry(entries, "DataUgcResources", "TextAsset");
            var parts = JObject.Parse(File.ReadAllText(Path.Combine(assets, PartsFile)));
            var result = new List<ClothesResource>();
            foreach (var row in JArray.Parse(File.ReadAllText(Path.Combine(assets, (string)data["File"]))))
            {
                var name = (string)row["Resources"];
                if (result.Any(r => r.Name == name))
                {
                    continue;
                }
                var texture = Entry(entries, name, "Texture2D");
                var resource = new ClothesResource
                {
                    Name = name,
                    Tag = (int)row["Tag"],
                    Springbone = (string)row["Springbone"] == "1",
                    VcPreview = (string)row["VcPreview"],
                    VcEdit = (string)row["VcEdit"],
                    Position = Vector((string)row["Position"]),
                    Rotation = Vector((string)row["Rotation"]),
                    TextureFile = texture != null && texture["File"] != null ? Path.Combine(assets, (string)texture["File"]) : null,
                };
                var config = Entry(entries, name, "TextAsset");
                if (config != null && config["File"] != null)
                {
                    resource.SpringBones = JObject.Parse(File.ReadAllText(Path.Combine(assets, (string)config["File"])))["springBones"];
                }
                if (parts[name] is JArray names)
                {
                    resource.Parts.AddRange(names.Select(n => (string)n));
                }
                result.Add(resource);
            }
            return result;
        }

        static JToken Entry(JArray entries, string key, string type)
        {
            return entries.FirstOrDefault(e => ((JArray)e["Keys"]).Any(k => (string)k == key)
                && (e["Types"] == null || ((JArray)e["Types"]).Any(t => (string)t == type)));
        }

        static Vector3 Vector(string text)
        {
            var v = text.Split(',').Select(s => float.Parse(s.Trim(), System.Globalization.CultureInfo.InvariantCulture)).ToArray();
            return new Vector3(v[0], v[1], v[2]);
        }
    }
}
