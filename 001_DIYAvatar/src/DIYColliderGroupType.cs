namespace DIYAvatar
{
    /// <summary>
    /// Groups of body colliders that spring bones can collide with. Every value gets a group
    /// when the body is built, and spring-bone infos store the number.
    /// </summary>
    public enum DIYColliderGroupType
    {
        Head = 0,
        Body = 1,
        Arms = 2,
        Legs = 3,
    }
}
