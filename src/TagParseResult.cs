/*
 * Holds the single answer to one tag parse. The constructor is private, so results come only from
 * the three factories. Each factory fills only the properties that fit its kind and leaves the
 * rest null or false. A Plain result may carry a Warning, a Colored one a Color and IsMixed, and a
 * Rejected one only an Error.
 */
namespace ColoredPortals
{
    /// <summary>
    /// The outcome of parsing the text typed into the portal tag box: a plain tag,
    /// a colored tag, or a rejection with the reason.
    /// </summary>
    public sealed class TagParseResult
    {
        private TagParseResult()
        {
        }

        public TagParseKind Kind { get; private set; }

        public string Color { get; private set; }

        public string Tag { get; private set; }

        public string Error { get; private set; }

        public string Warning { get; private set; }

        /// <summary>
        /// True when <see cref="Color"/> names a pack rather than a palette color.
        /// </summary>
        public bool IsMixed { get; private set; }

        /// <summary>
        /// The warning may be null; the parser passes null when the typed text had no '=' at all.
        /// </summary>
        internal static TagParseResult Plain(string tag, string warning)
        {
            return new TagParseResult
            {
                Kind = TagParseKind.PlainTag,
                Tag = tag,
                Warning = warning
            };
        }

        internal static TagParseResult Colored(string color, string tag, bool isMixed = false)
        {
            return new TagParseResult
            {
                Kind = TagParseKind.Colored,
                Color = color,
                Tag = tag,
                IsMixed = isMixed
            };
        }

        internal static TagParseResult Rejected(string error)
        {
            return new TagParseResult
            {
                Kind = TagParseKind.Rejected,
                Error = error
            };
        }
    }
}
