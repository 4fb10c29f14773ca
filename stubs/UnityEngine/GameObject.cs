/*
 * Stand-in for the Unity engine (UnityEngine.dll), written for this project's host: game objects,
 * their components and the behaviours the frame loop runs.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        /// <summary>
        /// The Transform first, then the other components in the order added.
        /// </summary>
        internal readonly List<Component> components = new List<Component>();
        private bool active = true;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            Engine.objects.Add(this);
            Attach(new Transform());
        }

        public Transform transform => (Transform)components[0];
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => active;

        public bool activeInHierarchy =>
            !destroyed && active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            active = value;
            // Behaviours added while the object was inactive wake when it becomes active.
            if (value && activeInHierarchy)
            {
                foreach (MonoBehaviour behaviour in GetComponentsInChildren<MonoBehaviour>()) Engine.Awake(behaviour);
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type);
            Attach(component);
            if (component is MonoBehaviour behaviour && activeInHierarchy) Engine.Awake(behaviour);
            return component;
        }

        private void Attach(Component component)
        {
            component.owner = this;
            components.Add(component);
            Engine.Register(component);
        }

        public T GetComponent<T>()
        {
            foreach (Component component in components)
            {
                if (component is T found) return found;
            }
            return default(T);
        }

        public Component GetComponent(string type)
        {
            return components.Find(c => c.GetType().Name == type);
        }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            foreach (Component component in components)
            {
                if (component is T match) found.Add(match);
            }
            return found.ToArray();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(GameObject target, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !target.activeInHierarchy) return;
            found.AddRange(target.GetComponents<T>());
            Transform transform = target.transform;
            for (int i = 0; i < transform.childCount; i++) Collect(transform.GetChild(i).gameObject, includeInactive, found);
        }

        /// <summary>
        /// Finds an active object by name.
        /// </summary>
        public static GameObject Find(string name)
        {
            return Engine.objects.Find(o => o.name == name && o.activeInHierarchy);
        }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            transform.SetParent(null, false);
            DestroyTree(this);
        }

        private static void DestroyTree(GameObject target)
        {
            Transform transform = target.transform;
            for (int i = transform.childCount - 1; i >= 0; i--) DestroyTree(transform.GetChild(i).gameObject);
            foreach (Component component in target.components.ToArray()) component.destroyed = true;
            target.destroyed = true;
            Engine.objects.Remove(target);
        }

        /// <summary>
        /// Copies an object with its children and components. References a copied component holds
        /// to objects inside the copied tree are pointed at their copies, as Unity does.
        /// </summary>
        internal static GameObject Copy(GameObject original, Transform parent)
        {
            Dictionary<Object, Object> copies = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(original, copies);
            copy.name = original.name + "(Clone)";
            foreach (Object made in copies.Values)
            {
                if (!(made is Component component) || made is Transform) continue;
                for (Type type = made.GetType(); type != typeof(Component); type = type.BaseType)
                {
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public |
                        BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (field.GetValue(component) is Object held && copies.TryGetValue(held, out Object counterpart))
                            field.SetValue(component, counterpart);
                    }
                }
            }
            copy.transform.SetParent(parent, false);
            if (copy.activeInHierarchy)
            {
                foreach (MonoBehaviour behaviour in copy.GetComponentsInChildren<MonoBehaviour>()) Engine.Awake(behaviour);
            }
            return copy;
        }

        private static GameObject CopyTree(GameObject original, Dictionary<Object, Object> copies)
        {
            GameObject copy = new GameObject(original.name);
            copies[original] = copy;
            copies[original.transform] = copy.transform;
            copy.layer = original.layer;
            copy.tag = original.tag;
            copy.active = original.active;
            Transform source = original.transform;
            copy.transform.localPosition = source.localPosition;
            copy.transform.localRotation = source.localRotation;
            copy.transform.localScale = source.localScale;
            for (int i = 1; i < original.components.Count; i++)
            {
                Component component = (Component)MemberwiseCloneOf(original.components[i]);
                component.ResetForCopy();
                copy.Attach(component);
                copies[original.components[i]] = component;
            }
            for (int i = 0; i < source.childCount; i++)
                CopyTree(source.GetChild(i).gameObject, copies).transform.SetParent(copy.transform, false);
            return copy;
        }
    }

    public class Component : Object
    {
        internal GameObject owner;
        /// <summary>
        /// The order components were made in, which breaks ties in the frame loop's order.
        /// </summary>
        internal long sequence;

        public GameObject gameObject => owner;
        public Transform transform => owner.transform;

        public override string name
        {
            get { return owner.name; }
            set { owner.name = value; }
        }

        public T GetComponent<T>()
        {
            return owner.GetComponent<T>();
        }

        public Component GetComponent(string type)
        {
            return owner.GetComponent(type);
        }

        public T[] GetComponents<T>()
        {
            return owner.GetComponents<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return owner.GetComponentsInChildren<T>(includeInactive);
        }

        internal virtual void ResetForCopy()
        {
            destroyed = false;
        }

        internal override void DestroyNow()
        {
            if (this is Transform) return;
            destroyed = true;
            owner.components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
        public bool isActiveAndEnabled => enabled && !destroyed && gameObject.activeInHierarchy;
    }

    /// <summary>
    /// Scripts; the frame loop calls their Awake, Start, Update, LateUpdate, OnRenderImage, OnGUI
    /// and OnApplicationQuit by name, as Unity does.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;

        internal override void ResetForCopy()
        {
            base.ResetForCopy();
            awoken = false;
            started = false;
        }
    }
}
