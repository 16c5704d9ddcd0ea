using UnityEngine;

namespace DIYAvatar
{
    /// <summary>
    /// The SDK's logging, filtered by Level; errors are shown unless the level is None, warnings and
    /// notes only at their level or above.
    /// </summary>
    public static class DIYDebug
    {
        public static DIYDebugLevel Level { get; set; } = DIYDebugLevel.Error;

        public static void LogError(string message)
        {
            if (Level >= DIYDebugLevel.Error)
            {
                Debug.LogError(message);
            }
        }

        public static void LogWarning(string message)
        {
            if (Level >= DIYDebugLevel.Warning)
            {
                Debug.LogWarning(message);
            }
        }

        public static void Log(string message)
        {
            if (Level >= DIYDebugLevel.Log)
            {
                Debug.Log(message);
            }
        }
    }
}
