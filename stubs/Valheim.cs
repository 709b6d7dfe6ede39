/*
 * Stand-in for the game, Valheim, which no registry serves. It holds only the members that the
 * plug-in, the start and the tests call: a portal with a tag, its network view with a ZDO owned by
 * this machine and RPCs delivered to the handlers registered here, the tag text box, and the
 * on-screen message display, which writes to the console. StandInWorld is not the game's: it
 * builds the portal the way the game's prefab is made, with sparkles, flame, smoke and a glow.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public sealed class ZDO
{
    private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

    public string GetString(string name, string defaultValue = "")
    {
        return _values.TryGetValue(name, out object value) ? (string)value : defaultValue;
    }

    public bool GetBool(string name, bool defaultValue = false)
    {
        return _values.TryGetValue(name, out object value) ? (bool)value : defaultValue;
    }

    public void Set(string name, string value) => _values[name] = value;

    public void Set(string name, bool value) => _values[name] = value;
}

public sealed class ZNetView : MonoBehaviour
{
    public const long Everybody = 0L;

    private readonly Dictionary<string, Action<long, object>> _handlers = new Dictionary<string, Action<long, object>>();

    private ZDO _zdo;

    private void Awake()
    {
        _zdo = new ZDO();
    }

    public bool IsValid() => _zdo != null;

    public bool IsOwner() => true;

    public ZDO GetZDO() => _zdo;

    public void Register<T>(string name, Action<long, T> handler)
    {
        _handlers[name] = (sender, parameter) => handler(sender, (T)parameter);
    }

    /// <summary>
    /// This machine is the only peer, so a call to anyone reaches the handler registered here.
    /// </summary>
    public void InvokeRPC(long targetPeerId, string method, params object[] parameters)
    {
        if (_handlers.TryGetValue(method, out var handler))
        {
            handler(targetPeerId, parameters[0]);
        }
    }
}

public interface TextReceiver
{
    string GetText();

    void SetText(string text);
}

public sealed class TeleportWorld : MonoBehaviour, TextReceiver
{
    private const string TagKey = "tag";

    private ZNetView m_nview;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
    }

    public string GetText() => m_nview.GetZDO().GetString(TagKey, string.Empty);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetText(string text)
    {
        if (m_nview.IsValid())
        {
            m_nview.GetZDO().Set(TagKey, text);
        }
    }

    /// <summary>
    /// The player uses the portal: the tag box opens with the vanilla limit of 10.
    /// </summary>
    public bool Interact()
    {
        TextInput.instance.RequestText(this, "$piece_portal_tag", 10);
        return true;
    }
}

public sealed class TextInput : MonoBehaviour
{
    private TextReceiver m_queuedSign;
    private int m_charLimit;

    public static TextInput instance { get; private set; }

    private void Awake()
    {
        instance = this;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RequestText(TextReceiver sender, string topic, int charLimit)
    {
        m_queuedSign = sender;
        m_charLimit = charLimit;
    }

    /// <summary>
    /// The player types into the box, which stops at its limit, and presses Enter.
    /// </summary>
    public void OnEnter(string typed)
    {
        var text = typed.Length > m_charLimit ? typed.Substring(0, m_charLimit) : typed;
        m_queuedSign.SetText(text);
    }
}

public sealed class MessageHud : MonoBehaviour
{
    public enum MessageType
    {
        TopLeft = 1,
        Center = 2
    }

    public static MessageHud instance { get; private set; }

    private void Awake()
    {
        instance = this;
    }

    public void ShowMessage(MessageType type, string text)
    {
        Console.WriteLine("[Message " + type + "] " + text);
    }
}

public static class StandInWorld
{
    /// <summary>
    /// The hud with its tag box and message display, as the game makes it at start.
    /// </summary>
    public static void CreateHud()
    {
        var hud = new GameObject("Hud");
        hud.AddComponent<TextInput>();
        hud.AddComponent<MessageHud>();
    }

    /// <summary>
    /// A wooden portal as the game's prefab makes it, with its vanilla colors.
    /// </summary>
    public static TeleportWorld CreatePortal()
    {
        var portal = new GameObject("portal_wood");
        portal.AddComponent<ZNetView>();
        AddParticles(portal, "sparks", new Color(1f, 0.62f, 0.25f));
        AddParticles(portal, "blue flames", new Color(0.35f, 0.6f, 1f));
        AddParticles(portal, "smoke", new Color(0.4f, 0.4f, 0.45f, 0.5f));

        var glow = new GameObject("Point light");
        glow.transform.SetParent(portal.transform);
        glow.AddComponent<Light>().color = new Color(1f, 0.55f, 0.2f);

        return portal.AddComponent<TeleportWorld>();
    }

    private static void AddParticles(GameObject portal, string name, Color color)
    {
        var child = new GameObject(name);
        child.transform.SetParent(portal.transform);
        var main = child.AddComponent<ParticleSystem>().main;
        main.startColor = color;
        child.AddComponent<Renderer>().sharedMaterials = new[] { new Material { name = name + "_mat" } };
    }
}
