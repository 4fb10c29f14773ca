/*
 * Stand-in for the game's own code (its Assembly-CSharp): the pause menu with its settings page,
 * the pointers that click its buttons and the world's, and the menu's sounds.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class StartMenu : MonoBehaviour
{
    private GameObject settingsUI;
    private GameObject logo;

    private void Awake()
    {
        settingsUI = transform.Find("settings").gameObject;
        logo = transform.Find("logo").gameObject;
    }

    private void Update()
    {
        if (GameState.playing && Input.GetKeyDown(KeyCode.Escape)) PauseKey();
    }

    // The pause key opens the pause menu, stopping the game's time, or closes it again.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void PauseKey()
    {
        bool open = !GameState.inCursorMenu;
        GameState.inCursorMenu = open;
        Time.timeScale = open ? 0f : 1f;
        logo.SetActive(open);
        if (open) EnableSettingsMenu();
        else DisableSettingsMenu();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void EnableSettingsMenu()
    {
        settingsUI.SetActive(true);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void DisableSettingsMenu()
    {
        settingsUI.SetActive(false);
    }
}

/// <summary>
/// On the menu: in the cursor menu a left click activates the button whose collider the ray from
/// the UI camera hits.
/// </summary>
public class MouseButtonPointer : MonoBehaviour
{
    public Camera uiCamera;

    private void Update()
    {
        if (GameState.inCursorMenu && Input.GetMouseButtonDown(0)) GoPointer.Activate(uiCamera);
    }
}

/// <summary>
/// On the main camera: in the cursor menu a left click activates the button in the world under
/// the pointer.
/// </summary>
public class GoPointer : MonoBehaviour
{
    private void Update()
    {
        if (GameState.inCursorMenu && Input.GetMouseButtonDown(0)) Click();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Click()
    {
        Activate(GetComponent<Camera>());
    }

    internal static void Activate(Camera camera)
    {
        if (Physics.Raycast(camera.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, camera.farClipPlane, camera.cullingMask))
        {
            GoPointerButton button = hit.collider.GetComponent<GoPointerButton>();
            if (button != null) button.Activate();
        }
    }
}

public class GoPointerButton : MonoBehaviour
{
    /// <summary>
    /// How many times a pointer has activated this button.
    /// </summary>
    public int clicks;

    public void Activate()
    {
        clicks++;
        OnActivate();
    }

    public virtual void OnActivate()
    {
    }
}

public class StartMenuButton : GoPointerButton
{
    public override void OnActivate()
    {
        Debug.Log("The game's " + transform.parent.name + " acts.");
    }
}

/// <summary>
/// A settings slider; its bars are drawn with this glyph.
/// </summary>
public class GPButtonSliderVolume : GoPointerButton
{
    public string bar;
}

public class AutosaveUI : MonoBehaviour
{
    public static AutosaveUI instance;
    public Material onMaterial;
    public Material offMaterial;

    private void Awake()
    {
        instance = this;
    }
}

public class UISoundPlayer : MonoBehaviour
{
    public static UISoundPlayer instance;
    /// <summary>
    /// The sounds played, by name, in order.
    /// </summary>
    public readonly List<string> played = new List<string>();

    private void Awake()
    {
        instance = this;
    }

    public void PlayUIClickSound()
    {
        played.Add("click");
    }

    public void PlayUISound(AudioClip clip, float volume, float pitch)
    {
        played.Add(clip.name);
    }
}

public static class UISounds
{
    public static readonly AudioClip hover = new AudioClip { name = "hover" };
}
