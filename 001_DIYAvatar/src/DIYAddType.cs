namespace DIYAvatar
{
    /// <summary>
    /// How a part's own bones join the body. None, the value of a missing "add", attaches no
    /// bones and only rebinds the mesh to the body's bones.
    /// </summary>
    public enum DIYAddType
    {
        None = 0,
        /// <summary>
        /// Bones paired with body bones by the part config's partPairs.
        /// </summary>
        Static = 1,
        /// <summary>
        /// Bones named "&lt;Part&gt;_&lt;n&gt;_F" go under the body bone named like their parent.
        /// </summary>
        Dynamic = 2,
    }
}
