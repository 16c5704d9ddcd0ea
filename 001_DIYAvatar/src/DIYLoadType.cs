namespace DIYAvatar
{
    /// <summary>
    /// Whether assets are loaded synchronously or asynchronously.
    /// </summary>
    public enum DIYLoadType
    {
        Syn = 0,
        Asyn = 1,
    }
}
