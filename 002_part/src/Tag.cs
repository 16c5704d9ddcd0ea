/// <summary>
/// The clothes part. The names are data: saved in the design XML and used as folder names.
/// </summary>
public enum Tag
{
    UP = 1,
    MID = 2,
    DOWN = 3,
}
