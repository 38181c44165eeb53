// Stand-in for UnityEngine's Component, Behaviour and MonoBehaviour (plain, no engine; messages found by reflection).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        private GameObject _gameObject;
        internal bool awoken;
        internal bool started;

        public GameObject gameObject
        {
            get { return _gameObject; }
        }

        public Transform transform
        {
            get { return _gameObject.transform; }
        }

        public override string name
        {
            get { return _gameObject.name; }
            set { _gameObject.name = value; }
        }

        /// <summary>Whether the messages Start, Update and LateUpdate reach this component.</summary>
        internal virtual bool EnabledSelf
        {
            get { return true; }
        }

        internal bool ActiveAndEnabled
        {
            get { return !destroyed && _gameObject.activeInHierarchy && EnabledSelf; }
        }

        internal void ResetEngineState(GameObject owner)
        {
            _gameObject = owner;
            awoken = started = destroyed = false;
        }

        public T GetComponent<T>()
        {
            return _gameObject.GetComponent<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return _gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        #region Messages

        private static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> Methods = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();

        /// <summary>Calls the message <paramref name="methodName"/> (private or not) if this component declares it; exceptions are logged as Unity does.</summary>
        internal void Message(string methodName, object value = null)
        {
            var key = new KeyValuePair<Type, string>(GetType(), methodName);
            if (!Methods.TryGetValue(key, out MethodInfo method))
            {
                for (Type t = GetType(); method == null && t != typeof(Component); t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name == methodName && m.GetParameters().Length <= 1 && !m.IsGenericMethod) method = m;
                    }
                }
                Methods[key] = method;
            }
            if (method == null) return;
            try
            {
                method.Invoke(this, method.GetParameters().Length == 0 ? null : new[] { value });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal void Awaken()
        {
            if (awoken) return;
            awoken = true;
            Message("Awake");
        }

        #endregion
    }

    public class Behaviour : Component
    {
        // Kept inverted so that components made without a constructor start enabled.
        private bool _disabled;

        public bool enabled
        {
            get { return !_disabled; }
            set
            {
                if (_disabled != value) return;
                _disabled = !value;
                if (destroyed || !gameObject.activeInHierarchy) return;
                if (value)
                {
                    Awaken();
                    Message("OnEnable");
                }
                else if (awoken)
                {
                    Message("OnDisable");
                }
            }
        }

        internal override bool EnabledSelf
        {
            get { return !_disabled; }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // The coroutine starts here even when the object is inactive, while Unity logs an
            // error that it could not be started and returns null.
            var coroutine = new Coroutine(this, routine);
            StandIn.coroutines.Add(coroutine);
            coroutine.Resume();
            return coroutine;
        }
    }
}
