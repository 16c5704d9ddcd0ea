using UnityEngine;

/// <summary>
/// The designer's settings: test mode, the Addressables download host and the editor server address.
/// </summary>
public class ConfigSetting : ScriptableObject
{
    public const string SettingsPath = "ConfigSetting";

    public bool Test;
    /// <summary>
    /// scheme://host:port that replaces the host of the Addressables locations in test mode
    /// </summary>
    public string AddressablesDownLoadAddress;
    /// <summary>
    /// The editor server, without a trailing slash
    /// </summary>
    public string ServerAddress;

    public static ConfigSetting GetOrCreateSettings()
    {
        var settings = Resources.Load<ConfigSetting>(SettingsPath);
        if (settings == null)
        {
            settings = CreateInstance<ConfigSetting>();
        }
        return settings;
    }
}
