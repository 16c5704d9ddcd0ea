using UnityEngine;

namespace DIYAvatar
{
    /// <summary>
    /// A list of presets of one type, offered by the editor root.
    /// </summary>
    public class DIYUtilPreset : MonoBehaviour
    {
        [SerializeField] private DIYPresetType m_presetType;

        [SerializeField] private DIYPresetConfig[] m_configs;

        public DIYPresetType PresetType
        {
            get => m_presetType;
            set => m_presetType = value;
        }

        public DIYPresetConfig[] Configs
        {
            get => m_configs;
            set => m_configs = value;
        }
    }
}
