/*
 * The parsing rules that tagging and the palette rest on, grouped by part.
 */
using System.Collections.Generic;
using Xunit;

namespace ColoredPortals.Tests
{
    /// <summary>
    /// Each test calls the parsers directly on literal text, with no World, plug-in or frames
    /// involved.
    /// </summary>
    public sealed class RuleTests
    {
        [Fact]
        public void TagParserSplitsAtFirstEqualsPrefersPaletteAndLimitsTheTagOnly()
        {
            var palette = new[] { "Red", "winter" };
            var packs = new[] { "Winter", "Christmas" };

            // The name is trimmed and lowercased, and only the first '=' splits, so the tag is
            // "a=b", which fits the limit of 3.
            var split = ColoredPortalsParser.Parse(" RED =a=b\t", palette, 3, packs);
            Assert.Equal(TagParseKind.Colored, split.Kind);
            Assert.Equal("red", split.Color);
            Assert.Equal("a=b", split.Tag);

            // "winter" is found in the palette, so it is not mixed even though a pack shares the
            // name. A 4-character tag is rejected, and text beginning with '=' is kept whole with
            // a warning.
            Assert.False(ColoredPortalsParser.Parse("winter=x", palette, 3, packs).IsMixed);
            Assert.True(ColoredPortalsParser.Parse("christmas=x", palette, 3, packs).IsMixed);
            Assert.Equal(TagParseKind.Rejected, ColoredPortalsParser.Parse("red=abcd", palette, 3, packs).Kind);
            Assert.Null(ColoredPortalsParser.Parse("abc", palette, 3, packs).Warning);
            Assert.Equal(
                "Nothing before '=', so the whole text is used as the tag.",
                ColoredPortalsParser.Parse("=ab", palette, 3, packs).Warning);
        }

        [Fact]
        public void PaletteParserKeepsFirstDuplicateAndSkipsBadEntries()
        {
            var problems = new List<string>();
            // "E53935" must gain a '#' and a lowercased name. Each of the other four entries is
            // expected to be dropped and to add one problem.
            var entries = PaletteParser.Parse("Red=E53935, red=#000000, dark red=#111111, blue=#12345, =#FFFFFF", problems);

            Assert.Equal(new Dictionary<string, string> { ["red"] = "#E53935" }, entries);
            Assert.Equal(4, problems.Count);

            // '#' comment lines, blank lines, a line without '=' and a CRLF ending must all be
            // handled.
            var pack = PaletteParser.ParsePackText("# comment\n\ngreen=#00FF00\r\nnoequals\n", problems);
            Assert.Equal(new Dictionary<string, string> { ["green"] = "#00FF00" }, pack);
        }
    }
}
