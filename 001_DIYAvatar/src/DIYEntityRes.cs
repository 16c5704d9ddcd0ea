using UnityEngine;

namespace DIYAvatar
{
    /// <summary>
    /// An entity whose data is a resource "type,id" and that holds the asset it loaded. It retains
    /// what it takes and releases what it replaces; the character releases what is held at the
    /// end.
    /// </summary>
    public abstract class DIYEntityRes : DIYEntityBase
    {
        private string m_defaultData;

        /// <summary>
        /// The held asset, null when nothing is held.
        /// </summary>
        protected DIYAssetBase m_asset;

        public override DIYPartDataType PartDataType => DIYPartDataType.Ids;

        /// <summary>
        /// The default is kept as given ("type,id" from "idsDefault") and is written back the same
        /// way.
        /// </summary>
        public bool HasDefault => !string.IsNullOrEmpty(m_defaultData);

        public void SetDefaultData(string data)
        {
            m_defaultData = data;
        }

        public void ClearDefaultData()
        {
            m_defaultData = null;
        }

        public string GetDefaultData()
        {
            return m_defaultData;
        }

        public DIYAssetBase GetAsset()
        {
            return m_asset;
        }

        /// <summary>
        /// Takes "type,id" or a bare id, which is stored as a local "0,id".
        /// </summary>
        public override void SetData(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                m_data = "";
            }
            else if (data.IndexOf(',') < 0)
            {
                m_data = (int)DIYResType.Local + "," + data;
            }
            else
            {
                m_data = data;
            }
        }

        /// <summary>
        /// The id of "type,id" when the type is local; "" otherwise.
        /// </summary>
        protected static string GetLocalId(string data)
        {
            string[] parts = (data ?? "").Split(',');
            int type;
            if (parts.Length == 2 && int.TryParse(parts[0], out type) && (DIYResType)type == DIYResType.Local)
            {
                return parts[1];
            }
            return "";
        }
    }
}
