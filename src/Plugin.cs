/*
 * Loads the mod: binds a master switch and five hint labels, makes every label change mark the
 * hints for a refill, and applies all Harmony patches in the assembly unless the switch is off.
 * MountHints reads the labels when it fills its items, so a change shows on the next update while
 * riding.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using System.Reflection;

namespace MountRidingHints
{
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    public class Plugin : BaseUnityPlugin
    {
        public const string PluginGUID = "privozo.mountridinghints";
        public const string PluginName = "MountRidingHints";
        public const string PluginVersion = "1.0.0";

        internal static ManualLogSource Log;
        internal static ConfigEntry<bool> Enabled;
        internal static ConfigEntry<string> WalkLabel;
        internal static ConfigEntry<string> GallopLabel;
        internal static ConfigEntry<string> StopLabel;
        internal static ConfigEntry<string> TurnLabel;
        internal static ConfigEntry<string> DismountLabel;

        private readonly Harmony harmony = new Harmony(PluginGUID);

        private void Awake()
        {
            Log = Logger;
            // Only read in this method, so changing it while the game runs has no effect until the
            // next start.
            Enabled = Config.Bind("General", "Enabled", true, "Master switch, read when the game starts. false: the " +
                "mod loads nothing and the key hints stay as the game has them.");
            WalkLabel = Config.Bind("Hints", "Walk", "Walk", "Text of the hint for the key that makes the mount walk " +
                "(the game's Forward key, W). Empty hides this hint.");
            GallopLabel = Config.Bind("Hints", "Gallop", "Gallop", "Text of the hint for the key that makes the mount " +
                "run (the game's Run key, Shift). Empty hides this hint.");
            StopLabel = Config.Bind("Hints", "Stop", "Stop", "Text of the hint for the key that stops the mount " +
                "(the game's Backward key, S). Empty hides this hint.");
            TurnLabel = Config.Bind("Hints", "Turn", "Turn", "Text of the hint for the key that turns the mount on " +
                "the spot to face where you look (the game's Block key, right mouse button). Empty hides this hint.");
            DismountLabel = Config.Bind("Hints", "Dismount", "Dismount", "Text of the hint for the key that gets you " +
                "off the mount (the game's Use key, E). Empty hides this hint.");
            // A change only flags a rebuild; MountHints refills on its next update while the hints
            // show, so edited texts appear without a restart.
            WalkLabel.SettingChanged += OnLabelChanged;
            GallopLabel.SettingChanged += OnLabelChanged;
            StopLabel.SettingChanged += OnLabelChanged;
            TurnLabel.SettingChanged += OnLabelChanged;
            DismountLabel.SettingChanged += OnLabelChanged;

            // The labels are bound before this check, so their entries exist in the config file
            // even when the mod is off.
            if (!Enabled.Value)
            {
                Log.LogInfo(PluginName + " " + PluginVersion + " is disabled in the config; nothing is patched.");
                return;
            }

            harmony.PatchAll(Assembly.GetExecutingAssembly());
            Log.LogInfo(PluginName + " " + PluginVersion + " loaded.");
        }

        private static void OnLabelChanged(object sender, System.EventArgs e) => MountHints.Invalidate();

        /// <summary>
        /// Removes the patches applied under this instance's id.
        /// </summary>
        private void OnDestroy() => harmony.UnpatchSelf();
    }
}
