using UnityEngine;

namespace DIYAvatar
{
    /// <summary>
    /// The SDK's logging, filtered by Level; errors are shown unless the level is None.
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
    }
}
