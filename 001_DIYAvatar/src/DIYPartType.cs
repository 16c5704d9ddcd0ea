namespace DIYAvatar
{
    /// <summary>
    /// One editor entity per value. The number is written in the avatar data ("ids" keys, the
    /// asset info "part") and the name is used for meshes ("Hair_mesh"), dynamic bones and
    /// preset keys, so neither may change. Colour and transform slots have their own values.
    /// </summary>
    public enum DIYPartType
    {
        Body = 0,
        Head = 1,
        Editor = 2,
        Hair = 3,
        Top = 4,
        Bottom = 5,
        Shoes = 6,
        /// <summary>
        /// Colour slot: lit and shade colour of the skin.
        /// </summary>
        SkinColor = 7,
        /// <summary>
        /// Body-shape slot: the height slider.
        /// </summary>
        HeightTrans = 8,
        /// <summary>
        /// Transforms slot that also drives the look-at ranges of the eyes.
        /// </summary>
        IrisDistanceTrans = 9,
    }
}
