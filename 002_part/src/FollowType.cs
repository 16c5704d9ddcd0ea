using System;

/// <summary>
/// The aspects of a BeFollow that a Follow copies; they combine.
/// </summary>
[Flags]
public enum FollowType
{
    Trans = 1,
    Rect = 1 << 1,
    Raw = 1 << 2,
    Image = 1 << 3,
    Color = 1 << 4,
    Active = 1 << 5,
    SiblingIndex = 1 << 6,
}
