namespace DIYAvatar
{
    /// <summary>
    /// Download state of one bundle; a failed bundle can be loaded again.
    /// </summary>
    public enum DIYAssetBundleStates
    {
        None = 0,
        Loading = 1,
        Loaded = 2,
        Failed = 3,
    }
}
