/// <summary>
/// Which buttons a popup offers, named by the buttons it shows.
/// </summary>
public enum PopType
{
    None = 0,
    SaveCancel = 1,
    SaveCancelNo = 3,
    SaveNo = 1 << 2,
}
