using System;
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
            throw new NotImplementedException("[7/8]");
        }

        /// <summary>
        /// "type,id", or "" when empty.
        /// </summary>
        public override string GetData()
        {
            throw new NotImplementedException("[7/8]");
        }

        public override bool IsEmpty()
        {
            throw new NotImplementedException("[7/8]");
        }
    }
}
