/*
 * The Harmony patches that join PhotoMode's static entry points to the game.
 */
using HarmonyLib;
using UnityEngine;
using UnityEngine.PostProcessing;

namespace FreeCameraAndCollision
{
    // The game's settings page gets the Photo Mode button each time it is shown, unless Player
    // Model's menu holds the entry instead.
    [HarmonyPatch(typeof(StartMenu), "EnableSettingsMenu")]
    internal static class SettingsMenuPatch
    {
        private static void Postfix(StartMenu __instance)
        {
            if (!PhotoMode.UsesPlayerModelMenu) PhotoMode.EnsureGameMenuButton(__instance);
        }
    }

    // The Photo Mode button opens photo mode instead of the copied button's own action.
    [HarmonyPatch(typeof(StartMenuButton), nameof(StartMenuButton.OnActivate))]
    internal static class MenuButtonPatch
    {
        private static bool Prefix(StartMenuButton __instance)
        {
            if (!PhotoMode.IsGameMenuButton(__instance)) return true;
            PhotoMode.OpenFromMenu();
            return false;
        }
    }

    // The game's pause key is ignored while photo mode claims it.
    [HarmonyPatch(typeof(StartMenu), "PauseKey")]
    internal static class PauseKeyPatch
    {
        private static bool Prefix()
        {
            return !PhotoMode.ClaimsPauseKey;
        }
    }

    // A click on the panel is not also a click on the world behind it.
    [HarmonyPatch(typeof(GoPointer), "Click")]
    internal static class WorldPointerPatch
    {
        private static bool Prefix()
        {
            return !PhotoMode.IsMouseOverPanel;
        }
    }

    [HarmonyPatch(typeof(PostProcessingBehaviour), "RenderDepthOfField")]
    internal static class DepthOfFieldPatch
    {
        private static void Prefix(PostProcessingBehaviour __instance)
        {
            PhotoMode.BeforeDepthOfField(__instance.GetComponent<Camera>());
        }

        private static void Postfix()
        {
            PhotoMode.AfterDepthOfField();
        }
    }
}
