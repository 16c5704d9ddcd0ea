/// <summary>
/// What the designer is doing: previewing clothes or editing their texture.
/// </summary>
public enum ActionType
{
    Preview,
    Edit,
}
