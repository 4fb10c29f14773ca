/*
 * Stand-in for the game's own code (its Assembly-CSharp): the game's state, the sun, and the HUD
 * objects and references it keeps.
 */
using UnityEngine;

public static class GameState
{
    public static bool playing;
    public static bool currentlyLoading;
    public static bool inCursorMenu;
    public static GameObject currentShipyard;
}

public static class Refs
{
    public static Transform shiftingWorld;
    public static GameObject mouseCrosshair;
}

public static class BoatCamera
{
    public static bool on;
}

public class MoneyNotification : MonoBehaviour
{
    public static MoneyNotification instance;

    private void Awake()
    {
        instance = this;
    }
}

public class BuyItemUI : MonoBehaviour
{
    public static BuyItemUI instance;

    private void Awake()
    {
        instance = this;
    }
}

public class Sun : MonoBehaviour
{
    /// <summary>
    /// A game hour passes in a minute of scaled time.
    /// </summary>
    private const float HoursPerSecond = 1f / 60f;
    /// <summary>
    /// The dummy sun's distance from the sun object, in metres.
    /// </summary>
    private const float Distance = 1000f;
    public static Sun sun;
    public float globalTime;
    public float localTime;
    public Transform dummySun;
    public float nightLightOffHeight = -50f;

    private void Awake()
    {
        sun = this;
    }

    private void Update()
    {
        globalTime = Mathf.Repeat(globalTime + Time.deltaTime * HoursPerSecond, 24f);
        Region region = Weather.instance != null ? Weather.instance.currentRegion : null;
        localTime = globalTime + (region != null ? region.timeOffset : 0f);
        // Highest at local noon, lowest at midnight.
        dummySun.localPosition = new Vector3(0f, -Mathf.Cos(localTime / 24f * 2f * Mathf.PI) * Distance, 0f);
    }
}

/// <summary>
/// Lights the sun by day and puts it out once the sun is below the night light height.
/// </summary>
public class SunlightNightIntensity : MonoBehaviour
{
    public float dayIntensity = 1.2f;

    private void Update()
    {
        Sun sun = GetComponent<Sun>();
        GetComponent<Light>().intensity = sun.dummySun.position.y < sun.nightLightOffHeight ? 0f : dayIntensity;
    }
}
