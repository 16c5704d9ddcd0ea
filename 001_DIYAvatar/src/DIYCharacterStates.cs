namespace DIYAvatar
{
    /// <summary>
    /// Life of a character: None until generation starts.
    /// </summary>
    public enum DIYCharacterStates
    {
        None = 0,
        Generating = 1,
        Ready = 2,
        Destroyed = 3,
    }
}
