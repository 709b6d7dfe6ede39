/*
 * Manages the palette folder on disk: it writes the bundled theme packs and a readme once, lists
 * the pack files, and reads one pack by name. EnsureBundledPacks keeps a record file of the
 * bundled pack names it has handled. With that record a later run neither overwrites a player's
 * edit nor recreates a deleted pack, while names added to BundledPacks later still get written.
 * Files whose names start with '_' hold this bookkeeping and are hidden from listing and reading,
 * so they never count as packs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ColoredPortals
{
    /// <summary>
    /// Reads and writes palette packs: plain text files next to the config file, one
    /// <c>name=#RRGGBB</c> entry per line.
    ///
    /// <para>
    /// Pure file work with no Unity dependency.
    /// </para>
    /// </summary>
    public static class PalettePackStore
    {
        /// <summary>
        /// Listing and reading both depend on this extension, so a file with any other extension is
        /// never treated as a pack.
        /// </summary>
        public const string PackExtension = ".txt";
        /// <summary>
        /// The leading '_' on both names is what keeps ListPackNames from listing these files as
        /// packs.
        /// </summary>
        private const string ReadmeFileName = "_README.txt";
        private const string InstalledFileName = "_installed.txt";

        /// <summary>
        /// The built-in theme packs, written to the palette folder on first use.
        ///
        /// <para>
        /// Each one has the same names as the default palette, so a color named in the
        /// config still means something no matter which pack is active.
        /// </para>
        /// </summary>
        public static readonly IReadOnlyDictionary<string, string> BundledPacks =
            new Dictionary<string, string>(StringComparer.Ordinal)
            {
                ["Halloween"] = "# Halloween: pumpkin orange, witch purple, and sickly greens.\n"
                              + "red=#B71C1C\nblue=#3949AB\ngreen=#7CB342\nyellow=#FFB300\n"
                              + "purple=#6A1B9A\norange=#FF6F00\nwhite=#F5F0E1\ncyan=#26A69A\npink=#AD1457\n",

                ["Winter"] = "# Winter: frosted, pale, and icy.\n"
                           + "red=#E57373\nblue=#64B5F6\ngreen=#81C784\nyellow=#FFF59D\n"
                           + "purple=#B39DDB\norange=#FFCC80\nwhite=#FFFFFF\ncyan=#80DEEA\npink=#F8BBD0\n",

                ["Nordic"] = "# Nordic: muted, earthy, and Scandinavian.\n"
                           + "red=#B5523B\nblue=#3E6A8A\ngreen=#5E7F5A\nyellow=#D9A441\n"
                           + "purple=#7A5C8E\norange=#C97B45\nwhite=#EDE8DC\ncyan=#6FA3A6\npink=#B98A9B\n",

                ["Rainbow"] = "# Rainbow: every hue at full saturation.\n"
                            + "red=#FF1744\nblue=#2979FF\ngreen=#00E676\nyellow=#FFEA00\n"
                            + "purple=#D500F9\norange=#FF9100\nwhite=#FFFFFF\ncyan=#00E5FF\npink=#FF4081\n",

                ["Christmas"] = "# Christmas: holly red, pine green, gold, and icy blue.\n"
                              + "red=#D32F2F\nblue=#42A5F5\ngreen=#2E7D32\nyellow=#FFD54F\n"
                              + "purple=#8E24AA\norange=#EF6C00\nwhite=#F5F5F5\ncyan=#4DD0E1\npink=#F06292\n",

                ["Summer"] = "# Summer: sun, sea, and fresh leaves.\n"
                           + "red=#FF5252\nblue=#29B6F6\ngreen=#66BB6A\nyellow=#FFEE58\n"
                           + "purple=#AB47BC\norange=#FFA726\nwhite=#FFFDE7\ncyan=#26C6DA\npink=#FF80AB\n",

                ["Autumn"] = "# Autumn: rust, goldenrod, plum, and slate.\n"
                           + "red=#A93226\nblue=#5D6D7E\ngreen=#7D8C2B\nyellow=#E0A526\n"
                           + "purple=#7E3F5C\norange=#D35400\nwhite=#F4ECD8\ncyan=#5F9E8F\npink=#C27C8A\n",

                ["Ocean"] = "# Ocean: deep water, coral, sand, and sea foam.\n"
                          + "red=#FF6F61\nblue=#1565C0\ngreen=#26A69A\nyellow=#FFE082\n"
                          + "purple=#5E35B1\norange=#FF8A65\nwhite=#E0F7FA\ncyan=#00BCD4\npink=#F48FB1\n",

                ["Neon"] = "# Neon: bright, electric, and loud.\n"
                         + "red=#FF073A\nblue=#1F51FF\ngreen=#39FF14\nyellow=#FFFF33\n"
                         + "purple=#BC13FE\norange=#FF6700\nwhite=#F0F0FF\ncyan=#00FFFF\npink=#FF10F0\n",
            };

        /// <summary>
        /// Written only when _README.txt is missing, so a player's edits to it stay. It uses '\r\n'
        /// line endings while the packs use '\n', and ParsePackText reads both alike because it
        /// trims each line.
        /// </summary>
        private const string ReadmeText =
            "PALETTE PACKS FOR COLORED PORTALS\r\n"
            + "=================================\r\n"
            + "\r\n"
            + "A palette pack is a color theme. Switching packs changes what each color name looks like.\r\n"
            + "Your tags and links do not change.\r\n"
            + "\r\n"
            + "USE A PACK\r\n"
            + "----------\r\n"
            + "1. Close the game.\r\n"
            + "2. Open BepInEx/config/zenvovik.coloredportals.cfg in a text editor.\r\n"
            + "3. In the [Colors] section, set Pack to the pack name, for example:\r\n"
            + "       Pack = Winter\r\n"
            + "4. Save the file and start the game.\r\n"
            + "5. Type red=Home in a portal tag box. The swirl uses the pack's red.\r\n"
            + "\r\n"
            + "To go back to the default colors, leave Pack empty. The Palette setting is used again.\r\n"
            + "Pack names are not case-sensitive.\r\n"
            + "\r\n"
            + "BUNDLED PACKS\r\n"
            + "-------------\r\n"
            + "Halloween, Winter, Nordic, Rainbow, Christmas, Summer, Autumn, Ocean, Neon.\r\n"
            + "Each has the same nine names as the default palette:\r\n"
            + "red, blue, green, yellow, purple, orange, white, cyan, pink.\r\n"
            + "\r\n"
            + "MIXED COLORS: TYPE A PACK NAME\r\n"
            + "------------------------------\r\n"
            + "Any pack name also works before the = in a portal tag box. The sparkles mix the pack's colors:\r\n"
            + "    christmas=Home     sparkles in mixed Christmas colors\r\n"
            + "    red=Home           one red, from the active pack\r\n"
            + "- The swirl has layers (sparkles, flame, smoke). Each layer mixes its own slice of 3 colors from the file,\r\n"
            + "  and the slices start at different colors, so the layers differ.\r\n"
            + "- Each sparkle gets a random color from its slice. Most are a blend of two neighboring colors.\r\n"
            + "- The flame and the portal glow slide through every color in the pack, about one color every 1.5 seconds.\r\n"
            + "- Mixed colors work whatever Pack is set to. Every player needs the same pack file to see the same colors.\r\n"
            + "\r\n"
            + "MAKE YOUR OWN PACK\r\n"
            + "------------------\r\n"
            + "1. Create a text file in this folder, for example Sunset.txt. The name without .txt is the pack name.\r\n"
            + "2. Put one color per line as name=#RRGGBB, with a six-digit hex code.\r\n"
            + "3. Lines that start with # are comments. Blank lines are ignored.\r\n"
            + "4. Set Pack = Sunset in the config and restart the game.\r\n"
            + "\r\n"
            + "Example:\r\n"
            + "    # Sunset: warm colors for evening portals.\r\n"
            + "    red=#D84315\r\n"
            + "    blue=#5C6BC0\r\n"
            + "    green=#9CCC65\r\n"
            + "    yellow=#FFCA28\r\n"
            + "    purple=#AB47BC\r\n"
            + "    orange=#FF7043\r\n"
            + "    white=#FFF8E1\r\n"
            + "    cyan=#4DB6AC\r\n"
            + "    pink=#EC407A\r\n"
            + "\r\n"
            + "TIPS\r\n"
            + "----\r\n"
            + "- Use the nine default names so players know what to type. Other names also work, but players must type them.\r\n"
            + "- An invalid line is skipped with a warning in the log. The other colors still work.\r\n"
            + "- A pack with no valid colors is not used. The default palette is used instead, with a warning.\r\n"
            + "- Names that start with _ are not listed as packs.\r\n"
            + "- The mod never rewrites a pack file that exists, so your edits stay. A bundled pack you delete stays deleted.\r\n"
            + "- New bundled packs are added when the mod is updated. Your edited packs are not touched.\r\n"
            + "- To share a pack, send its .txt file. Everyone who uses it must set Pack to the same name.\r\n"
            + "\r\n"
            + "WHEN YOU SWITCH PACKS\r\n"
            + "---------------------\r\n"
            + "Each portal saves its color name, such as red, not the hex value. After a switch, a portal shows\r\n"
            + "its saved name in the new pack. If the new pack does not have that name, the portal shows its\r\n"
            + "normal vanilla color until you type a new color for it. The tag is never changed by a pack switch.\r\n";

        /// <summary>
        /// Writes the built-in packs that are missing, and the README.
        ///
        /// <para>
        /// Never overwrites a pack that is already there, so your edits survive. A
        /// bundled pack you delete is not written again either.
        /// </para>
        ///
        /// <para>
        /// Packs already listed in <c>_installed.txt</c> are skipped; every other
        /// bundled pack is added to that list.
        /// </para>
        /// </summary>
        public static int EnsureBundledPacks(string folder)
        {
            // An empty folder would make Path.Combine build paths relative to the working
            // directory, so it is refused up front.
            if (string.IsNullOrEmpty(folder))
            {
                throw new ArgumentException("Folder is required.", "folder");
            }

            // Creates the folder and any missing parents, and does nothing if it already exists.
            Directory.CreateDirectory(folder);

            string readmePath = Path.Combine(folder, ReadmeFileName);
            // Checked apart from the record, so a deleted readme comes back on the next run.
            if (!File.Exists(readmePath))
            {
                File.WriteAllText(readmePath, ReadmeText);
            }

            string installedPath = Path.Combine(folder, InstalledFileName);
            // The record is compared without case, so a hand-written 'winter' still counts as
            // Winter. With no record file, every bundled pack is a candidate, as on a first run.
            var installed = new HashSet<string>(
                File.Exists(installedPath) ? File.ReadAllLines(installedPath) : new string[0],
                StringComparer.OrdinalIgnoreCase);

            // Counts only the files actually created, for the log line in ModConfig.
            int written = 0;

            foreach (var pack in BundledPacks)
            {
                // A name in the record is skipped even when its file is gone, which is how a
                // deleted bundled pack stays deleted.
                if (installed.Contains(pack.Key))
                {
                    continue;
                }

                // The dictionary key becomes the file name, so the pack's name on disk has the
                // same case as its key.
                var path = Path.Combine(folder, pack.Key + PackExtension);

                // An existing file, such as a hand-made Winter.txt, is left alone and not counted,
                // but it is still recorded below.
                if (!File.Exists(path))
                {
                    File.WriteAllText(path, pack.Value);
                    written++;
                }

                // Recorded whether it was written or found, so later runs never touch this pack
                // again.
                installed.Add(pack.Key);
            }

            // The record is rewritten on every call, sorted, and it also keeps any extra names a
            // player added to it.
            File.WriteAllLines(
                installedPath,
                installed.OrderBy(name => name, StringComparer.OrdinalIgnoreCase).ToArray());

            // A first run into an empty folder returns 9. After the player deletes Winter.txt, the
            // next run returns 0, and after a new name is added to BundledPacks it returns 1.
            return written;
        }

        /// <summary>
        /// Pack names on disk, sorted, without the extension. Files whose name starts
        /// with _ (the README and installed-pack list) are not listed.
        /// </summary>
        public static IReadOnlyList<string> ListPackNames(string folder)
        {
            // A missing folder gives an empty list rather than an exception, so callers can list
            // packs before the folder exists.
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                return new string[0];
            }

            // Names keep their case from disk, and sorting ignores case, so 'autumn' comes before
            // 'Christmas'.
            return Directory.GetFiles(folder, "*" + PackExtension)
                            .Select(Path.GetFileNameWithoutExtension)
                            .Where(name => !name.StartsWith("_", StringComparison.Ordinal))
                            .OrderBy(name => name, StringComparer.OrdinalIgnoreCase)
                            .ToArray();
        }

        /// <summary>
        /// Reads a pack, matching the name case-insensitively, so <c>christmas</c>
        /// and <c>Christmas</c> both find <c>Christmas.txt</c>.
        /// </summary>
        public static bool TryReadPack(string folder, string packName, out string text)
        {
            // Set first, so every false return leaves text null.
            text = null;

            if (string.IsNullOrWhiteSpace(packName))
            {
                return false;
            }

            // Whitespace around the name is ignored, so ' Winter ' finds Winter.txt.
            var wanted = packName.Trim();

            // Matching against ListPackNames, not opening a path built from the given name, means
            // only listed files can be read: '_README' and names with no .txt file return false.
            foreach (var name in ListPackNames(folder))
            {
                if (string.Equals(name, wanted, StringComparison.OrdinalIgnoreCase))
                {
                    // The name from the listing is used, not the typed one, so the path has the
                    // case found on disk; a read error here passes to the caller.
                    text = File.ReadAllText(Path.Combine(folder, name + PackExtension));
                    return true;
                }
            }

            return false;
        }
    }
}
