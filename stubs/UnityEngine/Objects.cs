// Stand-in for Unity's object model (UnityEngine.Object, GameObject, Component, Behaviour,
// MonoBehaviour, ScriptableObject, Coroutine): only the members the game calls. Lifetime messages,
// coroutines, Invoke and deferred destruction are run by UnityStandIn.Engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityStandIn;

namespace UnityEngine
{
    public enum FindObjectsSortMode
    {
        None
    }

    public class Object
    {
        private string objectName = "";
        internal bool destroyed;

        public string name
        {
            get { return this is Component component ? component.gameObject.name : objectName; }
            set
            {
                if (this is Component component) component.gameObject.name = value;
                else objectName = value ?? "";
            }
        }

        /// <summary>
        /// A destroyed object compares equal to null, as in the engine.
        /// </summary>
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed;
            bool bNull = b is null || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : other == null && destroyed;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Unity's ToString adds the type in parentheses after the name; this returns the bare
        /// name.
        /// </summary>
        public override string ToString()
        {
            return name;
        }

        public static void Destroy(Object obj)
        {
            Engine.Destroy(obj);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return Engine.Instantiate(original, parent);
        }

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
        {
            return Engine.FindActive<T>().ToArray();
        }

        public static T FindFirstObjectByType<T>() where T : Object
        {
            return Engine.FindActive<T>().FirstOrDefault();
        }

        internal Object CloneShallow()
        {
            return (Object)MemberwiseClone();
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            // Unity's CreateInstance also runs Awake and OnEnable on the new object; here only the
            // parameterless constructor runs.
            return (T)Activator.CreateInstance(typeof(T), true);
        }
    }

    /// <summary>
    /// Handle of a running coroutine: a stack of nested enumerators.
    /// </summary>
    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal int resumeFrame;
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        /// <summary>
        /// Depth first, this object first; only objects active in the hierarchy.
        /// </summary>
        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var result = new List<T>();
            Collect(transform, includeInactive, result);
            return result.ToArray();
        }

        private static void Collect<T>(Transform node, bool includeInactive, List<T> result)
        {
            if (!includeInactive && !node.gameObject.activeInHierarchy) return;
            foreach (Component component in node.gameObject.components)
            {
                if (component is T match && !component.destroyed) result.Add(match);
            }

            foreach (Transform child in node.children.ToList()) Collect(child, includeInactive, result);
        }
    }

    public class Behaviour : Component
    {
        private bool enabledValue = true;

        public bool enabled
        {
            get { return enabledValue; }
            set
            {
                if (enabledValue == value) return;
                enabledValue = value;
                Engine.EnabledChanged(this);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Engine.StartCoroutine(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            Engine.StopCoroutine(routine);
        }

        /// <summary>
        /// Calls the named parameterless method, private ones included, after the given seconds.
        /// </summary>
        public void Invoke(string methodName, float time)
        {
            Engine.Invoke(this, methodName, time);
        }

        public void CancelInvoke(string methodName)
        {
            Engine.CancelInvoke(this, methodName);
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true;

        public GameObject(string name) : this(name, Type.EmptyTypes)
        {
        }

        /// <summary>
        /// New objects are active and sit at the scene root; the listed components are added in
        /// order.
        /// </summary>
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            var plain = new Transform { gameObject = this };
            transform = plain;
            this.components.Add(plain);
            Engine.AddRoot(plain);
            foreach (Type type in components) AddComponent(type);
        }

        public Transform transform { get; internal set; }

        public bool activeSelf
        {
            get { return active; }
        }

        public bool activeInHierarchy
        {
            get { return active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool wasActive = activeInHierarchy;
            active = value;
            Engine.ActivationChanged(this, wasActive);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        /// <summary>
        /// A RectTransform replaces the plain Transform in place, keeping parent, children and
        /// sibling index. Awake and OnEnable run inside this call when the object is active.
        /// </summary>
        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform)) return transform;
            if (type == typeof(RectTransform))
            {
                if (transform is RectTransform existing) return existing;
                var rect = new RectTransform { gameObject = this };
                transform.ReplaceWith(rect);
                components[0] = rect;
                transform = rect;
                return rect;
            }

            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            Engine.ComponentAdded(component);
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component component in components)
            {
                if (component is T match && !component.destroyed) return match;
            }

            return default(T);
        }
    }
}
