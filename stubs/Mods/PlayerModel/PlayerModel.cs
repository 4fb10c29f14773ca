/*
 * Stand-in for the Player Model mod: a page of entry buttons shown with the game's pause menu, a
 * claim on the game's pause key that other mods can add to, and the player's body.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace SailwindPlayerModel
{
    [BepInPlugin("com.modmaker.playermodel", "Player Model", "1.0.0")]
    public class PlayerModelPlugin : BaseUnityPlugin
    {
        private void Awake()
        {
            new Harmony("com.modmaker.playermodel").PatchAll(typeof(PlayerModelPlugin).Assembly);
            gameObject.AddComponent<ModPauseMenu>();
            PlayerModel.CreateBody();
        }
    }

    /// <summary>
    /// The mod's page in the pause menu: one button per registered entry, in order, shown when
    /// the game's pause menu opens and gone when it closes.
    /// </summary>
    public class ModPauseMenu : MonoBehaviour
    {
        private static readonly List<Entry> entries = new List<Entry>();
        private static GameObject page;
        private bool shownWithMenu;

        public static void Register(Entry entry)
        {
            entries.Add(entry);
            entries.Sort((a, b) => a.Order.CompareTo(b.Order));
        }

        public static void Hide()
        {
            if (page != null) page.SetActive(false);
        }

        public static void Reopen()
        {
            if (page != null) page.SetActive(true);
        }

        private void Update()
        {
            if (GameState.inCursorMenu == shownWithMenu) return;
            shownWithMenu = GameState.inCursorMenu;
            if (page == null) Build();
            page.SetActive(shownWithMenu);
        }

        // Left of the game's settings page, on the menu's layer, so the menu's pointer clicks it.
        private static void Build()
        {
            Transform menu = FindObjectOfType<StartMenu>().transform;
            page = new GameObject("player model menu") { layer = menu.gameObject.layer };
            page.transform.SetParent(menu, false);
            page.transform.localPosition = new Vector3(-2.2f, 0.8f, 0f);
            Mesh quad = new Mesh { name = "Quad" };
            quad.vertices = new[] { new Vector3(-0.5f, -0.5f), new Vector3(-0.5f, 0.5f), new Vector3(0.5f, 0.5f), new Vector3(0.5f, -0.5f) };
            quad.triangles = new[] { 0, 1, 2, 0, 2, 3 };
            for (int i = 0; i < entries.Count; i++)
            {
                GameObject button = new GameObject("entry " + entries[i].Id) { layer = page.layer };
                button.transform.SetParent(page.transform, false);
                button.transform.localPosition = new Vector3(0f, -0.3f * i, 0f);
                button.transform.localScale = new Vector3(1f, 0.2f, 1f);
                button.AddComponent<MeshFilter>().sharedMesh = quad;
                button.AddComponent<MeshRenderer>();
                button.AddComponent<BoxCollider>().size = new Vector3(1f, 1f, 0.1f);
                button.AddComponent<EntryButton>().entry = entries[i];
                button.AddComponent<TextMesh>().text = entries[i].Label();
            }
        }

        public class Entry
        {
            public string Id;
            public int Order;
            public Func<string> Label;
            public Action OnClick;
        }
    }

    public class EntryButton : GoPointerButton
    {
        public ModPauseMenu.Entry entry;

        public override void OnActivate()
        {
            entry.OnClick();
        }
    }

    /// <summary>
    /// The mod's patch on the game's pause key, which also honours what other mods claim.
    /// </summary>
    [HarmonyPatch(typeof(StartMenu), "PauseKey")]
    public static class PauseMenuPatches
    {
        public static Func<bool> ExtraPauseKeyClaim;

        private static bool Prefix()
        {
            return ExtraPauseKeyClaim == null || !ExtraPauseKeyClaim();
        }
    }

    public static class PlayerModel
    {
        public static BodyModel Body { get; private set; }

        // Keeps the body drawn even where the mod would hide it, as from the player's own view.
        public static void ForceVisible(bool visible)
        {
            Debug.Log("Player Model: body forced visible " + visible);
        }

        internal static void CreateBody()
        {
            GameObject body = new GameObject("player body");
            body.transform.position = new Vector3(0f, 1f, 0f);
            body.AddComponent<MeshRenderer>();
            Body = new BodyModel { Instance = body };
        }
    }

    public class BodyModel
    {
        public GameObject Instance { get; internal set; }
    }
}
