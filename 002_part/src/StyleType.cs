/// <summary>
/// Style of the clothes: cartoon (ACG) or western (realistic).
/// </summary>
public enum StyleType
{
    Cartoon = 1,
    Western = 2,
}
