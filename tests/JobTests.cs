/*
 * These tests check the plug-in against the stub panel, reading the result through Program's
 * printed summary. The field initializer builds a fresh panel and resets the player and
 * localization table before each test, and the constructor clears the static pause and menu flags.
 * Start writes an optional config, loads the plug-in, deletes the file and then wakes the panel,
 * in that order. Dispose destroys the panel and the plug-in, so the next test begins without this
 * one's group. Because Harmony patches and these statics are process-wide, the tests run one at a
 * time.
 */
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using MountRidingHints;
using TMPro;
using UnityEngine;
using Xunit;

// Harmony's patches and the mod's state are global: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
///     Each test sets up the panel as the example does, loads the plug-in and wakes the panel, and unloads both at
///     its end.
/// </summary>
public class JobTests : System.IDisposable
{
    /// <summary>
    /// This is the full shown output. The keyboard keys come from BuildPanel's table (W, Shift, S,
    /// Mouse 2, E). Each gamepad key sits in a TextMeshPro mspace tag after a space.
    /// </summary>
    private const string Shown = "riding hints: Walk [W] | Gallop [Shift] | Stop [S] | Turn [Mouse 2] | Dismount [E] ; " +
        "gamepad: Walk <mspace=0.6em> LS Up</mspace> | Gallop <mspace=0.6em> LS Press</mspace> | " +
        "Stop <mspace=0.6em> LS Down</mspace> | Turn <mspace=0.6em> LB</mspace> | Dismount <mspace=0.6em> X</mspace>";
    /// <summary>
    /// The path is relative, so it resolves against the working directory, as the stub's
    /// BaseUnityPlugin does.
    /// </summary>
    private static readonly string ConfigPath = Path.Combine("BepInEx", "config", Plugin.PluginGUID + ".cfg");
    /// <summary>
    /// Field initializers run before the constructor, so each test instance gets its own panel.
    /// </summary>
    private readonly KeyHints keyHints = Program.BuildPanel();
    private GameObject plugin;

    public JobTests()
    {
        Game.m_paused = InventoryGui.m_visible = Hud.m_inRadial = false;
        Chat.instance = new Chat();
        InventoryGui.instance = new InventoryGui();
    }

    public void Dispose()
    {
        Object.Destroy(keyHints.gameObject);
        Object.Destroy(plugin);
    }

    /// <summary>
    /// The config file must exist before LoadPlugin, because the stub's ConfigFile reads it only
    /// when constructed. Deleting it afterwards means a test without config sees defaults.
    /// </summary>
    private void Start(string config = null)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
        if (config != null) File.WriteAllText(ConfigPath, config);
        plugin = Program.LoadPlugin();
        File.Delete(ConfigPath);
        keyHints.gameObject.SendMessage("Awake");
    }

    private string Ride()
    {
        Player.m_localPlayer.m_riding = true;
        return Program.Update(keyHints);
    }

    /// <summary>
    /// Index 1 holds the riding group, which Awake places after CombatHints.
    /// </summary>
    private GameObject Group() => keyHints.transform.GetChild(1).gameObject;

    /// <summary>
    /// Only direct children are listed, with hidden ones marked. The whole tree is filtered by
    /// parent to get them.
    /// </summary>
    private static string Children(GameObject root) => string.Join(", ", root.GetComponentsInChildren<Transform>(true)
        .Where(child => child.parent == root.transform)
        .Select(child => child.name + (child.gameObject.activeSelf ? "" : " (hidden)")));

    /// <summary>
    /// Every transform, the root included, is listed with its active state and text. This lets
    /// whole trees be compared before and after.
    /// </summary>
    private static string Snapshot(GameObject root) => string.Join(", ", root.GetComponentsInChildren<Transform>(true)
        .Select(t => t.name + (t.gameObject.activeSelf ? "" : " (hidden)") + "=" + t.gameObject.GetComponent<TMP_Text>()?.text));

    [Theory]
    [InlineData(null, true)]
    [InlineData("[General]\n# off\nEnabled = false\n", false)]
    public void Load_PatchesKeyHintsUnlessDisabled(string config, bool patched)
    {
        Start(config);
        foreach (string method in new[] { "Awake", "UpdateHints", "OnDestroy" })
        {
            // The "== true" makes an unpatched method, whose patch info is null, count as not
            // patched.
            Assert.Equal(patched, Harmony.GetPatchInfo(typeof(KeyHints).GetMethod(method))?.Owners
                .Contains(Plugin.PluginGUID) == true);
        }

        Assert.Equal(patched ? Shown : "riding hints: none", Ride());
    }

    [Fact]
    public void Build_CopiesTheCombatGroupBesideItOnce()
    {
        // The combat group is recorded before loading, to prove the copy leaves it unchanged.
        string combat = Snapshot(keyHints.m_combatHints);
        Start();
        // The group starts hidden because the player from BuildPanel is on foot.
        Assert.Equal("riding hints: hidden", Program.Print(keyHints));
        UIInputHint input = Group().GetComponent<UIInputHint>();
        // The copy's layout settings are emptied, while the original keeps its one entry.
        Assert.Empty(input.m_inputLayoutSettings);
        Assert.Equal("Template (hidden), Walk, Gallop, Stop, Turn, Dismount", Children(input.m_mouseKeyboardHint));
        Assert.Equal("Template (hidden), Text - Walk, Text - Gallop, Text - Stop, Text - Turn, Text - Dismount",
            Children(input.m_gamepadHint));
        Assert.Equal(combat, Snapshot(keyHints.m_combatHints));
        Assert.Single(keyHints.m_combatHints.GetComponent<UIInputHint>().m_inputLayoutSettings);

        // A second Awake must not add a second group.
        keyHints.gameObject.SendMessage("Awake");
        Assert.Equal("CombatHints, MountRidingHints (hidden)", Children(keyHints.gameObject));
        Assert.Equal(Shown, Ride());
    }

    [Theory]
    [InlineData("on foot")]
    [InlineData("no player")]
    [InlineData("dead")]
    [InlineData("paused")]
    [InlineData("chat")]
    [InlineData("inventory")]
    [InlineData("radial")]
    [InlineData("skills")]
    [InlineData("trophies")]
    [InlineData("achievements")]
    [InlineData("text")]
    [InlineData("key hints off")]
    public void Update_ShowsWhileRidingAndHidesWhereTheGameHidesHints(string state)
    {
        Start();
        // The test first proves the group shows, so that the single change below is what hides it.
        Assert.Equal(Shown, Ride());
        switch (state)
        {
            case "on foot": Player.m_localPlayer.m_riding = false; break;
            case "no player": Player.m_localPlayer = null; break;
            case "dead": Player.m_localPlayer.m_dead = true; break;
            case "paused": Game.m_paused = true; break;
            case "chat": Chat.instance.m_dialogVisible = true; break;
            case "inventory": InventoryGui.m_visible = true; break;
            case "radial": Hud.m_inRadial = true; break;
            case "skills": InventoryGui.instance.IsSkillsPanelOpen = true; break;
            case "trophies": InventoryGui.instance.IsTrophisPanelOpen = true; break;
            case "achievements": InventoryGui.instance.IsAchievementsPanelOpen = true; break;
            case "text": InventoryGui.instance.IsTextPanelOpen = true; break;
            case "key hints off": keyHints.m_keyHintsEnabled = false; break;
        }

        Assert.Equal("riding hints: hidden", Program.Update(keyHints));
    }

    [Theory]
    [InlineData("")]
    [InlineData("   ")]
    public void Relabel_RefillsAtTheNextShowingUpdateWithoutOldRows(string blank)
    {
        Start();
        Program.SetLabel(plugin, "Walk", "Trot");
        // A blank or whitespace-only label drops the Stop row from both columns.
        Program.SetLabel(plugin, "Stop", blank);
        // While hidden, the new labels are not shown; they appear at the next update that shows
        // the group.
        Assert.Equal("riding hints: hidden", Program.Update(keyHints));
        Assert.Equal("riding hints: Trot [W] | Gallop [Shift] | Turn [Mouse 2] | Dismount [E] ; gamepad: " +
            "Trot <mspace=0.6em> LS Up</mspace> | Gallop <mspace=0.6em> LS Press</mspace> | " +
            "Turn <mspace=0.6em> LB</mspace> | Dismount <mspace=0.6em> X</mspace>", Ride());

        Program.SetLabel(plugin, "Walk", "Amble");
        // This relabels while the group is shown.
        Assert.StartsWith("riding hints: Amble [W] | Gallop [Shift] | Turn", Program.Update(keyHints));
        // The keyboard column keeps only four rows, with no leftovers from the earlier build.
        Assert.Equal("Template (hidden), Walk, Gallop, Turn, Dismount",
            Children(Group().GetComponent<UIInputHint>().m_mouseKeyboardHint));
        // The == is Unity equality, so this fails if any cached text was destroyed and left in the
        // cache.
        Assert.DoesNotContain(Localization.instance.m_cache, text => text == null);
    }

    [Fact]
    public void Close_DropsTheGroupAndEveryReferenceToIt()
    {
        Start();
        GameObject group = Group();
        Object.Destroy(keyHints.gameObject);
        // A destroyed object compares equal to null here, as in Unity.
        Assert.True(group == null);
        Assert.Equal("riding hints: none", Program.Update(keyHints));
        // The plug-in's static fields are found by reflection. Any that hold a Unity object must
        // be cleared, and any lists must be emptied.
        System.Type hints = typeof(Plugin).Assembly.GetType("MountRidingHints.MountHints");
        foreach (FieldInfo field in hints.GetFields(BindingFlags.NonPublic | BindingFlags.Static))
        {
            if (typeof(Object).IsAssignableFrom(field.FieldType)) Assert.Null(field.GetValue(null));
            if (field.GetValue(null) is IList list) Assert.Empty(list);
        }
    }

    [Fact]
    public void Unload_RemovesOnlyThePluginsPatches()
    {
        Start();
        MethodInfo update = typeof(KeyHints).GetMethod("UpdateHints");
        Harmony other = new Harmony("other.mod");
        // Another owner's postfix on the same method must survive the unload.
        other.Patch(update, postfix: new HarmonyMethod(typeof(JobTests), nameof(Nothing)));
        Object.Destroy(plugin);
        Assert.Equal(new[] { "other.mod" }, Harmony.GetPatchInfo(update).Owners);
        // The group built earlier remains but is not shown when riding.
        Assert.Equal("riding hints: hidden", Ride());
        // This removes the other patch too, since patches outlive the test.
        other.UnpatchSelf();
    }

    private static void Nothing()
    {
    }

    [Theory]
    [InlineData("no combat group")]
    [InlineData("no UIInputHint")]
    [InlineData("no Block item")]
    public void Build_SkipsTheGroupAndLeavesThePanelWhenTheCombatHintsDiffer(string change)
    {
        GameObject keyboard = keyHints.m_combatHints.GetComponent<UIInputHint>().m_mouseKeyboardHint;
        // A group without a UIInputHint is simulated by pointing at the Block item.
        if (change == "no combat group") keyHints.m_combatHints = null;
        if (change == "no UIInputHint") keyHints.m_combatHints = keyboard.transform.GetChild(1).gameObject;
        // Destroy detaches the item, leaving only Attack and Secondary.
        if (change == "no Block item") Object.Destroy(keyboard.transform.GetChild(1).gameObject);
        string panel = Snapshot(keyHints.gameObject);
        Start();
        Assert.Equal("riding hints: none", Ride());
        // Nothing is added: the panel's tree is identical before and after loading.
        Assert.Equal(panel, Snapshot(keyHints.gameObject));
    }

    [Fact]
    public void Build_WithoutAGamepadTemplateShowsKeyboardRowsOnly()
    {
        GameObject gamepad = keyHints.m_combatHints.GetComponent<UIInputHint>().m_gamepadHint;
        Object.Destroy(gamepad.transform.GetChild(1).gameObject);
        Start();
        // The expected text cuts Shown just after "gamepad: ", which is nine characters. The
        // keyboard rows remain and no gamepad rows follow.
        Assert.Equal(Shown.Substring(0, Shown.IndexOf("gamepad: ") + 9), Ride());
    }
}
