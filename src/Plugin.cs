/*
 * Starts the mod when the plugin loader calls Awake, binding settings and applying the assembly's
 * Harmony patches, and removes those patches when the plugin object is destroyed.
 */
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;

namespace ColoredPortals
{
    /// <summary>
    /// Entry point, loaded by BepInEx.
    ///
    /// <para>
    /// This class does no patching itself. <see cref="Awake"/> binds the
    /// configuration, creates the Harmony instance, and patches everything
    /// declared in this assembly with <c>[HarmonyPatch]</c>.
    /// </para>
    /// </summary>
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    [BepInProcess("valheim.exe")]
    public sealed class Plugin : BaseUnityPlugin
    {
        public const string PluginGuid = "zenvovik.coloredportals";
        public const string PluginName = "Colored Portals";
        public const string PluginVersion = "0.2.0";

        private Harmony _harmony;

        internal static ManualLogSource Log { get; private set; }

        private void Awake()
        {
            // Set before Bind because Bind and the code it calls log through Plugin.Log.
            Log = Logger;

            // Bound before patching, so any patch that runs already sees loaded settings and
            // colors.
            ModConfig.Bind(Config);

            _harmony = new Harmony(PluginGuid);
            _harmony.PatchAll(typeof(Plugin).Assembly);

            Log.LogInfo("Colored Portals " + PluginVersion + " loaded.");
        }

        private void OnDestroy()
        {
            // The null check covers a destroy that follows an Awake which failed before the
            // Harmony instance was made.
            _harmony?.UnpatchSelf();
        }
    }
}
