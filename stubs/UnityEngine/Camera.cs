/*
 * Stand-in for the Unity engine (UnityEngine.dll), written for this project's host: cameras, their
 * depth texture and image effects, and ray casts against box colliders.
 */
using System;
using System.Linq;

namespace UnityEngine
{
    [Flags]
    public enum DepthTextureMode
    {
        None = 0,
        Depth = 1,
        DepthNormals = 2,
        MotionVectors = 4,
    }

    public sealed class Camera : Behaviour
    {
        private RenderTexture depthTexture;
        private RenderTexture image;

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public DepthTextureMode depthTextureMode { get; set; }
        public float aspect => (float)Screen.width / Screen.height;

        /// <summary>
        /// The first enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main =>
            Engine.Live<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.tag == "MainCamera");

        /// <summary>
        /// The enabled cameras on active objects.
        /// </summary>
        public static Camera[] allCameras => Engine.Live<Camera>().Where(c => c.enabled).ToArray();

        /// <summary>
        /// World to camera space, which looks down negative z as in Unity.
        /// </summary>
        public Matrix4x4 worldToCameraMatrix =>
            Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;

        public Matrix4x4 projectionMatrix => Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);

        public Ray ScreenPointToRay(Vector3 position)
        {
            float tan = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            Vector3 direction = new Vector3((position.x / Screen.width * 2f - 1f) * tan * aspect,
                (position.y / Screen.height * 2f - 1f) * tan, 1f);
            return new Ray(transform.position, transform.rotation * direction);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float tan = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector3((local.x / local.z / (tan * aspect) + 1f) * 0.5f * Screen.width,
                (local.y / local.z / tan + 1f) * 0.5f * Screen.height, local.z);
        }

        /// <summary>
        /// The stand-in renderer: with a depth texture asked for, it holds the linear 0..1 depth of
        /// the nearest collider this camera draws on its centre ray (1 where there is none) and
        /// becomes the global _CameraDepthTexture; then the image effects on this object run.
        /// </summary>
        internal void Render()
        {
            if ((depthTextureMode & DepthTextureMode.Depth) != 0)
            {
                if (depthTexture == null || depthTexture.width != Screen.width || depthTexture.height != Screen.height)
                    depthTexture = new RenderTexture(Screen.width, Screen.height, 24, RenderTextureFormat.Depth) { name = name + " depth" };
                bool hit = Physics.Raycast(new Ray(transform.position, transform.forward), out RaycastHit nearest,
                    farClipPlane, cullingMask);
                depthTexture.centreTexel = hit ? nearest.distance / farClipPlane : 1f;
                Shader.SetGlobalTexture("_CameraDepthTexture", depthTexture);
            }
            if (image == null) image = new RenderTexture(Screen.width, Screen.height, 0, RenderTextureFormat.ARGB32) { name = name + " image" };
            foreach (MonoBehaviour effect in GetComponents<MonoBehaviour>())
            {
                if (effect.isActiveAndEnabled) Engine.Send(effect, "OnRenderImage", image, null);
            }
        }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public float distance { get; internal set; }
        public Vector3 point { get; internal set; }
        public Transform transform => collider.transform;
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        internal virtual bool Raycast(Ray ray, out float distance)
        {
            distance = 0f;
            return false;
        }
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        /// <summary>
        /// The slab test in the box's local space, where the ray's parameter is still the world
        /// distance along it.
        /// </summary>
        internal override bool Raycast(Ray ray, out float distance)
        {
            Vector3 origin = transform.InverseTransformPoint(ray.origin) - center;
            Vector3 direction = transform.InverseTransformPoint(ray.origin + ray.direction) - transform.InverseTransformPoint(ray.origin);
            float near = float.NegativeInfinity;
            float far = float.PositiveInfinity;
            float[] o = { origin.x, origin.y, origin.z };
            float[] d = { direction.x, direction.y, direction.z };
            float[] half = { size.x * 0.5f, size.y * 0.5f, size.z * 0.5f };
            distance = 0f;
            for (int axis = 0; axis < 3; axis++)
            {
                if (Math.Abs(d[axis]) < 1e-9f)
                {
                    if (Math.Abs(o[axis]) > half[axis]) return false;
                    continue;
                }
                float t1 = (-half[axis] - o[axis]) / d[axis];
                float t2 = (half[axis] - o[axis]) / d[axis];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            if (far < Math.Max(near, 0f)) return false;
            distance = Math.Max(near, 0f);
            return true;
        }
    }

    public static class Physics
    {
        /// <summary>
        /// The nearest enabled collider on an active object in the layer mask, within the
        /// distance.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default(RaycastHit);
            bool found = false;
            foreach (Collider collider in Engine.Live<Collider>())
            {
                if (!collider.enabled || (layerMask & (1 << collider.gameObject.layer)) == 0) continue;
                if (collider.Raycast(ray, out float distance) && distance <= maxDistance && (!found || distance < hitInfo.distance))
                {
                    found = true;
                    hitInfo = new RaycastHit { collider = collider, distance = distance, point = ray.GetPoint(distance) };
                }
            }
            return found;
        }
    }
}
