/*
 * Stand-in for the Better Storms mod: a storm of its own among the game's storms, with an eye that
 * clears the weather inside it, and rain, snow and sand particles made when its storm is active.
 */
using System.Linq;
using System.Reflection;
using HarmonyLib;
using BepInEx;
using UnityEngine;

namespace BetterStorms
{
    [BepInPlugin("com.modmaker.betterstorms", "Better Storms", "1.0.0")]
    public class BetterStormsPlugin : BaseUnityPlugin
    {
        private WanderingStorm squall;
        private bool particlesMade;

        private void Awake()
        {
            new Harmony("com.modmaker.betterstorms").PatchAll(typeof(BetterStormsPlugin).Assembly);
            WeatherStorms weatherStorms = WeatherStorms.instance;
            GameObject storm = new GameObject("Better Storm Squall");
            storm.transform.SetParent(weatherStorms.transform, false);
            storm.transform.position = new Vector3(9000f, 700f, -14000f);
            // Its clouds don't emit, as the game's own storms' don't.
            ParticleSystem.EmissionModule emission = MakeParticles(storm.transform, "bottom clouds").emission;
            emission.enabled = false;
            squall = storm.AddComponent<WanderingStorm>();
            storm.AddComponent<StormEye>().Shape = new StormShape { HasEye = true, ClearOuter = 3000f, ClearInner = 1000f };
            FieldInfo storms = AccessTools.Field(typeof(WeatherStorms), "storms");
            storms.SetValue(weatherStorms, ((WanderingStorm[])storms.GetValue(weatherStorms)).Concat(new[] { squall }).ToArray());
        }

        // The mod's rain and snow go under the shifting world and its sand beside the weather's
        // outer rain, once its storm first becomes active.
        private void Update()
        {
            if (particlesMade || !squall.active) return;
            particlesMade = true;
            MakeParticles(Refs.shiftingWorld, "Better Storm Rain");
            MakeParticles(Refs.shiftingWorld, "Better Storm Gentle Snow Particles");
            Transform outerRain = Weather.instance.transform.Find("outer rain");
            MakeParticles(outerRain.parent, "Better Storm Sand Particles");
        }

        private static ParticleSystem MakeParticles(Transform parent, string name)
        {
            GameObject holder = new GameObject(name);
            holder.transform.SetParent(parent, false);
            return holder.AddComponent<ParticleSystem>();
        }
    }

    public class StormShape
    {
        public bool HasEye;
        public float ClearOuter;
        public float ClearInner;
    }

    /// <summary>
    /// The storm's eye: how clear it shows, from 0 to 1.
    /// </summary>
    public class StormEye : MonoBehaviour
    {
        public StormShape Shape { get; set; }
        public float shownClearness;
    }

    /// <summary>
    /// Inside a clearing eye the storm's weather goes back toward the region's clear weather.
    /// </summary>
    [HarmonyPatch(typeof(WeatherStorms), nameof(WeatherStorms.ApplyStorm))]
    public static class EyeWeatherPatch
    {
        private static void Postfix(WeatherStorms __instance)
        {
            WanderingStorm storm = __instance.GetCurrentStorm();
            StormEye eye = storm != null ? storm.GetComponent<StormEye>() : null;
            if (eye == null || eye.shownClearness <= 0f) return;
            WeatherSet blended = (WeatherSet)AccessTools.Field(typeof(WeatherStorms), "blendedSet").GetValue(__instance);
            blended.Blend(blended, Weather.instance.currentRegion.clearWeather, eye.shownClearness);
        }
    }
}
