/*
 * Turns the raw text from the portal tag box into a TagParseResult in one pass. The text is
 * cleaned, split at its first '=', and the left part is looked up in lower-cased sets of palette
 * and pack names. A palette name wins over a pack name with the same spelling. Every result that
 * is not already rejected goes through CheckLength last, so the limit applies to the tag that will
 * be stored, not to the whole typed text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ColoredPortals
{
    /// <summary>
    /// Parses what the player types into the portal tag box.
    ///
    /// <para>
    /// The text is split at the first '='. When the part before it names a palette
    /// color or a pack, the part after it is the tag. With no match, the whole text
    /// is the tag, unchanged from vanilla.
    /// </para>
    ///
    /// <para>
    /// This class does no I/O. The caller passes the palette names; this returns a
    /// decision and a reason.
    /// </para>
    /// </summary>
    public static class ColoredPortalsParser
    {
        /// <summary>
        /// Parses <paramref name="input"/> against the given palette names.
        ///
        /// <para>
        /// Names are matched case-insensitively. An unknown name is not an error. It
        /// is returned as a warning and the whole text becomes the tag, to match
        /// vanilla.
        /// </para>
        /// </summary>
        public static TagParseResult Parse(
            string input,
            IEnumerable<string> paletteNames,
            int maxTagLength)
        {
            // Passing null for the packs means no name can produce a mixed result.
            return Parse(input, paletteNames, maxTagLength, null);
        }

        /// <summary>
        /// Parses with optional pack names. Typing a pack name gives a mixed result,
        /// so the pack's colors are used. Pack colors are defined elsewhere; this
        /// class only decides whether the name matches, case-insensitive.
        /// </summary>
        public static TagParseResult Parse(
            string input,
            IEnumerable<string> paletteNames,
            int maxTagLength,
            IEnumerable<string> packNames)
        {
            if (paletteNames == null)
            {
                throw new ArgumentNullException("paletteNames");
            }

            if (maxTagLength < 1)
            {
                throw new ArgumentOutOfRangeException("maxTagLength");
            }

            // Names are lowered once here, so a lookup only has to lower matchName; null and empty
            // entries are dropped instead of failing.
            var palette = new HashSet<string>(
                paletteNames.Where(name => !string.IsNullOrEmpty(name))
                            .Select(name => name.ToLowerInvariant()),
                StringComparer.Ordinal);

            var packs = new HashSet<string>(
                (packNames ?? Enumerable.Empty<string>())
                    .Where(name => !string.IsNullOrEmpty(name))
                    .Select(name => name.ToLowerInvariant()),
                StringComparer.Ordinal);

            string trimmed = Sanitize(input);

            // Only the first '=' splits, so 'red=a=b' gives the color red and the tag 'a=b'.
            var splitAt = trimmed.IndexOf('=');

            if (splitAt < 0)
            {
                // With no '=' this follows the vanilla path: the cleaned text is the tag and no
                // warning is set.
                return CheckLength(TagParseResult.Plain(trimmed, null), maxTagLength);
            }

            var typedName = trimmed.Substring(0, splitAt).Trim();
            var rest = trimmed.Substring(splitAt + 1).Trim();

            var matchName = typedName.ToLowerInvariant();
            bool paletteMatch = matchName.Length > 0 && palette.Contains(matchName);
            // The pack set is checked only when the palette missed, so a name found in both is a
            // plain palette color with IsMixed false.
            bool packMatch = !paletteMatch && matchName.Length > 0 && packs.Contains(matchName);

            if (paletteMatch || packMatch)
            {
                // 'red=' trims to an empty rest and is refused here, with a message that points at
                // the missing tag, instead of reaching the generic empty-tag check.
                if (rest.Length == 0)
                {
                    return TagParseResult.Rejected(
                        "Add a tag after the '=' (for example red=Home).");
                }

                // The color stored is the lowered name: 'Red = Home' gives the color 'red' and the
                // tag 'Home', which is 4 characters.
                return CheckLength(
                    TagParseResult.Colored(matchName, rest, packMatch), maxTagLength);
            }

            var paletteList = string.Join(
                ", ",
                palette.OrderBy(name => name, StringComparer.Ordinal));

            var packList = packs.Count == 0
                ? string.Empty
                : " Pack names for mixed colors: "
                  + string.Join(", ", packs.OrderBy(name => name, StringComparer.Ordinal)) + ".";

            string warning = typedName.Length == 0
                ? "Nothing before '=', so the whole text is used as the tag."
                : "'" + typedName + "' is not a color. Valid colors: " + paletteList + "."
                  + packList + " The whole text is used as the tag.";

            // Here the tag keeps the '=' and both sides, so 'foo=Home' becomes an 8-character tag,
            // and a long mistyped name can push it over the limit.
            return CheckLength(TagParseResult.Plain(trimmed, warning), maxTagLength);
        }

        private static TagParseResult CheckLength(TagParseResult result, int maxTagLength)
        {
            // Reached for null, blank or control-only input, because Sanitize turns all of these
            // into an empty string.
            if (string.IsNullOrEmpty(result.Tag))
            {
                return TagParseResult.Rejected("The portal tag is empty.");
            }

            if (result.Tag.Length > maxTagLength)
            {
                return TagParseResult.Rejected(
                    string.Format(
                        "The tag is {0} characters. The limit is {1}.",
                        result.Tag.Length,
                        maxTagLength));
            }

            return result;
        }

        private static string Sanitize(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return string.Empty;
            }

            // Control characters such as tabs or newlines are removed anywhere in the text, and
            // then the outer spaces are trimmed.
            return new string(input.Where(character => !char.IsControl(character)).ToArray()).Trim();
        }
    }
}
