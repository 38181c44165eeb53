// Stand-in for UnityEngine's GameObject (plain, no engine): components, activation and lifecycle messages.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool dontDestroyOnLoad;
        private bool _activeSelf = true;

        public GameObject(string name)
        {
            this.name = name;
            var t = new Transform();
            t.ResetEngineState(this);
            components.Add(t);
            StandIn.objects.Add(this);
        }

        public Transform transform
        {
            get { return (Transform)components[0]; }
        }

        public bool activeSelf
        {
            get { return _activeSelf; }
            internal set { _activeSelf = value; }
        }

        public bool activeInHierarchy
        {
            get
            {
                Transform parent = transform.parent;
                return _activeSelf && !destroyed && (ReferenceEquals(parent, null) || parent.gameObject.activeInHierarchy);
            }
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            bool was = activeInHierarchy;
            _activeSelf = value;
            if (activeInHierarchy != was) Activate(!was);
        }

        /// <summary>Sends Awake/OnEnable (or OnDisable, stopping coroutines) down the hierarchy after activeInHierarchy changed.</summary>
        internal void Activate(bool active)
        {
            foreach (Component c in components.ToArray())
            {
                if (c.destroyed) continue;
                if (active)
                {
                    c.Awaken();
                    if (c.EnabledSelf && activeInHierarchy) c.Message("OnEnable");
                }
                else
                {
                    if (c.awoken && c.EnabledSelf) c.Message("OnDisable");
                    StandIn.StopCoroutines(c);
                }
            }
            foreach (Transform child in transform.children.ToArray())
            {
                if (child.gameObject.activeSelf) child.gameObject.Activate(active);
            }
        }

        #region Components

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (GetComponent(require.m_Type0) == null) AddComponent(require.m_Type0);
            }
            Component c = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? (Component)Activator.CreateInstance(type, true)
                : (Component)RuntimeHelpers.GetUninitializedObject(type);
            c.ResetEngineState(this);
            if (c is Transform t)
            {
                t.CopyLocal(transform);
                t.TakePlaceOf(transform);
                components[0] = t;
                return t;
            }
            components.Add(c);
            if (activeInHierarchy)
            {
                c.Awaken();
                if (c.EnabledSelf && !c.destroyed && activeInHierarchy) c.Message("OnEnable");
            }
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T t) return t;
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            var found = new List<T>();
            foreach (Component c in components)
            {
                if (c is T t) found.Add(t);
            }
            return found.ToArray();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            found.AddRange(go.GetComponents<T>());
            foreach (Transform child in go.transform.children)
            {
                Collect(child.gameObject, includeInactive, found);
            }
        }

        #endregion

        /// <summary>Calls the method (private or not) on every component of this object; the host delivers collisions this way.</summary>
        public void SendMessage(string methodName, object value = null)
        {
            // A message that no component handles passes silently here, while Unity's default
            // SendMessageOptions.RequireReceiver logs an error.
            foreach (Component c in components.ToArray())
            {
                if (!c.destroyed) c.Message(methodName, value);
            }
        }

        public static GameObject Find(string name)
        {
            foreach (GameObject go in StandIn.objects)
            {
                // Only an exact name match is tried here, while Unity reads a name containing '/'
                // as a path down the hierarchy.
                if (go.name == name && go.activeInHierarchy) return go;
            }
            return null;
        }
    }
}
