/*
 * Stand-in for the game's own code (its Assembly-CSharp): the wandering storms, their lightning,
 * and the storm weather blended by distance.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

public class WeatherStorms : MonoBehaviour
{
    /// <summary>
    /// Beyond this many metres a storm leaves the weather clear.
    /// </summary>
    private const float StormReach = 10000f;
    private static readonly int ExposureId = Shader.PropertyToID("_Exposure");
    public static WeatherStorms instance;
    public static float currentStormDistance;
    private WanderingStorm[] storms;
    private WanderingStorm currentStorm;
    private WeatherSet blendedSet;
    private Transform player;

    // The current storm is the nearest; the blended set draws with the clear set's sky materials.
    private void Awake()
    {
        instance = this;
        storms = GetComponentsInChildren<WanderingStorm>(true);
        player = Camera.main.transform;
        WeatherSet clear = Weather.instance.currentRegion.clearWeather;
        blendedSet = new WeatherSet();
        blendedSet.dayPalette.skyMaterial = clear.dayPalette.skyMaterial;
        blendedSet.dawnPalette.skyMaterial = clear.dawnPalette.skyMaterial;
        foreach (WanderingStorm storm in storms)
        {
            float distance = Vector3.Distance(player.position, storm.transform.position);
            if (currentStorm == null || distance < currentStormDistance)
            {
                currentStorm = storm;
                currentStormDistance = distance;
            }
        }
    }

    public WanderingStorm GetCurrentStorm()
    {
        return currentStorm;
    }

    /// <summary>
    /// Blends the region's clear and storm weather by the current storm's distance into the
    /// blended set, its sky materials included, and applies the blended volumetric fog.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ApplyStorm()
    {
        Region region = Weather.instance.currentRegion;
        float storminess = currentStorm != null ? Mathf.InverseLerp(StormReach, 0f, currentStormDistance) : 0f;
        blendedSet.Blend(region.clearWeather, region.stormWeather, storminess);
        BlendSky(blendedSet.dayPalette.skyMaterial, region.clearWeather.dayPalette.skyMaterial,
            region.stormWeather.dayPalette.skyMaterial, storminess);
        BlendSky(blendedSet.dawnPalette.skyMaterial, region.clearWeather.dawnPalette.skyMaterial,
            region.stormWeather.dawnPalette.skyMaterial, storminess);
        VolufogManager.instance.ApplySet(VolufogSet.Lerp(region.clearVolufog, region.stormVolufog, storminess));
    }

    private static void BlendSky(Material into, Material clear, Material storm, float t)
    {
        into.SetFloat(ExposureId, Mathf.Lerp(clear.GetFloat(ExposureId), storm.GetFloat(ExposureId), t));
    }
}

public class WanderingStorm : MonoBehaviour
{
    public bool active;
    private ParticleSystem bottomParticles;

    private void Awake()
    {
        bottomParticles = transform.Find("bottom clouds").GetComponent<ParticleSystem>();
    }

    // Only an active storm shows its clouds and rain; the particles of one that isn't stand still.
    private void Update()
    {
        foreach (ParticleSystem system in GetComponentsInChildren<ParticleSystem>(true))
        {
            if (system.transform.parent == transform) system.gameObject.SetActive(active);
        }
    }
}

/// <summary>
/// Strikes when its cooldown runs out: the light flashes along lightTimer and the bolts play.
/// </summary>
public class WanderingStormLightning : MonoBehaviour
{
    private const float FlashSeconds = 1.5f;
    private const float PeakIntensity = 8f;
    private const float Cooldown = 20f;
    private float lightTimer;
    private float lightningCooldown = Cooldown;

    private void Update()
    {
        Light flash = GetComponent<Light>();
        if (flash.enabled)
        {
            lightTimer += Time.deltaTime;
            flash.intensity = PeakIntensity * (1f - lightTimer / FlashSeconds);
            if (lightTimer >= FlashSeconds) flash.enabled = false;
        }
        lightningCooldown -= Time.deltaTime;
        if (lightningCooldown <= 0f)
        {
            lightningCooldown = Cooldown;
            LightningStrike();
        }
    }

    private void LightningStrike()
    {
        lightTimer = 0f;
        Light flash = GetComponent<Light>();
        flash.enabled = true;
        flash.intensity = PeakIntensity;
        foreach (ParticleSystem bolt in GetComponentsInChildren<ParticleSystem>(true)) bolt.Play(false);
    }
}
