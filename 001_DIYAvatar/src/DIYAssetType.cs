namespace DIYAvatar
{
    /// <summary>
    /// Kind of asset a bundle holds, from its info "type"; a missing "type" means a prefab.
    /// </summary>
    public enum DIYAssetType
    {
        Prefab = 0,
        Texture = 1,
    }
}
