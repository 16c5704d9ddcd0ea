namespace DIYAvatar
{
    /// <summary>
    /// Source of a resource id, the first field of "type,id". Only local ids are loaded from
    /// the asset library.
    /// </summary>
    public enum DIYResType
    {
        Local = 0,
        Remote = 1,
    }
}
