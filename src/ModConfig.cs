/*
 * Holds the mod's settings and the colors built from them as shared static state. Bind must run
 * first: it registers every setting, writes the bundled packs, logs the packs on disk, and builds
 * both color tables, and every property reads a bound entry. The active palette comes from the
 * Pack file when Pack is set and that file has valid colors, and otherwise from the Palette
 * setting. Separately, every pack on disk is loaded as a list of colors for mixed tags. Both
 * tables are rebuilt whenever Palette or Pack changes.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;

namespace ColoredPortals
{
    /// <summary>
    /// The player-facing settings. All of them live in the BepInEx configuration
    /// file and are changeable without a rebuild.
    /// </summary>
    internal static class ModConfig
    {
        /// <summary>
        /// Uses the same nine names as each bundled pack, so switching between this palette and a
        /// pack keeps every typed name valid.
        /// </summary>
        internal const string DefaultPalette =
            "red=#E53935,blue=#1E88E5,green=#43A047,yellow=#FDD835,purple=#8E24AA,orange=#FB8C00,white=#FFFFFF,cyan=#00ACC1,pink=#D81B60";

        /// <summary>
        /// These entries are null until Bind runs, so each property below throws if it is read
        /// earlier.
        /// </summary>
        private static ConfigEntry<int> _maxTagLength;
        private static ConfigEntry<string> _palette;
        private static ConfigEntry<string> _pack;
        private static ConfigEntry<bool> _enableFeedback;
        private static ConfigEntry<bool> _dumpPortalHierarchy;
        private static ConfigEntry<float> _flameBrightness;

        /// <summary>
        /// Keys are lower case, as PaletteParser produces them, and lookups are ordinal, so callers
        /// must pass lower-cased names.
        /// </summary>
        private static Dictionary<string, Color> _paletteColors = new Dictionary<string, Color>(StringComparer.Ordinal);
        /// <summary>
        /// Maps each lower-cased pack file name to its parsed colors; it holds every usable pack on
        /// disk, not only the active one.
        /// </summary>
        private static Dictionary<string, Color[]> _packColors =
            new Dictionary<string, Color[]>(StringComparer.Ordinal);

        internal static int MaxTagLength
        {
            get { return _maxTagLength.Value; }
        }

        internal static bool EnableFeedback
        {
            get { return _enableFeedback.Value; }
        }

        internal static float FlameBrightness
        {
            get { return _flameBrightness.Value; }
        }

        internal static bool DumpPortalHierarchy
        {
            get { return _dumpPortalHierarchy.Value; }
        }

        internal static IReadOnlyDictionary<string, Color> PaletteColors
        {
            get { return _paletteColors; }
        }

        /// <summary>
        /// The folder where palette packs are read from and written to.
        /// </summary>
        internal static string PalettesFolder
        {
            get
            {
                return System.IO.Path.Combine(BepInEx.Paths.ConfigPath, "ColoredPortals", "palettes");
            }
        }

        /// <summary>
        /// The names of the packs loaded from disk, in lower case.
        /// </summary>
        internal static IEnumerable<string> PackNames
        {
            get { return _packColors.Keys; }
        }

        internal static bool TryGetPackColors(string name, out Color[] colors)
        {
            // Dictionary keys cannot be null, so a null name is looked up as an empty string
            // instead of throwing.
            return _packColors.TryGetValue(name ?? string.Empty, out colors);
        }

        /// <summary>
        /// True when <paramref name="name"/> is a known color or pack name.
        /// </summary>
        internal static bool IsKnownColor(string name)
        {
            // Palette and pack names share this one check, so a pack name counts as known just as
            // a color name does.
            return !string.IsNullOrEmpty(name)
                   && (_paletteColors.ContainsKey(name) || _packColors.ContainsKey(name));
        }

        internal static void Bind(ConfigFile config)
        {
            // The range of 1 to 128 keeps the value valid for ColoredPortalsParser.Parse, which
            // throws below 1.
            _maxTagLength = config.Bind(
                "Tags",
                "MaxTagLength",
                32,
                new ConfigDescription(
                    "Maximum portal tag length in characters. Vanilla is 10. Applies to the portal tag box.",
                    new AcceptableValueRange<int>(1, 128)));

            _palette = config.Bind(
                "Colors",
                "Palette",
                DefaultPalette,
                "Comma-separated name=#RRGGBB entries. Names are typed before '=' in the portal tag box (for example " +
                "red=Home). Used when Colors / Pack is empty or not found.");

            _pack = config.Bind(
                "Colors",
                "Pack",
                string.Empty,
                "Name of a palette pack file in BepInEx/config/ColoredPortals/palettes, without .txt (for example " +
                "Halloween, Winter, Nordic). When set and found, it replaces Palette. Empty uses Palette.");

            _enableFeedback = config.Bind(
                "Feedback",
                "EnableFeedback",
                true,
                "Show in-game messages when a portal tag is refused or a color is not recognized.");

            _flameBrightness = config.Bind(
                "Tuning",
                "FlameBrightness",
                0.45f,
                new ConfigDescription(
                    "Brightness of the recolored swirling flame, as a multiple of the palette color. " +
                    "Lower is dimmer. 1.0 is the raw palette color, which is too bright for the additive flame.",
                    new AcceptableValueRange<float>(0f, 2f)));

            _dumpPortalHierarchy = config.Bind(
                "Debug",
                "DumpPortalHierarchy",
                false,
                "Write each portal's particle systems, renderers, materials, and lights to the BepInEx log when it loads. " +
                "For diagnosing colors. Takes effect on the next load.");

            // The packs are written before RebuildPalette, so a Pack setting that names a bundled
            // pack resolves on the very first run.
            EnsureBundledPacks();
            LogAvailablePacks();

            RebuildPalette();

            // Edits made while the game runs take effect without a restart; each rebuild also
            // rereads the pack files from disk.
            _palette.SettingChanged += (sender, args) => RebuildPalette();
            _pack.SettingChanged += (sender, args) => RebuildPalette();
        }

        /// <summary>
        /// Writes the built-in theme packs next to the config file, so anyone can see
        /// what a pack looks like and edit it.
        ///
        /// <para>
        /// Never overwrites a pack that is already there, and never brings back one
        /// that was deleted. <c>_README.txt</c> and <c>_installed.txt</c> are not packs.
        /// </para>
        /// </summary>
        private static void EnsureBundledPacks()
        {
            // File errors are logged and swallowed, so a folder that cannot be written does not
            // stop the rest of Bind.
            try
            {
                int written = PalettePackStore.EnsureBundledPacks(PalettesFolder);
                if (written > 0)
                {
                    Plugin.Log.LogInfo(string.Format("Wrote {0} palette pack(s) to {1}.", written, PalettesFolder));
                }
            }
            catch (Exception failure)
            {
                Plugin.Log.LogWarning("Could not create palette packs in " + PalettesFolder + ": " + failure.Message);
            }
        }

        private static void LogAvailablePacks()
        {
            var names = PalettePackStore.ListPackNames(PalettesFolder);

            if (names.Count > 0)
            {
                Plugin.Log.LogInfo("Palette packs: " + string.Join(", ", names));
            }
        }

        private static void RebuildPalette()
        {
            var problems = new List<string>();
            Dictionary<string, string> entries = null;

            // A Pack value of ' winter ' trims to 'winter' and, since matching ignores case, reads
            // Winter.txt.
            string pack = (_pack.Value ?? string.Empty).Trim();
            string packText;

            if (pack.Length > 0 && PalettePackStore.TryReadPack(PalettesFolder, pack, out packText))
            {
                entries = PaletteParser.ParsePackText(packText, problems);

                // A pack that exists but yields no entries is treated like a missing one and falls
                // back to Palette.
                if (entries.Count == 0)
                {
                    Plugin.Log.LogWarning(
                        "Palette pack '" + pack + "' has no valid colors. Using Colors / Palette.");
                    entries = null;
                }
            }
            else if (pack.Length > 0)
            {
                Plugin.Log.LogWarning(
                    "Palette pack '" + pack + "' was not found in " + PalettesFolder + ". Using Colors / Palette.");
            }

            if (entries == null)
            {
                // The comma-separated Palette value is a single line, so ParsePackText hands it to
                // Parse as it is.
                entries = PaletteParser.ParsePackText(_palette.Value, problems);
            }

            var converted = new Dictionary<string, Color>(StringComparer.Ordinal);

            foreach (var entry in entries)
            {
                Color color;
                // An entry that Unity cannot convert is dropped and added to the parse problems,
                // so all warnings are logged together below.
                if (ColorUtility.TryParseHtmlString(entry.Value, out color))
                {
                    converted[entry.Key] = color;
                    continue;
                }

                problems.Add("Palette entry '" + entry.Key + "' could not be converted to a color.");
            }

            foreach (var problem in problems)
            {
                Plugin.Log.LogWarning("Palette: " + problem);
            }

            // The new dictionaries replace the old ones by reference instead of being changed in
            // place, so a reader holding the old table still sees a complete one.
            _paletteColors = converted;
            _packColors = LoadPackColors();
        }

        private static Dictionary<string, Color[]> LoadPackColors()
        {
            var result = new Dictionary<string, Color[]>(StringComparer.Ordinal);

            foreach (var name in PalettePackStore.ListPackNames(PalettesFolder))
            {
                string text;
                if (!PalettePackStore.TryReadPack(PalettesFolder, name, out text))
                {
                    continue;
                }

                var problems = new List<string>();
                var entries = PaletteParser.ParsePackText(text, problems);

                foreach (var problem in problems)
                {
                    Plugin.Log.LogWarning("Palette pack '" + name + "': " + problem);
                }

                // Pack colors keep no names; only the values are used, and any that cannot be
                // converted are skipped without a report.
                var colors = new List<Color>();
                foreach (var hex in entries.Values)
                {
                    Color color;
                    if (ColorUtility.TryParseHtmlString(hex, out color))
                    {
                        colors.Add(color);
                    }
                }

                // A pack with no usable color is left out, so its name is not offered as a mixed
                // color.
                if (colors.Count > 0)
                {
                    // Lower-casing the file name matches the lower-cased names that the tag parser
                    // returns.
                    result[name.ToLowerInvariant()] = colors.ToArray();
                }
            }

            return result;
        }
    }
}
