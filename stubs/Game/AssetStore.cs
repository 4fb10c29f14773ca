/*
 * Stand-in for the asset-store code the game ships in its Assembly-CSharp: Post Processing Stack v1,
 * the cakeslice outline effect and the Crest ocean, with the members the game and the mod use.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

namespace UnityEngine.PostProcessing
{
    /// <summary>
    /// On a camera: runs the profile's effects on the camera's image. The stand-in's depth-of-field
    /// pass reads the depth texture, and keeps what it read for the host.
    /// </summary>
    public class PostProcessingBehaviour : MonoBehaviour
    {
        private static readonly int CameraDepthTextureId = Shader.PropertyToID("_CameraDepthTexture");
        public PostProcessingProfile profile;
        public Texture depthOfFieldTexture;
        public float depthOfFieldDepth;

        /// <summary>
        /// Here only depth of field runs, and it only reads the depth texture; destination is never
        /// written. The Post Processing Stack instead renders each enabled effect of the profile,
        /// colour grading and bloom among them, into destination.
        /// </summary>
        private void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            if (profile != null && profile.depthOfField.enabled) RenderDepthOfField(source);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RenderDepthOfField(RenderTexture source)
        {
            depthOfFieldTexture = Shader.GetGlobalTexture(CameraDepthTextureId);
            depthOfFieldDepth = depthOfFieldTexture != null ? depthOfFieldTexture.centreTexel : 1f;
        }
    }

    public class PostProcessingProfile : ScriptableObject
    {
        public ColorGradingModel colorGrading = new ColorGradingModel();
        public BloomModel bloom = new BloomModel();
        public VignetteModel vignette = new VignetteModel();
        public GrainModel grain = new GrainModel();
        public DepthOfFieldModel depthOfField = new DepthOfFieldModel();
        public ChromaticAberrationModel chromaticAberration = new ChromaticAberrationModel();
    }

    public abstract class PostProcessingModel
    {
        public bool enabled { get; set; }
    }

    public class ColorGradingModel : PostProcessingModel
    {
        public Settings settings { get; set; }

        public struct BasicSettings
        {
            public float postExposure;
            public float temperature;
            public float tint;
            public float saturation;
            public float contrast;
        }

        public struct Settings
        {
            public BasicSettings basic;
        }
    }

    public class BloomModel : PostProcessingModel
    {
        public Settings settings { get; set; }

        public struct BloomSettings
        {
            public float intensity;
            public float threshold;
        }

        public struct Settings
        {
            public BloomSettings bloom;
        }
    }

    public class VignetteModel : PostProcessingModel
    {
        public Settings settings { get; set; }

        public struct Settings
        {
            public float intensity;
            public float smoothness;
        }
    }

    public class GrainModel : PostProcessingModel
    {
        public Settings settings { get; set; }

        public struct Settings
        {
            public float intensity;
            public float size;
        }
    }

    public class DepthOfFieldModel : PostProcessingModel
    {
        public Settings settings { get; set; }

        public enum KernelSize
        {
            Small,
            Medium,
            Large,
            VeryLarge,
        }

        public struct Settings
        {
            public float focusDistance;
            public float aperture;
            public bool useCameraFov;
            public KernelSize kernelSize;
        }
    }

    public class ChromaticAberrationModel : PostProcessingModel
    {
        public Settings settings { get; set; }

        public struct Settings
        {
            public float intensity;
        }
    }
}

namespace cakeslice
{
    /// <summary>
    /// Draws an outline of the given colour index around the object's renderer while enabled.
    /// </summary>
    public class Outline : MonoBehaviour
    {
        /// <summary>
        /// Only the colour index is held here, and nothing draws an outline. In cakeslice, the
        /// camera's OutlineEffect draws each enabled Outline.
        /// </summary>
        public int color;
    }
}

namespace Crest
{
    public class OceanRenderer : MonoBehaviour
    {
        public static OceanRenderer Instance { get; private set; }
        public float SeaLevel => transform.position.y;

        private void Awake()
        {
            Instance = this;
        }
    }
}
