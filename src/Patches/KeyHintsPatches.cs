/*
 * Ties the riding hints to the game's KeyHints: its Awake builds the group, each UpdateHints call
 * then sets the group's visibility, and OnDestroy drops it.
 */
using HarmonyLib;

namespace MountRidingHints.Patches
{
    [HarmonyPatch(typeof(KeyHints), nameof(KeyHints.Awake))]
    internal static class KeyHints_Awake_Patch
    {
        private static void Postfix(KeyHints __instance) => MountHints.Build(__instance);
    }

    [HarmonyPatch(typeof(KeyHints), nameof(KeyHints.UpdateHints))]
    internal static class KeyHints_UpdateHints_Patch
    {
        /// <summary>
        /// A postfix runs after the game's own update, so the riding group's state is set last.
        /// </summary>
        private static void Postfix(KeyHints __instance) => MountHints.Update(__instance);
    }

    [HarmonyPatch(typeof(KeyHints), nameof(KeyHints.OnDestroy))]
    internal static class KeyHints_OnDestroy_Patch
    {
        private static void Postfix() => MountHints.Forget();
    }
}
