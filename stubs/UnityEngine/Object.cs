/*
 * Stand-in for the Unity engine (UnityEngine.dll), written for this project's host: the base of
 * every object the engine owns, with Unity's null after Destroy, copying and finding.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61,
    }

    public class Object
    {
        private string objectName = string.Empty;
        /// <summary>
        /// Set by Destroy; a destroyed object compares equal to null.
        /// </summary>
        internal bool destroyed;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        public HideFlags hideFlags { get; set; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed;
            bool bNull = ReferenceEquals(b, null) || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return o != null;
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : other == null && destroyed;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return Instantiate(original, null);
        }

        /// <summary>
        /// A GameObject is copied with its children and components under the parent, keeping its
        /// local placement; a component copies its GameObject and returns its counterpart; any
        /// other object gets a deep copy of its plain class fields.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            if (original is Component component)
            {
                GameObject copy = GameObject.Copy(component.gameObject, parent);
                int index = component.gameObject.components.IndexOf(component);
                return (T)(Object)copy.components[index];
            }
            if (original is GameObject gameObject) return (T)(Object)GameObject.Copy(gameObject, parent);
            T clone = (T)DeepCopy(original);
            clone.name = original.name + "(Clone)";
            return clone;
        }

        public static void Destroy(Object target)
        {
            Engine.DestroyAtEndOfFrame(target);
        }

        public static void DestroyImmediate(Object target)
        {
            if (target != null) target.DestroyNow();
        }

        public static void DontDestroyOnLoad(Object target)
        {
            // The stand-in has one scene that is never unloaded.
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (Component component in Engine.Components())
            {
                if (component is T found && component.gameObject.activeInHierarchy) return found;
            }
            return null;
        }

        internal virtual void DestroyNow()
        {
            destroyed = true;
        }

        // Copies an object's fields, and those of every plain class object it holds, so that
        // the copy shares nothing but engine objects and strings with the original.
        private static object DeepCopy(object source)
        {
            if (source == null || source is string || source is Delegate || source.GetType().IsValueType) return source;
            if (source is Array array)
            {
                Array copiedArray = (Array)array.Clone();
                for (int i = 0; i < copiedArray.Length; i++) copiedArray.SetValue(DeepCopyMember(array.GetValue(i)), i);
                return copiedArray;
            }
            object copy = MemberwiseCloneOf(source);
            for (Type type = source.GetType(); type != null; type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public |
                    BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    field.SetValue(copy, DeepCopyMember(field.GetValue(source)));
                }
            }
            return copy;
        }

        private static object DeepCopyMember(object value)
        {
            // Engine objects held in a field stay shared, as Unity keeps references to assets.
            return value is Object ? value : DeepCopy(value);
        }

        private static readonly MethodInfo MemberwiseCloneMethod =
            typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        internal static object MemberwiseCloneOf(object source)
        {
            return MemberwiseCloneMethod.Invoke(source, null);
        }
    }

    /// <summary>
    /// Data assets; Instantiate copies them deeply.
    /// </summary>
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new()
        {
            return new T();
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DefaultExecutionOrder : Attribute
    {
        public DefaultExecutionOrder(int order)
        {
            this.order = order;
        }

        public int order { get; }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }



        public static void LogException(Exception exception)
        {
            Console.WriteLine("Exception: " + exception);
        }
    }
}
