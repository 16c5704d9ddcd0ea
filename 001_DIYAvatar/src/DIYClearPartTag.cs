using System;

namespace DIYAvatar
{
    /// <summary>
    /// What ClearPart removes: the editor data, the scene objects, or both.
    /// </summary>
    [Flags]
    public enum DIYClearPartTag
    {
        Data = 1,
        GameObject = 2,
    }
}
