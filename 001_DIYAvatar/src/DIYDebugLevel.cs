namespace DIYAvatar
{
    /// <summary>
    /// How much the SDK logs; each level also lets through the levels before it.
    /// </summary>
    public enum DIYDebugLevel
    {
        None = 0,
        Error = 1,
        Warning = 2,
        Log = 3,
    }
}
