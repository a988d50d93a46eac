namespace Walkthrough2D
{
    /// <summary>
    /// Which way a length change grows: from the left end, both ends, or the right end.
    /// Ordered as the edit view's buttons, and as <see cref="WhichEnd"/>.
    /// </summary>
    public enum ExpandDirection
    {
        /// <summary>
        /// Values follow button order and WhichEnd, so reordering changes what each maps to.
        /// </summary>
        LEFT = 0,
        MIDDLE = 1,
        RIGHT = 2
    }
}
