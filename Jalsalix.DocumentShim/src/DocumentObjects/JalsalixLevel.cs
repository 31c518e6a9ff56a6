namespace Jalsalix.DocumentShim.DocumentObjects
{
    /// <summary>
    /// Represents the level at which a range should be represented in the document
    /// </summary>
    public enum JalsalixLevel
    {
        /// <summary>
        /// Inline is the first member and so the default level.
        /// </summary>
        Inline,
        Paragraph,
        Row,
        Cell
    }
}
