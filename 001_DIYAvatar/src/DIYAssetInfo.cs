/*
 * Holds an asset's description read from a JSON text asset: the role name, the part, add and asset
 * types read as integers and cast to enums, and an optional mutex list of part types.
 */
using UnityEngine;

namespace DIYAvatar
{
    public class DIYAssetInfo : DIYBaseData
    {
        public string RoleType { get; set; }
        public DIYPartType PartType { get; set; }
        public DIYAddType AddType { get; set; }
        public DIYAssetType AssetType { get; set; }
        public DIYPartType[] Mutexes { get; set; }

        public void LoadInfo(TextAsset info)
        {
            SimpleJSON.JSONNode rootNode = SimpleJSON.JSON.Parse(info.text);
            RoleType = (string)rootNode["role"];
            PartType = (DIYPartType)rootNode["part"].AsInt;
            AddType = (DIYAddType)rootNode["add"].AsInt;
            AssetType = (DIYAssetType)rootNode["type"].AsInt;
            // Mutexes is set only when a mutex array is present; otherwise it keeps its earlier
            // value, which is null on a fresh object.
            if (rootNode.HasKey("mutex") && rootNode["mutex"].IsArray)
            {
                SimpleJSON.JSONArray partTypesJson = rootNode["mutex"].AsArray;
                Mutexes = new DIYPartType[partTypesJson.Count];
                for (int i = 0; i < partTypesJson.Count; i++)
                {
                    Mutexes[i] = (DIYPartType)partTypesJson[i].AsInt;
                }
            }
        }

        /// <summary>
        /// Only the reference fields are cleared; the enum properties keep their values.
        /// </summary>
        public void Destroy()
        {
            RoleType = null;
            Mutexes = null;
        }
    }
}
