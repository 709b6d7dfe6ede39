/*
 * The start: does the loader's and the game's part and no more. It points the config folder at the
 * first argument, creates the plug-in as the loader does, builds a portal as the game does, types
 * each further argument into the portal's tag box, steps a few frames, and prints what the portal
 * shows. At the end it destroys the plug-in.
 */
using System;
using System.Linq;
using BepInEx;
using ColoredPortals;
using UnityEngine;
using Object = UnityEngine.Object;

internal static class Program
{
    private static int Main(string[] args)
    {
        if (args.Length == 0)
        {
            Console.WriteLine("usage: start <config folder> [text typed into the tag box]...");
            return 2;
        }

        Paths.ConfigPath = args[0];
        StandInWorld.CreateHud();
        var loader = new GameObject("BepInEx_Manager");
        loader.AddComponent<Plugin>();

        var portal = StandInWorld.CreatePortal();
        PlayerLoop.Step(0.5f);

        foreach (var text in args.Skip(1))
        {
            Console.WriteLine("> typed \"" + text + "\"");
            portal.Interact();
            TextInput.instance.OnEnter(text);
            for (int frame = 0; frame < 3; frame++)
            {
                PlayerLoop.Step(0.5f);
            }

            Print(portal);
        }

        Object.Destroy(loader);
        return 0;
    }

    private static void Print(TeleportWorld portal)
    {
        Console.WriteLine("  tag: \"" + portal.GetText() + "\"");
        Console.WriteLine("  stored color: \"" + portal.GetComponent<ZNetView>().GetZDO().GetString("coloredportals.color") + "\"");
        foreach (var system in portal.GetComponentsInChildren<ParticleSystem>())
        {
            var startColor = system.main.startColor;
            var shown = startColor.gradient == null
                ? startColor.color.ToString()
                : string.Join(" | ", startColor.gradient.colorKeys.Select(key => key.color.ToString()));
            Console.WriteLine("  " + system.name + " (" + startColor.mode + "): " + shown);
        }

        foreach (var glow in portal.GetComponentsInChildren<Light>())
        {
            Console.WriteLine("  " + glow.name + ": " + glow.color);
        }
    }
}
