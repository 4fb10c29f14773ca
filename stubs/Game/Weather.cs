/*
 * Stand-in for the game's own code (its Assembly-CSharp): the weather, its sets per region and the
 * volumetric fog.
 */
using UnityEngine;

public class Weather : MonoBehaviour
{
    /// <summary>
    /// Seconds of scaled time a change of weather takes.
    /// </summary>
    private const float TransitionSeconds = 60f;
    /// <summary>
    /// Below this height of the dummy sun the dawn palette's sky shows.
    /// </summary>
    private const float DawnHeight = 300f;
    public static Weather instance;
    public Region currentRegion;
    /// <summary>
    /// The weather blends from the current set to the target as lerp goes from 0 to 1.
    /// </summary>
    public WeatherSet currentWeatherSet;
    public WeatherSet targetWeatherSet;
    private float lerp;
    private readonly WeatherSet shown = new WeatherSet();
    private ParticleSystem upperClouds;
    private ParticleSystem lowerClouds;
    private ParticleSystem rain;
    private ParticleSystem outerRain;
    private ParticleSystem rainSplash;

    private void Awake()
    {
        instance = this;
        upperClouds = transform.Find("upper clouds").GetComponent<ParticleSystem>();
        lowerClouds = transform.Find("lower clouds").GetComponent<ParticleSystem>();
        rain = transform.Find("rain").GetComponent<ParticleSystem>();
        outerRain = transform.Find("outer rain").GetComponent<ParticleSystem>();
        rainSplash = transform.Find("rain splash").GetComponent<ParticleSystem>();
    }

    // Writes the blended sets' fog and ambient colours, and the nearer set's sky, every frame.
    private void Update()
    {
        lerp = Mathf.MoveTowards(lerp, 1f, Time.deltaTime / TransitionSeconds);
        shown.Blend(currentWeatherSet, targetWeatherSet, lerp);
        RenderSettings.fogDensity = shown.fogDensity;
        RenderSettings.ambientLight = shown.ambientLight;
        RenderSettings.ambientEquatorColor = shown.equatorColor;
        RenderSettings.ambientGroundColor = shown.groundColor;
        RenderSettings.fogColor = shown.fogColor;
        WeatherSet sky = lerp < 0.5f ? currentWeatherSet : targetWeatherSet;
        bool dawn = Sun.sun != null && Sun.sun.dummySun.position.y < DawnHeight;
        RenderSettings.skybox = dawn ? sky.dawnPalette.skyMaterial : sky.dayPalette.skyMaterial;
    }
}

public class Region
{
    /// <summary>
    /// Hours from the global time to the region's local time.
    /// </summary>
    public float timeOffset;
    public WeatherSet clearWeather;
    public WeatherSet cloudyWeather;
    public WeatherSet rainWeather;
    public WeatherSet stormWeather;
    public VolufogSet clearVolufog;
    public VolufogSet cloudyVolufog;
    public VolufogSet rainVolufog;
    public VolufogSet stormVolufog;
}

public class WeatherPalette
{
    public Material skyMaterial;
}

public class WeatherSet
{
    public float fogDensity;
    public Color ambientLight;
    public Color equatorColor;
    public Color groundColor;
    public Color fogColor;
    public WeatherPalette dayPalette = new WeatherPalette();
    public WeatherPalette dawnPalette = new WeatherPalette();

    /// <summary>
    /// Writes the blend of two sets' fog and colours into this one.
    /// </summary>
    public void Blend(WeatherSet from, WeatherSet to, float t)
    {
        fogDensity = Mathf.Lerp(from.fogDensity, to.fogDensity, t);
        ambientLight = Color.Lerp(from.ambientLight, to.ambientLight, t);
        equatorColor = Color.Lerp(from.equatorColor, to.equatorColor, t);
        groundColor = Color.Lerp(from.groundColor, to.groundColor, t);
        fogColor = Color.Lerp(from.fogColor, to.fogColor, t);
    }
}

public class VolufogSet
{
    public float sunColorMult;
    public float dayDensity;
    public float daySaturaion;
    public float dayMie;
    public float moonColorMult;
    public float nightDensity;
    public float nightSaturation;
    public float nightMie;

    public static VolufogSet Lerp(VolufogSet a, VolufogSet b, float t)
    {
        return new VolufogSet
        {
            sunColorMult = Mathf.Lerp(a.sunColorMult, b.sunColorMult, t),
            dayDensity = Mathf.Lerp(a.dayDensity, b.dayDensity, t),
            daySaturaion = Mathf.Lerp(a.daySaturaion, b.daySaturaion, t),
            dayMie = Mathf.Lerp(a.dayMie, b.dayMie, t),
            moonColorMult = Mathf.Lerp(a.moonColorMult, b.moonColorMult, t),
            nightDensity = Mathf.Lerp(a.nightDensity, b.nightDensity, t),
            nightSaturation = Mathf.Lerp(a.nightSaturation, b.nightSaturation, t),
            nightMie = Mathf.Lerp(a.nightMie, b.nightMie, t),
        };
    }
}

public class VolufogManager : MonoBehaviour
{
    public static VolufogManager instance;
    public float sunColorMult;
    public float dayDensity;
    public float daySaturaion;
    public float dayMie;
    public float moonColorMult;
    public float nightDensity;
    public float nightSaturation;
    public float nightMie;
    public float dayDensityMult = 1f;
    public float nightDensityMult = 1f;

    private void Awake()
    {
        instance = this;
    }

    public void ApplySet(VolufogSet set)
    {
        sunColorMult = set.sunColorMult;
        dayDensity = set.dayDensity;
        daySaturaion = set.daySaturaion;
        dayMie = set.dayMie;
        moonColorMult = set.moonColorMult;
        nightDensity = set.nightDensity;
        nightSaturation = set.nightSaturation;
        nightMie = set.nightMie;
    }
}
