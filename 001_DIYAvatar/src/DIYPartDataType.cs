namespace DIYAvatar
{
    /// <summary>
    /// Section of the avatar data an entity is saved in: "body", "ids" (with "idsDefault") or
    /// "color".
    /// </summary>
    public enum DIYPartDataType
    {
        Body = 0,
        Ids = 1,
        Color = 2,
    }
}
