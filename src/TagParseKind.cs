/*
 * The three kinds of answer that ColoredPortalsParser gives for a portal tag.
 */
namespace ColoredPortals
{
    /// <summary>
    /// What the typed text turned out to be.
    /// </summary>
    public enum TagParseKind
    {
        /// <summary>The whole text is the tag and no color is set.</summary>
        PlainTag,

        /// <summary>A palette color or pack name, then the tag.</summary>
        Colored,

        /// <summary>The text is refused and the old tag stays.</summary>
        Rejected
    }
}
