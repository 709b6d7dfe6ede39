/*
 * What each test starts from: a fresh config folder, the hud, the plug-in created as the loader
 * creates it, and a portal as the game builds it, with the console captured. Dispose destroys the
 * plug-in, which removes its patches, so tests run one at a time.
 */
using System;
using System.IO;
using BepInEx;
using ColoredPortals;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ColoredPortals.Tests
{
    internal sealed class World : IDisposable
    {
        private readonly StringWriter _console = new StringWriter();
        private readonly TextWriter _original = Console.Out;
        private GameObject _loader;

        public World(string configText = null)
        {
            Folder = Path.Combine(Path.GetTempPath(), "coloredportals-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            if (configText != null)
            {
                File.WriteAllText(ConfigFile, configText);
            }

            Console.SetOut(_console);
            Paths.ConfigPath = Folder;
            StandInWorld.CreateHud();
            Load();
        }

        public string Folder { get; }

        public string ConfigFile => Path.Combine(Folder, "zenvovik.coloredportals.cfg");

        public string PalettesFolder => Path.Combine(Folder, "ColoredPortals", "palettes");

        public Plugin Plugin { get; private set; }

        public TeleportWorld Portal { get; private set; }

        public string Output => _console.ToString();

        public ZDO PortalZdo => Portal.GetComponent<ZNetView>().GetZDO();

        public void Load()
        {
            _loader = new GameObject("BepInEx_Manager");
            Plugin = _loader.AddComponent<Plugin>();
            Portal = StandInWorld.CreatePortal();
        }

        public void Unload()
        {
            Object.Destroy(Portal.gameObject);
            Object.Destroy(_loader);
        }

        /// <summary>The player opens the portal's tag box, types and presses Enter; a frame passes.</summary>
        public void Type(string text)
        {
            Portal.Interact();
            TextInput.instance.OnEnter(text);
            PlayerLoop.Step(0.1f);
        }

        public void SetSetting(string section, string key, string value)
        {
            Plugin.Config.Bind(section, key, string.Empty, string.Empty).Value = value;
            PlayerLoop.Step(0.1f);
        }

        public Color StartColor(string layer) => Find<ParticleSystem>(layer).main.startColor.color;

        public MinMaxGradient StartGradient(string layer) => Find<ParticleSystem>(layer).main.startColor;

        public Color Glow => Portal.GetComponentsInChildren<Light>()[0].color;

        private T Find<T>(string name) where T : Component
        {
            return Array.Find(Portal.GetComponentsInChildren<T>(), component => component.name == name);
        }

        public void Dispose()
        {
            Unload();
            Console.SetOut(_original);
            Directory.Delete(Folder, true);
        }
    }
}
