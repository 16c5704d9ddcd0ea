namespace DIYAvatar
{
    /// <summary>
    /// Kind of preset list an editor root offers.
    /// </summary>
    public enum DIYPresetType
    {
        Face = 0,
        Body = 1,
        Outfit = 2,
    }
}
