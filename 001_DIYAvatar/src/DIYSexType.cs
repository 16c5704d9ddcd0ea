namespace DIYAvatar
{
    /// <summary>
    /// Sex of a role, written as its number ("sex"); female is the default, as in the designer.
    /// </summary>
    public enum DIYSexType
    {
        Female = 0,
        Male = 1,
    }
}
