/*
 * Serializable role config holding a type name, sex and version.
 */
using UnityEngine;

namespace DIYAvatar
{
    [System.Serializable]
    public class DIYRoleCfg
    {
        public string type;
        public DIYSexType sex;
        public string version;
    }
}
