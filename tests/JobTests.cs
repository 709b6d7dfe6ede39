/*
 * One test a job of the plug-in, each through Plugin.Awake and its patches as the loader and the
 * game join them, then the branches that the jobs rest on.
 */
using System.IO;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace ColoredPortals.Tests
{
    /// <summary>
    /// Every test wraps a World in a using block. Dispose then unloads the plug-in and deletes its
    /// temporary folder even when an assertion fails, so no config, palette file or patch reaches
    /// the next test.
    /// </summary>
    public sealed class JobTests
    {
        /// <summary>
        /// A failed parse fails the test at once, so an expected color can never quietly become the
        /// default out value.
        /// </summary>
        private static Color Hex(string hex)
        {
            Assert.True(ColorUtility.TryParseHtmlString(hex, out var color));
            return color;
        }

        private static bool SetTextPatched()
        {
            // GetPatchInfo gives null for a method that was never patched. Owners lists the
            // Harmony IDs holding patches, so this is true only while the plug-in's own ID has one
            // on SetText.
            var info = Harmony.GetPatchInfo(AccessTools.Method(typeof(TeleportWorld), "SetText"));
            return info != null && info.Owners.Contains(Plugin.PluginGuid);
        }

        [Fact]
        public void LoadWritesDefaultsReadsEditsAndRemovesPatchesOnDestroy()
        {
            using (var world = new World())
            {
                // After the first load the test expects a config with a tag limit of 32, seeded
                // pack files with a readme, and a log line naming the packs.
                Assert.Contains("MaxTagLength = 32", File.ReadAllText(world.ConfigFile));
                Assert.True(File.Exists(Path.Combine(world.PalettesFolder, "Winter.txt")));
                Assert.True(File.Exists(Path.Combine(world.PalettesFolder, "_README.txt")));
                Assert.Contains("Palette packs: Autumn, Christmas", world.Output);
                Assert.True(SetTextPatched());

                // Unload destroys both the portal and the loader object, and the check after it
                // expects that destroying the plug-in takes its patch off SetText.
                world.Unload();
                Assert.False(SetTextPatched());

                // The file is edited while nothing is loaded, so the next Load has to read the
                // Winter pack and the 999 limit from disk rather than keep earlier values.
                File.WriteAllText(
                    world.ConfigFile,
                    File.ReadAllText(world.ConfigFile).Replace("Pack = ", "Pack = Winter").Replace("MaxTagLength = 32", "MaxTagLength = 999"));
                File.Delete(Path.Combine(world.PalettesFolder, "Nordic.txt"));
                world.Load();

                // Winter's red is expected to replace the palette's red. The 999 limit is expected
                // to come back as 128, and the deleted Nordic.txt is expected not to be written
                // again.
                Assert.Equal(Hex("#E57373"), ModConfig.PaletteColors["red"]);
                Assert.Equal(128, ModConfig.MaxTagLength);
                Assert.False(File.Exists(Path.Combine(world.PalettesFolder, "Nordic.txt")));
            }
        }

        [Fact]
        public void ColoredTagStoresTagAndSendsColorThroughAWidenedBox()
        {
            using (var world = new World())
            {
                // The typed text is 42 characters, while Interact asks for a limit of 10 and
                // OnEnter cuts at the limit. The whole tag arriving therefore shows the box limit
                // was raised, and the 32-character tag sits exactly at the default MaxTagLength.
                var tag = new string('x', 32);
                world.Type("christmas=" + tag);

                Assert.Equal(tag, world.Portal.GetText());
                Assert.Equal("christmas", PortalColorStore.Read(world.PortalZdo));

                // Spaces around the name and the '=' are expected to be trimmed and the name
                // lowercased, so "Red = Home" gives the tag "Home" and the color "red".
                world.Type("Red = Home");
                Assert.Equal("Home", world.Portal.GetText());
                Assert.Equal("red", PortalColorStore.Read(world.PortalZdo));
            }
        }

        [Fact]
        public void RejectedKeepsTagPlainClearsColorAndFeedbackFollowsTheSetting()
        {
            using (var world = new World())
            {
                // Text with nothing after the '=' is expected to leave the previous tag and color
                // in place and to show a center message.
                world.Type("red=Home");
                world.Type("red=");
                Assert.Equal("Home", world.Portal.GetText());
                Assert.Equal("red", PortalColorStore.Read(world.PortalZdo));
                Assert.Contains("[Message Center] Add a tag after the '='", world.Output);

                // An unknown name is expected to keep the whole text as a plain tag and to clear
                // the stored color to empty.
                world.Type("foo=Home");
                Assert.Equal("foo=Home", world.Portal.GetText());
                Assert.Equal(string.Empty, PortalColorStore.Read(world.PortalZdo));
                Assert.Contains("'foo' is not a color.", world.Output);

                // Binding an existing section and key returns the entry already bound, so setting
                // Value turns feedback off in the running plug-in. The empty text must then change
                // nothing and print no message.
                world.Plugin.Config.Bind("Feedback", "EnableFeedback", true, string.Empty).Value = false;
                world.Type(string.Empty);
                Assert.Equal("foo=Home", world.Portal.GetText());
                Assert.DoesNotContain("The portal tag is empty.", world.Output);
            }
        }

        [Fact]
        public void PortalOfAnotherModIsLeftAlone()
        {
            using (var world = new World())
            {
                // With this flag set, the typed text must be stored unsplit and the stored color
                // left as "red". The sparks must also keep the prefab color from
                // StandInWorld.CreatePortal, even after an extra frame.
                world.PortalZdo.Set("vh_household_portal", true);
                world.PortalZdo.Set(PortalColorStore.ColorKey, "red");
                world.Type("blue=Home");
                PlayerLoop.Step(0.1f);

                Assert.Equal("blue=Home", world.Portal.GetText());
                Assert.Equal("red", PortalColorStore.Read(world.PortalZdo));
                Assert.Equal(new Color(1f, 0.62f, 0.25f), world.StartColor("sparks"));
            }
        }

        [Fact]
        public void SingleColorTintsSwirlFlameAndGlow()
        {
            using (var world = new World())
            {
                world.Type("red=Home");
                var red = Hex("#E53935");

                Assert.Equal(red, world.StartColor("sparks"));
                Assert.Equal(red, world.StartColor("smoke"));
                // Multiplying a Color by 0.45 scales all four channels, alpha included, so the
                // flame is a dimmer and more transparent copy of the swirl color.
                Assert.Equal(red * 0.45f, world.StartColor("blue flames"));
                Assert.Equal(red, world.Glow);
            }
        }

        [Fact]
        public void PlainTagOrUnknownNameRestoresVanillaColors()
        {
            using (var world = new World())
            {
                // Three paths must each restore the prefab colors: a plain tag after a colored
                // one, a name absent from the palette, and a Palette change that drops the name a
                // portal already uses.
                world.Type("red=Home");
                world.Type("Home");
                Assert.Equal(new Color(0.4f, 0.4f, 0.45f, 0.5f), world.StartColor("smoke"));
                Assert.Equal(new Color(1f, 0.55f, 0.2f), world.Glow);

                world.Type("teal=Home");
                Assert.Equal(new Color(1f, 0.62f, 0.25f), world.StartColor("sparks"));

                world.Type("green=Home");
                world.SetSetting("Colors", "Palette", "teal=#008080");
                Assert.Equal(new Color(0.35f, 0.6f, 1f), world.StartColor("blue flames"));
            }
        }

        [Fact]
        public void PackMixesSlicesPerLayerAndSlidesFlameAndGlow()
        {
            using (var world = new World())
            {
                // The pack file holds three colors, and the Palette is replaced with a single
                // white entry before "trio" is typed.
                File.WriteAllText(Path.Combine(world.PalettesFolder, "Trio.txt"), "a=#FF0000\nb=#00FF00\nc=#0000FF\n");
                world.SetSetting("Colors", "Palette", "white=#FFFFFF");
                world.Type("trio=Home");
                var colors = new[] { Hex("#FF0000"), Hex("#00FF00"), Hex("#0000FF") };

                var sparks = world.StartGradient("sparks");
                var smoke = world.StartGradient("smoke");
                // The sparks gradient must keep the file order. Smoke must start at the third
                // color, so each layer begins at a different slice of the pack.
                Assert.Equal(ParticleSystemGradientMode.RandomColor, sparks.mode);
                Assert.Equal(colors, sparks.gradient.colorKeys.Select(key => key.color));
                Assert.Equal(new[] { colors[2], colors[0], colors[1] }, smoke.gradient.colorKeys.Select(key => key.color));

                var glow = world.Glow;
                // After 1.5 seconds the glow must have moved on, and the flame must still follow
                // it at 0.45.
                PlayerLoop.Step(1.5f);
                Assert.NotEqual(glow, world.Glow);
                Assert.Equal(world.Glow * 0.45f, world.StartColor("blue flames"));
            }
        }

        [Fact]
        public void PackSettingRebuildsColorsForPortalsAlreadyThere()
        {
            using (var world = new World())
            {
                world.Type("red=Home");
                // A padded, upper-case pack name must still select Winter and recolor the portal
                // without retyping. A missing pack and a pack with no valid entries must each be
                // logged and fall back to the palette's red.
                world.SetSetting("Colors", "Pack", "  WINTER ");
                Assert.Equal(Hex("#E57373"), world.StartColor("sparks"));

                world.SetSetting("Colors", "Pack", "Missing");
                Assert.Contains("Palette pack 'Missing' was not found", world.Output);
                Assert.Equal(Hex("#E53935"), world.StartColor("sparks"));

                File.WriteAllText(Path.Combine(world.PalettesFolder, "Broken.txt"), "red=#nothex\n");
                world.SetSetting("Colors", "Pack", "Broken");
                Assert.Contains("Palette pack 'Broken' has no valid colors", world.Output);
                Assert.Contains("invalid hex color '#nothex'", world.Output);
                Assert.Equal(Hex("#E53935"), world.StartColor("sparks"));
            }
        }

        [Fact]
        public void DumpWritesPortalHierarchyToTheLog()
        {
            // The config text exists before the first load, so the dump is expected in the output
            // without any typing.
            using (var world = new World("[Debug]\nDumpPortalHierarchy = true\n"))
            {
                Assert.Contains("ParticleSystem 'blue flames' startColor", world.Output);
                Assert.Contains("Renderer 'smoke' materials: smoke_mat", world.Output);
                Assert.Contains("Light 'Point light' color", world.Output);
            }
        }
    }
}
