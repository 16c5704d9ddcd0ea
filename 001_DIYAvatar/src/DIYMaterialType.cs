namespace DIYAvatar
{
    /// <summary>
    /// Shading model of the character materials.
    /// </summary>
    public enum DIYMaterialType
    {
        MToon = 0,
        Standard = 1,
    }
}
