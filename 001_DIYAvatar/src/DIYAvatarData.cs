/*
 * Wraps an avatar save as a SimpleJSON tree. Construction reads the role, height, sex, version and
 * the default body, head and editor ids, then keeps the node for later reads and writes. Part and
 * colour entries are merged into caller-supplied dictionaries keyed by part type, and asset ids
 * are gathered from the ids and idsDefault sections. Id entries are strings of the form type,id,
 * and only the local type yields an id.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DIYAvatar
{
    public class DIYAvatarData : DIYBaseData
    {
        private string m_roleType;
        public string RoleType { get { return m_roleType; } set { m_roleType = value; } }
        private SimpleJSON.JSONNode m_jsonNode;
        public float Height { get; private set; }
        public DIYSexType Sex { get; set; }
        public string Editor { get; set; }
        public string Body { get; set; }
        public string Head { get; set; }
        public string Version { get; set; }

        public DIYAvatarData(string data)
        {
            Init(data);
        }

        public DIYAvatarData(SimpleJSON.JSONNode jsonNode)
        {
            Init(jsonNode);
        }

        private void Init(string data)
        {
            SimpleJSON.JSONNode rootNode = SimpleJSON.JSON.Parse(data);
            Init(rootNode);
        }

        private void Init(SimpleJSON.JSONNode jsonNode)
        {
            RoleType = (string)jsonNode["roleType"];
            Height = (float)jsonNode["height"];
            Sex = (DIYSexType)jsonNode["sex"].AsInt;
            Version = (string)jsonNode["version"];
            SimpleJSON.JSONNode defaultNode = jsonNode["idsDefault"];
            Body = GetId(defaultNode[((int)DIYPartType.Body).ToString()]);
            Head = GetId(defaultNode[((int)DIYPartType.Head).ToString()]);
            Editor = GetId(defaultNode[((int)DIYPartType.Editor).ToString()]);
            m_jsonNode = jsonNode;
            // A missing default id only logs an error; the object is still built and returned.
            if (Body == null || Body.Equals("") || Head == null || Head.Equals("") || Editor == null || Editor.Equals(""))
            {
                DIYDebug.LogError("AvatarData is Error");
            }
        }

        /// <summary>
        /// Returns the second field only for a two-field string whose first field parses to
        /// DIYResType.Local. A one-field or three-field string, or a non-local type, gives an empty
        /// string. A non-numeric first field makes int.Parse throw.
        /// </summary>
        private string GetId(SimpleJSON.JSONNode jsonNode)
        {
            // A null cast is replaced by an empty string, so Split yields one field and the method
            // falls through to the empty result.
            string[] str = ((string)jsonNode ?? "").Split(',');
            if (str.Length == 2)
            {
                DIYResType resType = (DIYResType)int.Parse(str[0]);
                if (resType == DIYResType.Local)
                {
                    return str[1];
                }
                else
                {
                    return "";
                }
            }
            return "";
        }

        /// <summary>
        /// SetPart and GetPart share a root-level key named after the enum member, separate from
        /// the numbered keys inside the ids, body and color sections.
        /// </summary>
        public void SetPart(DIYPartType partType, string data)
        {
            m_jsonNode[partType.ToString()] = data;
        }

        public string GetPart(DIYPartType partType)
        {
            return m_jsonNode[partType.ToString()];
        }

        private void SetupInfo(SimpleJSON.JSONNode jsonNode, ref Dictionary<DIYPartType, string> partInfoDic)
        {
            foreach (var key in jsonNode.Keys)
            {
                // Empty values are skipped, so they never overwrite an earlier entry. Keys must be
                // integer strings, or int.Parse throws.
                if(!"".Equals(jsonNode[key].Value))
                {
                    DIYPartType partType = (DIYPartType)int.Parse(key);
                    // Indexer assignment replaces an existing entry instead of throwing on a
                    // duplicate part.
                    partInfoDic[partType] = jsonNode[key].Value;
                }
            }
        }

        public void GetPartInfoDic(ref Dictionary<DIYPartType, string> partInfoDic)
        {
            if (m_jsonNode == null)
            {
                return;
            }
            // Body and colour entries are read first, so an "ids" entry for the same part replaces
            // them.
            SetupInfo(m_jsonNode["body"], ref partInfoDic);
            SetupInfo(m_jsonNode["color"], ref partInfoDic);
            SetupInfo(m_jsonNode["ids"], ref partInfoDic);
        }

        public void GetDefaultInfoDic(ref Dictionary<DIYPartType, string> defaultInfoDic)
        {
            if (m_jsonNode == null)
            {
                return;
            }
            SetupInfo(m_jsonNode["idsDefault"], ref defaultInfoDic);
        }

        private void GetIds(SimpleJSON.JSONNode jsonNode, ref List<string> idsList)
        {
            foreach (var key in jsonNode.Keys)
            {
                string str = GetId(jsonNode[key]);
                if(!str.Equals(""))
                {
                    idsList.Add(str);
                }
            }
        }

        /// <summary>
        /// A part id present in both sections is added twice.
        /// </summary>
        public void GetAllIds(ref List<string> idsList)
        {
            if(m_jsonNode == null)
            {
                return;
            }
            GetIds(m_jsonNode["ids"], ref idsList);
            GetIds(m_jsonNode["idsDefault"], ref idsList);
        }

        /// <summary>
        /// The same node that SetPart writes to is serialised, so the output reflects those
        /// changes.
        /// </summary>
        public override string ToString()
        {
            return m_jsonNode.ToString();
        }
    }
}
