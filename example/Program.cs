/*
 * The host's part: it builds the game's scene, loads this mod (and each other mod named) through
 * the loader, then reads commands from standard input, one a line, and answers each on standard
 * output. See README.md for the commands.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using BepInEx.Bootstrap;
using FreeCameraAndCollision;
using UnityEngine;

internal static class Program
{
    private static void Main(string[] args)
    {
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        GameScene.Build();
        List<Assembly> plugins = new List<Assembly>();
        if (args.Contains("--player-model")) plugins.Add(typeof(SailwindPlayerModel.PlayerModelPlugin).Assembly);
        if (args.Contains("--better-storms")) plugins.Add(typeof(BetterStorms.BetterStormsPlugin).Assembly);
        plugins.Add(typeof(FreeCameraAndCollisionPlugin).Assembly);
        // The plugins' Start runs on the first frame a command runs, so a first command can set
        // what they find.
        Chainloader.Start(plugins.ToArray());
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            try
            {
                Console.WriteLine(Run(line));
            }
            catch (Exception exception)
            {
                Console.WriteLine("error: " + exception.GetBaseException().Message);
            }
        }
    }

    private static string Run(string line)
    {
        int space = line.IndexOf(' ');
        string command = space < 0 ? line : line.Substring(0, space);
        string rest = space < 0 ? string.Empty : line.Substring(space + 1).Trim();
        switch (command)
        {
            case "frames":
                for (int i = int.Parse(rest); i > 0; i--) Engine.RunFrame();
                return "ok";
            case "key":
                Engine.Hold(Key(rest), true);
                Engine.RunFrame();
                Engine.Hold(Key(rest), false);
                return "ok";
            case "down":
            case "up":
                Engine.Hold(Key(rest), command == "down");
                return "ok";
            case "click":
                return Press(Paths.Unquote(rest), 0.5f, false);
            case "drag":
                int split = rest.LastIndexOf(' ');
                return Press(Paths.Unquote(rest.Substring(0, split).Trim()), float.Parse(rest.Substring(split + 1)), true);
            case "look":
                string[] move = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                Engine.Hold(KeyCode.Mouse1, true);
                Engine.MoveMouse((Vector2)Input.mousePosition + new Vector2(float.Parse(move[0]), float.Parse(move[1])));
                Engine.RunFrame();
                Engine.Hold(KeyCode.Mouse1, false);
                return "ok";
            case "get":
                return rest + " = " + Paths.Show(Paths.Resolve(rest).Get());
            case "set":
                int last = Paths.LastSpace(rest);
                string path = rest.Substring(0, last);
                Paths.Place place = Paths.Resolve(path);
                place.Set(Paths.Parse(rest.Substring(last + 1), place.Type));
                return "ok";
            case "quit":
                Engine.Quit();
                return "ok";
            default:
                throw new ArgumentException("unknown command " + command);
        }
    }

    private static KeyCode Key(string name)
    {
        return (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
    }

    /// <summary>
    /// Moves the mouse to the centre on screen of the active object, as the camera that draws its
    /// layer sees it, and presses and releases the left button there, a frame each; a drag moves
    /// to the fraction across the object's width before releasing.
    /// </summary>
    private static string Press(string name, float fraction, bool drag)
    {
        GameObject target = GameObject.Find(name);
        if (target == null) throw new ArgumentException("no active object named " + name);
        Camera camera = Camera.allCameras.Where(c => (c.cullingMask & (1 << target.layer)) != 0)
            .OrderByDescending(c => c.depth).FirstOrDefault();
        if (camera == null) throw new ArgumentException("no camera draws " + name);
        Transform transform = target.transform;
        MeshFilter filter = target.GetComponent<MeshFilter>();
        Bounds bounds = filter != null ? filter.sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.one);
        Vector3 start = camera.WorldToScreenPoint(transform.TransformPoint(bounds.center));
        Engine.MoveMouse(start);
        Engine.RunFrame();
        Engine.Hold(KeyCode.Mouse0, true);
        Engine.RunFrame();
        if (drag)
        {
            Vector3 across = new Vector3(bounds.min.x + fraction * bounds.size.x, bounds.center.y, bounds.center.z);
            Engine.MoveMouse(camera.WorldToScreenPoint(transform.TransformPoint(across)));
            Engine.RunFrame();
        }
        Engine.Hold(KeyCode.Mouse0, false);
        Engine.RunFrame();
        return "ok";
    }
}

/// <summary>
/// Paths to any value the game, the engine, the loader or the mods hold: a type name (its static
/// members) or #NAME (an active GameObject), then fields or properties, public or not, [i] for an
/// element, or a component type name for that component of a GameObject or Component. Names with
/// spaces or dots go in double quotes.
/// </summary>
internal static class Paths
{
    private const BindingFlags Members = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    internal static Place Resolve(string path)
    {
        List<string> segments = Split(path, '.');
        string first = Unquote(Head(segments[0]));
        Place place = first.StartsWith("#")
            ? new Place(GameObject.Find(Unquote(first.Substring(1))) ?? throw new ArgumentException("no active object named " + first.Substring(1)))
            : new Place(FindType(first));
        place = Index(place, segments[0]);
        foreach (string segment in segments.Skip(1)) place = Index(Member(place, Unquote(Head(segment))), segment);
        return place;
    }

    internal static string Unquote(string text)
    {
        return text.Replace("\"", string.Empty);
    }

    internal static int LastSpace(string text)
    {
        List<string> parts = Split(text, ' ');
        return text.Length - parts[parts.Count - 1].Length - 1;
    }

    internal static string Show(object value)
    {
        if (value == null || value is UnityEngine.Object o && o == null) return "null";
        if (value is float f) return f.ToString("R", CultureInfo.InvariantCulture);
        if (value is string s) return s;
        if (value is IEnumerable items) return "[" + string.Join(", ", items.Cast<object>().Select(Show)) + "]";
        return value.ToString();
    }

    internal static object Parse(string text, Type type)
    {
        if (text == "null") return null;
        if (type == typeof(string)) return Unquote(text);
        if (type.IsEnum) return Enum.Parse(type, text, true);
        if (type.IsPrimitive) return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        // A function such as a Func<bool> claim, answering the value always.
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Func<>))
            return Expression.Lambda(type, Expression.Constant(Parse(text, type.GetGenericArguments()[0]))).Compile();
        // A struct such as Vector3 or Color from its fields in order: (x, y, z).
        object parsed = Activator.CreateInstance(type);
        string[] numbers = text.Trim('(', ')').Split(',');
        FieldInfo[] fields = type.GetFields(BindingFlags.Public | BindingFlags.Instance);
        if (numbers.Length != fields.Length) throw new FormatException("expected " + fields.Length + " values");
        for (int i = 0; i < numbers.Length; i++) fields[i].SetValue(parsed, float.Parse(numbers[i], CultureInfo.InvariantCulture));
        return parsed;
    }

    private static Type FindType(string name)
    {
        Type[] candidates = AppDomain.CurrentDomain.GetAssemblies()
            .Where(a => a.GetReferencedAssemblies().Any(r => r.Name == "UnityEngine") || a.GetName().Name == "UnityEngine")
            .SelectMany(a => a.GetTypes()).Where(t => t.Name == name).ToArray();
        if (candidates.Length == 0) throw new ArgumentException("no type named " + name);
        return candidates[0];
    }

    private static string Head(string segment)
    {
        return Split(segment, '[')[0];
    }

    // A field or property of the place's value, or of its type when it is a type; on a GameObject
    // or Component, otherwise a component by type name.
    private static Place Member(Place owner, string name)
    {
        object value = owner.Get();
        bool isStatic = owner.StaticType != null;
        Type type = isStatic ? owner.StaticType : value?.GetType() ?? throw new ArgumentException(name + " of null");
        BindingFlags flags = Members | (isStatic ? BindingFlags.Static : BindingFlags.Instance);
        for (Type t = type; t != null; t = t.BaseType)
        {
            MemberInfo member = (MemberInfo)t.GetField(name, flags) ?? t.GetProperty(name, flags);
            if (member != null) return new Place(isStatic ? null : owner, member);
        }
        GameObject gameObject = value is Component component ? component.gameObject : value as GameObject;
        if (gameObject != null && gameObject.GetComponent(name) != null) return new Place(gameObject.GetComponent(name));
        throw new ArgumentException(type.Name + " has no " + name);
    }

    private static Place Index(Place owner, string segment)
    {
        List<string> parts = Split(segment, '[');
        foreach (string part in parts.Skip(1)) owner = new Place(owner, Unquote(part.TrimEnd(']')));
        return owner;
    }

    // Splits on the separator outside double quotes.
    private static List<string> Split(string text, char separator)
    {
        List<string> parts = new List<string> { string.Empty };
        bool quoted = false;
        foreach (char c in text)
        {
            if (c == '"') quoted = !quoted;
            if (c == separator && !quoted) parts.Add(string.Empty);
            else parts[parts.Count - 1] += c;
        }
        return parts;
    }

    /// <summary>
    /// A value reached by a path, read again on each Get; a Set on a member of a struct writes the
    /// struct back into its owner.
    /// </summary>
    internal sealed class Place
    {
        private readonly object root;
        private readonly Place owner;
        private readonly MemberInfo member;
        private readonly string key;

        internal Place(object root)
        {
            this.root = root;
        }

        internal Place(Type staticType)
        {
            StaticType = staticType;
        }

        internal Place(Place owner, MemberInfo member)
        {
            this.owner = owner;
            this.member = member;
            StaticType = null;
        }

        internal Place(Place owner, string key)
        {
            this.owner = owner;
            this.key = key;
        }

        internal Type StaticType { get; }

        internal Type Type => member is FieldInfo asField ? asField.FieldType
            : member is PropertyInfo asProperty ? asProperty.PropertyType
            : Get()?.GetType() ?? typeof(object);

        internal object Get()
        {
            if (member is FieldInfo asField) return asField.GetValue(owner?.Get());
            if (member is PropertyInfo asProperty) return asProperty.GetValue(owner?.Get());
            if (key == null) return root;
            object container = owner.Get();
            if (container is IList list) return list[int.Parse(key)];
            IDictionary dictionary = (IDictionary)container;
            return dictionary[Parse(key, container.GetType().GetGenericArguments()[0])];
        }

        internal void Set(object value)
        {
            object container = owner?.Get();
            if (member is FieldInfo asField) asField.SetValue(container, value);
            else if (member is PropertyInfo asProperty) asProperty.SetValue(container, value);
            else if (container is IList list) list[int.Parse(key)] = value;
            else if (container is IDictionary dictionary) dictionary[Parse(key, container.GetType().GetGenericArguments()[0])] = value;
            else throw new ArgumentException("not a value that can be set");
            if (container == null || !container.GetType().IsValueType) return;
            if (owner.Writable) owner.Set(container);
            else if (container.GetType().DeclaringType != typeof(ParticleSystem)) throw new ArgumentException("not a value that can be set");
        }

        // A struct from a property without a setter is a copy, except a ParticleSystem module such
        // as ParticleSystem.main, which writes through to its owner by itself.
        private bool Writable => !(member is PropertyInfo property) || property.CanWrite;
    }
}
