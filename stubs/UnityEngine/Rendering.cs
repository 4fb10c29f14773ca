/*
 * Stand-in for the Unity engine (UnityEngine.dll), written for this project's host: a stand-in
 * renderer, in which a texture holds one value standing for its centre texel, with materials,
 * shaders, command buffers, read-back, render settings and immediate-mode GUI.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }
    }

    public sealed class MeshRenderer : Renderer
    {
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public sealed class Mesh : Object
    {
        private Vector3[] points = new Vector3[0];

        /// <summary>
        /// Setting the vertices recalculates the bounds.
        /// </summary>
        public Vector3[] vertices
        {
            get { return (Vector3[])points.Clone(); }
            set
            {
                points = (Vector3[])value.Clone();
                Vector3 min = points.Length > 0 ? points[0] : Vector3.zero;
                Vector3 max = min;
                foreach (Vector3 p in points)
                {
                    min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
                    max = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
                }
                bounds = new Bounds((min + max) * 0.5f, max - min);
            }
        }

        public int[] triangles { get; set; } = new int[0];
        public Bounds bounds { get; set; }
    }

    public enum TextAnchor
    {
        UpperLeft,
        UpperCenter,
        UpperRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        LowerLeft,
        LowerCenter,
        LowerRight,
    }

    public enum TextAlignment
    {
        Left,
        Center,
        Right,
    }

    public sealed class TextMesh : Component
    {
        public string text { get; set; } = string.Empty;
        public Color color { get; set; } = Color.white;
        public TextAnchor anchor { get; set; }
        public TextAlignment alignment { get; set; }
    }

    public sealed class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
    }

    public sealed class AudioClip : Object
    {
    }

    public sealed class Shader : Object
    {
        /// <summary>
        /// The built-in shaders the game and the mod ask for by name.
        /// </summary>
        private static readonly string[] BuiltIn =
        {
            "Standard", "Skybox/Procedural", "GUI/Text Shader", "Hidden/Internal-Colored", "Hidden/Post FX/Builtin Debug Views",
        };
        private static readonly List<string> propertyNames = new List<string>();
        /// <summary>
        /// The global textures by property name.
        /// </summary>
        private static readonly Dictionary<string, Texture> globalTextures = new Dictionary<string, Texture>();

        public static Shader Find(string name)
        {
            return Array.IndexOf(BuiltIn, name) >= 0 ? new Shader { name = name } : null;
        }

        public static int PropertyToID(string name)
        {
            // Ids here are list indices counting up from zero in the order names first appear,
            // unlike Unity's opaque ids; NameOf throws ArgumentOutOfRangeException for an id this
            // method never gave.
            int id = propertyNames.IndexOf(name);
            if (id >= 0) return id;
            propertyNames.Add(name);
            return propertyNames.Count - 1;
        }

        internal static string NameOf(int id)
        {
            return propertyNames[id];
        }

        public static void SetGlobalTexture(int nameID, Texture value)
        {
            SetGlobalTexture(NameOf(nameID), value);
        }

        public static void SetGlobalTexture(string name, Texture value)
        {
            globalTextures[name] = value;
        }

        public static Texture GetGlobalTexture(int nameID)
        {
            return globalTextures.TryGetValue(NameOf(nameID), out Texture value) ? value : null;
        }
    }

    /// <summary>
    /// A store of named properties and keywords.
    /// </summary>
    public class Material : Object
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        private readonly HashSet<string> keywords = new HashSet<string>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            CopyPropertiesFromMaterial(source);
        }

        public Shader shader { get; set; }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        /// <summary>
        /// HasProperty is true here only once the property has been set on this material, whereas
        /// Unity answers from the properties its shader declares.
        /// </summary>
        public bool HasProperty(int nameID) => properties.ContainsKey(Shader.NameOf(nameID));
        public bool HasProperty(string name) => properties.ContainsKey(name);
        public void SetFloat(int nameID, float value) => properties[Shader.NameOf(nameID)] = value;
        public void SetFloat(string name, float value) => properties[name] = value;
        public float GetFloat(int nameID) => GetFloat(Shader.NameOf(nameID));
        public float GetFloat(string name) => properties.TryGetValue(name, out object value) ? Convert.ToSingle(value) : 0f;
        public void SetInt(string name, int value) => properties[name] = value;
        public void SetColor(string name, Color value) => properties[name] = value;
        public Color GetColor(string name) => properties.TryGetValue(name, out object value) ? (Color)value : Color.white;
        public void SetVector(int nameID, Vector4 value) => properties[Shader.NameOf(nameID)] = value;
        public void SetTexture(string name, Texture value) => properties[name] = value;
        public Texture GetTexture(string name) => properties.TryGetValue(name, out object value) ? value as Texture : null;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);

        public void CopyPropertiesFromMaterial(Material source)
        {
            foreach (KeyValuePair<string, object> property in source.properties) properties[property.Key] = property.Value;
            keywords.UnionWith(source.keywords);
        }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        /// <summary>
        /// The stand-in renderer's one value, standing for the texture's centre texel.
        /// </summary>
        public float centreTexel;
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public static Texture2D whiteTexture { get; } = new Texture2D(4, 4) { name = "UnityWhite", centreTexel = 1f };
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Depth = 1,
        ARGBHalf = 2,
        RFloat = 14,
    }

    public enum RenderTextureReadWrite
    {
        Default,
        Linear,
        sRGB,
    }

    public sealed class RenderTexture : Texture
    {
        private bool created;

        /// <summary>
        /// readWrite is ignored here; in Unity it decides whether the texture uses sRGB conversion.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format,
            RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format;
        }

        /// <summary>
        /// The render target that drawing writes to.
        /// </summary>
        public static RenderTexture active { get; set; }

        public int depth { get; }
        public RenderTextureFormat format { get; }

        public bool IsCreated() => created;

        public bool Create()
        {
            created = true;
            return true;
        }

        public void Release()
        {
            created = false;
        }
    }

    public enum ColorSpace
    {
        Uninitialized = -1,
        Gamma = 0,
        Linear = 1,
    }

    public static class QualitySettings
    {
        /// <summary>
        /// Fixed at Gamma here, so Blit never takes its linear branch; in Unity it follows the
        /// project's colour-space setting.
        /// </summary>
        public static ColorSpace activeColorSpace { get; private set; } = ColorSpace.Gamma;
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Always true here, as is SupportsRenderTextureFormat for every format, whereas in Unity
        /// both depend on the graphics device.
        /// </summary>
        public static bool supportsAsyncGPUReadback { get; private set; } = true;

        public static CopyTextureSupport copyTextureSupport { get; private set; } =
            CopyTextureSupport.Basic | CopyTextureSupport.Copy3D | CopyTextureSupport.DifferentTypes |
            CopyTextureSupport.TextureToRT | CopyTextureSupport.RTToTexture;

        public static bool SupportsRenderTextureFormat(RenderTextureFormat format) => true;
    }

    public static class RenderSettings
    {
        public static float fogDensity { get; set; }
        public static Color fogColor { get; set; }
        public static Color ambientLight { get; set; }
        public static Color ambientEquatorColor { get; set; }
        public static Color ambientGroundColor { get; set; }
        public static Material skybox { get; set; }
    }

    public static class Graphics
    {
        public static void ExecuteCommandBuffer(CommandBuffer buffer)
        {
            buffer.Execute();
        }
    }

    /// <summary>
    /// The current view and projection, which command buffers set and PushMatrix and PopMatrix
    /// keep.
    /// </summary>
    public static class GL
    {
        private static readonly Stack<Matrix4x4[]> saved = new Stack<Matrix4x4[]>();
        internal static Matrix4x4 view = Matrix4x4.identity;
        internal static Matrix4x4 projection = Matrix4x4.identity;

        public static void PushMatrix()
        {
            saved.Push(new[] { view, projection });
        }

        public static void PopMatrix()
        {
            Matrix4x4[] matrices = saved.Pop();
            view = matrices[0];
            projection = matrices[1];
        }
    }

    public enum EventType
    {
        MouseDown = 0,
        MouseUp = 1,
        MouseMove = 2,
        MouseDrag = 3,
        KeyDown = 4,
        KeyUp = 5,
        ScrollWheel = 6,
        Repaint = 7,
        Layout = 8,
    }

    public sealed class Event
    {
        public static Event current { get; internal set; }
        public EventType type { get; set; }
    }

    public static class GUI
    {
        /// <summary>
        /// The rectangles drawn this frame, for the host to read.
        /// </summary>
        internal static readonly List<Rect> drawnThisFrame = new List<Rect>();

        public static Color color { get; set; } = Color.white;

        public static void DrawTexture(Rect position, Texture image)
        {
            // Only the rectangle is recorded here; the image and GUI.color are ignored and nothing
            // is drawn.
            drawnThisFrame.Add(position);
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum CompareFunction
    {
        Disabled,
        Never,
        Less,
        Equal,
        LessEqual,
        Greater,
        NotEqual,
        GreaterEqual,
        Always,
    }

    public enum CullMode
    {
        Off,
        Front,
        Back,
    }

    public enum BlendMode
    {
        Zero,
        One,
        DstColor,
        SrcColor,
        OneMinusDstColor,
        SrcAlpha,
        OneMinusSrcColor,
        DstAlpha,
        OneMinusDstAlpha,
        SrcAlphaSaturate,
        OneMinusSrcAlpha,
    }

    [Flags]
    public enum CopyTextureSupport
    {
        None = 0,
        Basic = 1,
        Copy3D = 2,
        DifferentTypes = 4,
        TextureToRT = 8,
        RTToTexture = 16,
    }

    /// <summary>
    /// A list of drawing commands, run in order by Graphics.ExecuteCommandBuffer.
    /// </summary>
    public class CommandBuffer
    {
        private readonly List<Action> commands = new List<Action>();

        public string name { get; set; }

        public void Clear() => commands.Clear();
        public void CopyTexture(Texture src, Texture dst) => commands.Add(() => dst.centreTexel = src.centreTexel);
        public void SetRenderTarget(RenderTexture rt) => commands.Add(() => RenderTexture.active = rt);
        public void SetGlobalTexture(int nameID, Texture value) => commands.Add(() => Shader.SetGlobalTexture(nameID, value));

        public void SetViewProjectionMatrices(Matrix4x4 view, Matrix4x4 proj)
        {
            commands.Add(() =>
            {
                GL.view = view;
                GL.projection = proj;
            });
        }

        /// <summary>
        /// Writes the linear 0..1 depth of the mesh at the screen centre of the current view, where
        /// it is nearer than what the target holds.
        /// </summary>
        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int submeshIndex, int shaderPass)
        {
            // Only the ray through the view's centre is traced, and material, submeshIndex and
            // shaderPass are ignored, whereas Unity rasterises the whole mesh with that pass.
            commands.Add(() =>
            {
                RenderTexture target = RenderTexture.active;
                if (target == null) return;
                Matrix4x4 cameraToWorld = GL.view.inverse;
                Vector3 eye = cameraToWorld.MultiplyPoint3x4(Vector3.zero);
                Vector3 forward = cameraToWorld.MultiplyVector(new Vector3(0f, 0f, -1f)).normalized;
                float far = GL.projection[2, 3] / (GL.projection[2, 2] + 1f);
                Vector3[] vertices = mesh.vertices;
                int[] triangles = mesh.triangles;
                for (int i = 0; i + 2 < triangles.Length; i += 3)
                {
                    if (RayMeetsTriangle(eye, forward, matrix.MultiplyPoint3x4(vertices[triangles[i]]),
                        matrix.MultiplyPoint3x4(vertices[triangles[i + 1]]), matrix.MultiplyPoint3x4(vertices[triangles[i + 2]]),
                        out float distance))
                        target.centreTexel = Math.Min(target.centreTexel, distance / far);
                }
            });
        }

        /// <summary>
        /// Writes the source's value into the destination, through the shaders' GammaToLinearSpace
        /// cubic when the project draws in linear colour space.
        /// </summary>
        public void Blit(Texture source, RenderTexture dest, Material mat, int pass)
        {
            // mat and pass are ignored here, where Unity runs that shader pass; the cubic is the
            // only work done.
            commands.Add(() =>
            {
                float c = source.centreTexel;
                dest.centreTexel = QualitySettings.activeColorSpace == ColorSpace.Linear
                    ? c * (c * (c * 0.305306011f + 0.682171111f) + 0.012522878f)
                    : c;
            });
        }

        internal void Execute()
        {
            foreach (Action command in commands.ToArray()) command();
        }

        // Möller–Trumbore: the distance along the ray to the triangle, if it is in front.
        private static bool RayMeetsTriangle(Vector3 origin, Vector3 direction, Vector3 a, Vector3 b, Vector3 c, out float distance)
        {
            distance = 0f;
            Vector3 edge1 = b - a;
            Vector3 edge2 = c - a;
            Vector3 p = Vector3.Cross(direction, edge2);
            float determinant = Vector3.Dot(edge1, p);
            if (Math.Abs(determinant) < 1e-9f) return false;
            Vector3 s = origin - a;
            float u = Vector3.Dot(s, p) / determinant;
            if (u < 0f || u > 1f) return false;
            Vector3 q = Vector3.Cross(s, edge1);
            float v = Vector3.Dot(direction, q) / determinant;
            if (v < 0f || u + v > 1f) return false;
            distance = Vector3.Dot(edge2, q) / determinant;
            return distance > 0f;
        }
    }

    /// <summary>
    /// Copies the texture's value; the result is ready on the next frame.
    /// </summary>
    public static class AsyncGPUReadback
    {
        public static AsyncGPUReadbackRequest Request(Texture src)
        {
            return new AsyncGPUReadbackRequest(src.centreTexel, Time.frameCount);
        }
    }

    public struct AsyncGPUReadbackRequest
    {
        private readonly float value;
        private readonly int frame;

        internal AsyncGPUReadbackRequest(float value, int frame)
        {
            this.value = value;
            this.frame = frame;
        }

        public bool done => Time.frameCount > frame;
        public bool hasError => false;

        /// <summary>
        /// Returns a one-element array of the captured value, ignoring layer, where Unity returns a
        /// NativeArray; a T other than float throws InvalidCastException on unboxing.
        /// </summary>
        public T[] GetData<T>(int layer = 0) where T : struct
        {
            return new[] { (T)(object)value };
        }
    }
}
