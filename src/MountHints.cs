using System.Collections.Generic;
using BepInEx.Configuration;
using TMPro;
using UnityEngine;

namespace MountRidingHints;

/// <summary>
///     Owns the extra hints group. Its items are copies of the game's own hint items. Only the text changes.
/// </summary>
internal static class MountHints
{
    public const string GroupName = "MountRidingHints";

    // Names the game gives its hint items.
    private const string KeyboardTemplateName = "Block";
    private const string GamepadTemplateName = "Text - Block";
    private const string TemplateName = "Template";
    private const string LabelObjectName = "Text";
    private const string KeyObjectName = "Key";

    private struct Hint
    {
        public readonly string Name;
        public readonly ConfigEntry<string> Label;
        // The name of the game's binding the hint shows
        public readonly string Key;
        public readonly string JoyKey;

        public Hint(string name, ConfigEntry<string> label, string key, string joyKey)
        {
            Name = name;
            Label = label;
            Key = key;
            JoyKey = joyKey;
        }
    }

    private static Hint[] Hints() => new[]
    {
        new Hint("Walk", Plugin.WalkLabel, "Forward", "JoyLStickUp"),
        new Hint("Gallop", Plugin.GallopLabel, "Run", "JoyRun"),
        new Hint("Stop", Plugin.StopLabel, "Backward", "JoyLStickDown"),
        new Hint("Turn", Plugin.TurnLabel, "Block", "JoyBlock"),
        new Hint("Dismount", Plugin.DismountLabel, "Use", "JoyUse"),
    };

    private static GameObject group;
    private static Transform keyboardRoot;
    private static Transform gamepadRoot;
    private static GameObject keyboardTemplate;
    private static GameObject gamepadTemplate;
    private static readonly List<GameObject> items = new List<GameObject>();
    private static bool rebuild;

    /// <summary>
    ///     Copies the game's combat hints group, strips it down to its two item templates, and fills one item per
    ///     configured hint.
    /// </summary>
    public static void Build(KeyHints keyHints)
    {
        // Any group from an earlier build is destroyed first, so a second Awake never leaves two
        // riding groups on screen.
        Forget();
        GameObject combat = keyHints != null ? keyHints.m_combatHints : null;
        if (combat == null)
        {
            Plugin.Log.LogWarning("The game's combat hints group was not found; the riding hints are skipped");
            return;
        }

        // The copy is placed beside the combat group under the same parent, so it takes the same
        // place and layout on the hint panel.
        group = Object.Instantiate(combat, combat.transform.parent);
        group.name = GroupName;
        // Stays hidden until Update finds the player riding.
        group.SetActive(false);

        UIInputHint input = group.GetComponent<UIInputHint>();
        if (input == null)
        {
            Plugin.Log.LogWarning("The combat hints group has no UIInputHint in this game version; the riding " +
                                  "hints are skipped");
            Forget();
            return;
        }

        // The copied UIInputHint would otherwise carry the combat group's layout settings.
        input.m_inputLayoutSettings.Clear();
        keyboardRoot = input.m_mouseKeyboardHint != null ? input.m_mouseKeyboardHint.transform : null;
        gamepadRoot = input.m_gamepadHint != null ? input.m_gamepadHint.transform : null;
        // The keyboard template is required; without it the whole group is dropped. The gamepad
        // template is optional.
        keyboardTemplate = TakeTemplate(keyboardRoot, KeyboardTemplateName);
        gamepadTemplate = TakeTemplate(gamepadRoot, GamepadTemplateName);

        if (keyboardTemplate == null)
        {
            Plugin.Log.LogWarning("The combat hints have no \"" + KeyboardTemplateName + "\" item in this game " +
                                  "version; the riding hints are skipped");
            Forget();
            return;
        }

        if (gamepadTemplate == null)
        {
            Plugin.Log.LogDebug("The combat hints have no \"" + GamepadTemplateName + "\" gamepad item; the " +
                                "riding hints show on the keyboard only");
        }

        Fill();
        // The count covers both roots: two riding hints with labels on keyboard and gamepad give 4
        // items.
        Plugin.Log.LogDebug("Riding hints built under " + combat.transform.parent.name + " with " + items.Count +
                            " items");
    }

    public static void Forget()
    {
        // Object.Destroy takes effect at the end of the frame, so the fields are cleared at once
        // and the destroyed group is never touched again.
        if (group != null) Object.Destroy(group);
        group = null;
        keyboardRoot = null;
        gamepadRoot = null;
        keyboardTemplate = null;
        gamepadTemplate = null;
        items.Clear();
    }

    /// <summary>
    ///     The configured texts changed: the next update refills the items.
    /// </summary>
    public static void Invalidate() => rebuild = true;

    /// <summary>
    ///     Runs at the end of the game's hint update. Shows the hints while the player is riding a tamed mount, hides
    ///     them the rest of the time, and leaves every other game situation to the game's own groups.
    /// </summary>
    public static void Update(KeyHints keyHints)
    {
        // Nothing was built, or the build gave up: the game's own groups are left untouched.
        if (group == null || keyHints == null) return;

        Player player = Player.m_localPlayer;
        bool show = player != null && player.IsRiding() && GameWouldShowHints(keyHints, player);
        // Refilling only while shown keeps repeated setting changes to one refill, done the next
        // time the hints appear.
        if (show && rebuild)
        {
            rebuild = false;
            Fill();
        }

        // SetActive is called only on a change, not on every hint update.
        if (group.activeSelf != show) group.SetActive(show);
    }

    /// <summary>
    ///     The same suppression rules the game's own hint groups use, so the riding hints never show where the sit and
    ///     death hints are hidden.
    /// </summary>
    private static bool GameWouldShowHints(KeyHints keyHints, Player player)
    {
        // Each check returns early, so the later calls to UI singletons only run once the cheap
        // checks pass.
        if (!keyHints.m_keyHintsEnabled || player.IsDead() || Game.IsPaused()) return false;
        if (Chat.instance != null && Chat.instance.IsChatDialogWindowVisible()) return false;
        if (InventoryGui.IsVisible() || Hud.InRadial()) return false;

        InventoryGui gui = InventoryGui.instance;
        // With no inventory GUI there is no panel that could cover the hints, so they show.
        return gui == null || (!gui.IsSkillsPanelOpen && !gui.IsTrophisPanelOpen && !gui.IsAchievementsPanelOpen &&
                               !gui.IsTextPanelOpen);
    }

    /// <summary>
    ///     Removes every child of the item and keeps the first one whose name is <paramref name="childName"/> as the
    ///     item's template. Found by name and not by index.
    /// </summary>
    private static GameObject TakeTemplate(Transform parent, string childName)
    {
        if (parent == null) return null;

        GameObject template = null;
        // Destroy after the loop: destroying while iterating a Transform's children skips the next child.
        List<GameObject> others = new List<GameObject>();
        for (int i = 0; i < parent.childCount; i++)
        {
            GameObject child = parent.GetChild(i).gameObject;
            // Only the first match is kept; a second child with the same name is destroyed with
            // the rest.
            if (template == null && child.name == childName) template = child;
            else others.Add(child);
        }

        // The others go even when nothing matches, so a root without a template shows none of the game's items.
        foreach (GameObject other in others) Object.Destroy(other);
        if (template == null) return null;

        // The template is renamed so it cannot share a name with the items copied from it.
        template.name = TemplateName;
        // Hidden but kept as a child of the root, so each copy lands in the same layout as the
        // game's own items.
        template.SetActive(false);
        return template;
    }

    /// <summary>
    ///     One keyboard item and one gamepad item per non-empty hint label, each from its root's template.
    /// </summary>
    private static void Fill()
    {
        // Old items are removed first, so a refill never doubles the rows.
        ClearItems();

        foreach (Hint hint in Hints())
        {
            // Trim makes a label of only spaces count as empty, and a null entry or value counts
            // as empty too.
            string label = hint.Label != null && hint.Label.Value != null ? hint.Label.Value.Trim() : string.Empty;
            if (label.Length == 0) continue; // the setting's way to hide a hint

            if (keyboardRoot != null && keyboardTemplate != null)
            {
                GameObject item = Object.Instantiate(keyboardTemplate, keyboardRoot);
                item.name = hint.Name;
                SetText(item, LabelObjectName, label);
                // The "$KEY_" prefix is a localization key that the Localize call below resolves
                // to the bound key's name, e.g. "$KEY_Run" gives the current Run binding.
                SetText(item, KeyObjectName, "$KEY_" + hint.Key);
                item.SetActive(true);
                items.Add(item);
            }

            if (gamepadRoot != null && gamepadTemplate != null)
            {
                GameObject item = Object.Instantiate(gamepadTemplate, gamepadRoot);
                // The "Text - " prefix follows the naming of the game's gamepad items.
                item.name = "Text - " + hint.Name;
                // One text with the key symbol written in a monospace tag: the label stays in the body font, the
                // symbol in the game's symbol font, and the tag's fixed advance keeps every row the same width.
                TMP_Text text = item.GetComponent<TMP_Text>();
                // Without a TMP_Text on the copy, the row shows with the template's text.
                if (text != null) text.text = label + " <mspace=0.6em> $KEY_" + hint.JoyKey + "</mspace>";
                item.SetActive(true);
                items.Add(item);
            }
        }

        // The copied texts carry the game's keys; the current language has to show.
        if (Localization.instance != null && group != null) Localization.instance.Localize(group.transform);
    }

    /// <summary>
    ///     Frees the localizer's reapply caches of the texts the items carry (a text on the localizer's watch list
    ///     would otherwise be reapplied after it is destroyed), then destroys the items.
    /// </summary>
    private static void ClearItems()
    {
        foreach (GameObject item in items)
        {
            if (item == null) continue;
            // Without a localizer there is no cache to clear, and the items are still destroyed.
            if (Localization.instance != null)
            {
                foreach (TMP_Text text in item.GetComponentsInChildren<TMP_Text>(true))
                    Localization.instance.RemoveTextFromCache(text);
            }
            Object.Destroy(item);
        }
        items.Clear();
    }

    /// <summary>
    ///     Sets one named text of the item (the item's own texts are found by name, not position). A text missing
    ///     from a future game version is skipped with a log line.
    /// </summary>
    private static void SetText(GameObject item, string objectName, string value)
    {
        // The true argument also searches inactive children, because the template the item came
        // from was inactive when copied.
        foreach (TMP_Text text in item.GetComponentsInChildren<TMP_Text>(true))
        {
            if (text.name != objectName) continue;
            text.text = value;
            // Only the first text with a matching name is set.
            return;
        }

        Plugin.Log.LogDebug(item.name + ": no \"" + objectName + "\" text in the hint item (the game changed); " +
                            "left as copied");
    }
}
