// The host's part, not the game: loads the plug-in as BepInEx would, holds the key-hint panel as the game does, and
// runs one hint update after each command read from standard input.
using System.Collections.Generic;
using MountRidingHints;
using TMPro;
using UnityEngine;
using Console = System.Console;

public static class Program
{
    /// <summary>
    /// The plug-in is loaded before the panel is woken, so the panel's Awake runs with the
    /// plug-in's patches on KeyHints in place. Every recognised command is followed by one update
    /// and one printed line. Input that is not recognised prints the command list and skips the
    /// update.
    /// </summary>
    public static void Main()
    {
        GameObject plugin = LoadPlugin();
        KeyHints keyHints = BuildPanel();
        keyHints.gameObject.SendMessage("Awake");
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // The split gives at most three pieces, so a label keeps its spaces. For example, "set
            // Walk Slow trot" gives set, Walk and "Slow trot". An empty line gives the single word
            // "", which falls to the help text.
            string[] words = line.Trim().Split(' ', 3);
            switch (words[0])
            {
                case "ride": Player.m_localPlayer.m_riding = true; break;
                case "dismount": Player.m_localPlayer.m_riding = false; break;
                case "pause": Game.m_paused = true; break;
                case "resume": Game.m_paused = false; break;
                // The guard sends a bare "set" to the help text. A hint name with no text sets the
                // label to "".
                case "set" when words.Length > 1: SetLabel(plugin, words[1], words.Length > 2 ? words[2] : ""); break;
                // After this, Update sees the destroyed panel as null and skips it, and Print
                // reports no group.
                case "close": Object.Destroy(keyHints.gameObject); break;
                case "unload": Object.Destroy(plugin); break;
                default:
                    Console.WriteLine("commands: ride, dismount, pause, resume, set <Hint> <text>, close, unload");
                    continue;
            }

            Console.WriteLine(Update(keyHints));
        }
    }

    /// <summary>
    ///     As BepInEx loads a plug-in: its config comes from BepInEx/config/ under the working folder.
    /// </summary>
    public static GameObject LoadPlugin()
    {
        // Adding the component runs the stub's base constructor, which reads the config file at
        // once. Awake is then sent by hand, as a chainloader would.
        GameObject manager = new GameObject("BepInEx_Manager");
        manager.AddComponent<Plugin>();
        manager.SendMessage("Awake");
        return manager;
    }

    /// <summary>
    ///     As a settings menu changes a plug-in's setting.
    /// </summary>
    public static void SetLabel(GameObject plugin, string hint, string text) =>
        plugin.GetComponent<Plugin>().Config.Bind("Hints", hint, "", "").Value = text;

    /// <summary>
    ///     The hint panel as the game holds it, with the local player on foot; KeyHints is not woken yet.
    /// </summary>
    public static KeyHints BuildPanel()
    {
        // A fresh table and player for every build, so earlier state does not carry over.
        Localization.instance = new Localization();
        string[] words =
        {
            "KEY_Forward", "W", "KEY_Run", "Shift", "KEY_Backward", "S", "KEY_Block", "Mouse 2", "KEY_Use", "E",
            "KEY_JoyLStickUp", "LS Up", "KEY_JoyRun", "LS Press", "KEY_JoyLStickDown", "LS Down", "KEY_JoyBlock",
            "LB", "KEY_JoyUse", "X",
        };
        // The array holds pairs: a key at the even index, then its text. For example, KEY_Forward
        // maps to W.
        for (int i = 0; i < words.Length; i += 2) Localization.instance.m_words[words[i]] = words[i + 1];
        Player.m_localPlayer = new Player();

        GameObject panel = new GameObject("KeyHints");
        KeyHints keyHints = panel.AddComponent<KeyHints>();
        keyHints.m_combatHints = Child(panel, "CombatHints");
        UIInputHint input = keyHints.m_combatHints.AddComponent<UIInputHint>();
        input.m_inputLayoutSettings.Add("combat layout");
        input.m_mouseKeyboardHint = Child(keyHints.m_combatHints, "Keyboard");
        input.m_gamepadHint = Child(keyHints.m_combatHints, "Gamepad");
        // The order matters: Block is the second keyboard item and "Text - Block" the second
        // gamepad child. The tests remove them by index.
        foreach (string name in new[] { "Attack", "Block", "Secondary" })
        {
            GameObject item = Child(input.m_mouseKeyboardHint, name);
            Child(item, "Text").AddComponent<TMP_Text>().text = name;
            Child(item, "Key").AddComponent<TMP_Text>().text = "$KEY_" + name;
        }

        Child(input.m_gamepadHint, "Text - Attack").AddComponent<TMP_Text>().text = "Attack";
        Child(input.m_gamepadHint, "Text - Block").AddComponent<TMP_Text>().text = "Block";
        return keyHints;
    }

    /// <summary>
    /// A new child goes last under its parent, so children keep their creation order.
    /// </summary>
    private static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        return child;
    }

    /// <summary>
    ///     Runs the game's hint update once, while the panel exists, and tells what the riding group shows.
    /// </summary>
    public static string Update(KeyHints keyHints)
    {
        // The != uses Unity-style equality, so a destroyed panel counts as null.
        if (keyHints != null) keyHints.gameObject.SendMessage("UpdateHints");
        return Print(keyHints);
    }

    public static string Print(KeyHints keyHints)
    {
        GameObject group = null;
        // Only direct children of the panel are searched; if several match, the last one wins.
        for (int i = 0; keyHints != null && i < keyHints.transform.childCount; i++)
        {
            if (keyHints.transform.GetChild(i).name == "MountRidingHints") group = keyHints.transform.GetChild(i).gameObject;
        }

        if (group == null) return "riding hints: none";
        if (!group.activeSelf) return "riding hints: hidden";
        UIInputHint input = group.GetComponent<UIInputHint>();
        List<string> keyboard = new List<string>();
        // Hidden items, such as a hidden template, yield nothing. Each active keyboard item gives
        // its own texts and then its children's, expected as label then key. For example, Walk and
        // W print as "Walk [W]".
        foreach (TMP_Text[] texts in ActiveItems(input.m_mouseKeyboardHint))
            keyboard.Add(texts[0].text + " [" + texts[1].text + "]");
        List<string> gamepad = new List<string>();
        // A gamepad row prints only the first text found under it.
        foreach (TMP_Text[] texts in ActiveItems(input.m_gamepadHint)) gamepad.Add(texts[0].text);
        return "riding hints: " + string.Join(" | ", keyboard) + " ; gamepad: " + string.Join(" | ", gamepad);
    }

    private static IEnumerable<TMP_Text[]> ActiveItems(GameObject root)
    {
        for (int i = 0; i < root.transform.childCount; i++)
        {
            GameObject item = root.transform.GetChild(i).gameObject;
            if (item.activeSelf) yield return item.GetComponentsInChildren<TMP_Text>(false);
        }
    }
}
