/*
 * Per-part config: node pairs that static binding joins, and the default mutexes used when none
 * are given.
 */
using UnityEngine;

namespace DIYAvatar
{
    [System.Serializable]
    public class DIYPartPair
    {
        public string partNode;
        public string bodyNode;
    }

    [System.Serializable]
    public class DIYPartCfg
    {
        public DIYPartType type;
        public DIYPartPair[] partPairs;
        public DIYPartType[] mutexes;
    }
}
