/// <summary>
/// Sex of the clothes; female is the default.
/// </summary>
public enum Sex
{
    Female = 0,
    Male = 1,
}
