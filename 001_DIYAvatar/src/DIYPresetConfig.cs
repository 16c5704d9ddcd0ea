using System;

namespace DIYAvatar
{
    /// <summary>
    /// One preset: a name and the data ApplyPreset reads, a JSON object keyed by DIYPartType
    /// names whose values are entity data.
    /// </summary>
    [Serializable]
    public class DIYPresetConfig
    {
        public string name;
        public string data;
    }
}
