/*
 * The Harmony patches that Plugin.Awake applies with PatchAll. A portal that wakes gets the color
 * RPC and a SwirlRecolorer; the portal's tag box takes a color name, '=' and a full tag; and the
 * text set on a portal is parsed, so a colored tag stores the tag and sends the color to everybody.
 * Portals that another mod manages are left as they are.
 */
using System;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace ColoredPortals
{
    [HarmonyPatch(typeof(TeleportWorld), "Awake")]
    internal static class TeleportWorldAwakePatch
    {
        private static void Postfix(TeleportWorld __instance)
        {
            var view = __instance.GetComponent<ZNetView>();
            if (view != null && view.IsValid())
            {
                view.Register<string>(
                    PortalColorStore.RpcSetColor,
                    (sender, colorName) => PortalColorStore.HandleSetColor(__instance, colorName));
            }

            __instance.gameObject.AddComponent<SwirlRecolorer>();

            if (ModConfig.DumpPortalHierarchy)
            {
                DumpHierarchy(__instance);
            }
        }

        private static void DumpHierarchy(TeleportWorld portal)
        {
            Plugin.Log.LogInfo("Portal '" + portal.name + "':");

            foreach (var system in portal.GetComponentsInChildren<ParticleSystem>())
            {
                Plugin.Log.LogInfo("  ParticleSystem '" + system.name + "' startColor " + system.main.startColor.color);
            }

            foreach (var renderer in portal.GetComponentsInChildren<Renderer>())
            {
                var materials = renderer.sharedMaterials.Select(material => material == null ? "null" : material.name);
                Plugin.Log.LogInfo("  Renderer '" + renderer.name + "' materials: " + string.Join(", ", materials));
            }

            foreach (var light in portal.GetComponentsInChildren<Light>())
            {
                Plugin.Log.LogInfo("  Light '" + light.name + "' color " + light.color);
            }
        }
    }

    [HarmonyPatch(typeof(TextInput), "RequestText")]
    internal static class TextInputRequestTextPatch
    {
        private static void Prefix(TextReceiver sender, ref int charLimit)
        {
            if (!(sender is TeleportWorld))
            {
                return;
            }

            // Room for the longest color or pack name, the '=' and a tag of the full length.
            int longestName = ModConfig.PaletteColors.Keys.Concat(ModConfig.PackNames)
                .Select(name => name.Length)
                .DefaultIfEmpty(0)
                .Max();

            charLimit = Math.Max(charLimit, longestName + 1 + ModConfig.MaxTagLength);
        }
    }

    [HarmonyPatch(typeof(TeleportWorld), "SetText")]
    internal static class TeleportWorldSetTextPatch
    {
        private static bool Prefix(TeleportWorld __instance, ref string text)
        {
            var view = __instance.GetComponent<ZNetView>();
            if (view == null || !view.IsValid() || PortalColorStore.IsManagedByOtherMod(view.GetZDO()))
            {
                return true;
            }

            var result = ColoredPortalsParser.Parse(
                text, ModConfig.PaletteColors.Keys, ModConfig.MaxTagLength, ModConfig.PackNames);

            if (result.Kind == TagParseKind.Rejected)
            {
                ShowFeedback(result.Error);
                return false;
            }

            if (result.Kind == TagParseKind.PlainTag)
            {
                ShowFeedback(result.Warning);
            }

            // A plain tag sends an empty name, which clears the color.
            text = result.Tag;
            view.InvokeRPC(ZNetView.Everybody, PortalColorStore.RpcSetColor, result.Color ?? string.Empty);
            return true;
        }

        private static void ShowFeedback(string message)
        {
            if (ModConfig.EnableFeedback && message != null && MessageHud.instance != null)
            {
                MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, message);
            }
        }
    }
}
