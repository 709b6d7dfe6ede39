/*
 * Reads color lists into a dictionary that maps a lower-cased name to a '#'-prefixed six-digit hex
 * string. Each entry is checked on its own, so a bad entry costs only itself and is reported in
 * the problems list. ParsePackText handles the one-entry-per-line pack format by filtering the
 * lines and rejoining them with commas, then reuses Parse for every rule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace ColoredPortals
{
    /// <summary>
    /// Parses the color palette configured by the player in
    /// <c>zenvovik.coloredportals.cfg</c>.
    ///
    /// <para>
    /// The format is a comma-separated list of <c>name=#RRGGBB</c> entries:
    /// </para>
    ///
    /// <code>red=#E53935,blue=#1E88E5,green=#43A047</code>
    ///
    /// <para>
    /// Entries that cannot be read are skipped and reported through the problems
    /// list. Neither a bad entry nor a bad palette throws.
    /// </para>
    /// </summary>
    public static class PaletteParser
    {
        /// <summary>
        /// Accepts exactly six hex digits, with or without a leading '#'; three-digit and
        /// eight-digit forms fail.
        /// </summary>
        private static readonly Regex HexColor = new Regex(
            "^#?[0-9a-fA-F]{6}$",
            RegexOptions.CultureInvariant);

        public static Dictionary<string, string> Parse(string raw, List<string> problems)
        {
            var palette = new Dictionary<string, string>(StringComparer.Ordinal);

            if (problems == null)
            {
                // With no list given, the reports go to a local list that is then discarded.
                problems = new List<string>();
            }

            if (string.IsNullOrWhiteSpace(raw))
            {
                return palette;
            }

            foreach (var part in raw.Split(','))
            {
                var entry = part.Trim();
                if (entry.Length == 0)
                {
                    continue;
                }

                var separator = entry.IndexOf('=');
                // Catches both a missing '=' (-1) and an entry that starts with '=' (0).
                if (separator <= 0)
                {
                    problems.Add("Palette entry '" + entry + "' has no name before '='.");
                    continue;
                }

                var name = entry.Substring(0, separator).Trim().ToLowerInvariant();
                var value = entry.Substring(separator + 1).Trim();

                // Names with inner whitespace, such as 'dark red', are refused.
                if (name.Length == 0 || name.Any(character => char.IsWhiteSpace(character) || character == '='))
                {
                    problems.Add("Palette name '" + name + "' is not valid.");
                    continue;
                }

                if (!HexColor.IsMatch(value))
                {
                    problems.Add("Palette entry '" + name + "' has an invalid hex color '" + value + "'.");
                    continue;
                }

                // Duplicates are compared after lower-casing, so with 'Red' and then 'red' the
                // first one is kept.
                if (palette.ContainsKey(name))
                {
                    problems.Add("Palette name '" + name + "' is listed more than once. The first entry is used.");
                    continue;
                }

                // 'abcdef' and '#abcdef' are both stored as '#abcdef', the form that ModConfig
                // hands to Unity's color parser.
                palette[name] = value.StartsWith("#", StringComparison.Ordinal) ? value : "#" + value;
            }

            return palette;
        }

        /// <summary>
        /// Parses a palette pack file.
        ///
        /// <para>
        /// A pack is the same syntax as <see cref="Parse"/>, one entry per line. A line
        /// that is empty or starts with <c>#</c> is ignored, so a pack file can carry a
        /// comment:
        /// </para>
        ///
        /// <code>
        /// # Winter
        /// red=#7BAFD4
        /// blue=#1E5AA8
        /// </code>
        /// </summary>
        public static Dictionary<string, string> ParsePackText(string text, List<string> problems)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                // Blank text still goes through Parse, so the caller gets the same kind of empty
                // dictionary.
                return Parse(string.Empty, problems);
            }

            // Trimming each line also strips the '\r' that '\r\n' line endings leave behind.
            var entries = text.Split('\n')
                              .Select(line => line.Trim())
                              .Where(line => line.Length > 0 && !line.StartsWith("#", StringComparison.Ordinal));

            // Because of the comma join, a line that contains commas is read as several entries.
            return Parse(string.Join(",", entries), problems);
        }
    }
}
