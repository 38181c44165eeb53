// Stand-in for UnityEngine's Object (plain, no engine): destroyed objects equal null, Instantiate clones.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private string _name;
        internal bool destroyed;

        public virtual string name
        {
            get { return _name; }
            set { _name = value; }
        }

        #region Null semantics

        public static implicit operator bool(Object obj)
        {
            return !IsNull(obj);
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a), bNull = IsNull(b);
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            // Reference equality only here, so a destroyed object does not equal null through
            // Equals, while Unity's Equals treats it as null as the == operator does.
            return base.Equals(other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        internal static bool IsNull(Object obj)
        {
            return ReferenceEquals(obj, null) || obj.destroyed;
        }

        #endregion

        #region Instantiate

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Clone(original, null, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Clone(original, parent, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return Instantiate(original, position, rotation, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            T copy = (T)Clone(original, parent, position);
            Transform t = copy is GameObject go ? go.transform : (copy as Component)?.transform;
            if (!ReferenceEquals(t, null)) t.rotation = rotation;
            return copy;
        }

        private static Object Clone(Object original, Transform parent, Vector3? position)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (ReferenceEquals(source, null))
            {
                Object plain = (Object)original.MemberwiseClone();
                plain.name = original.name + "(Clone)";
                return plain;
            }

            var map = new Dictionary<Object, Object>();
            GameObject copy = CopyHierarchy(source, map);
            copy.name = source.name + "(Clone)";
            copy.transform.SetParent(parent, false);
            if (position.HasValue) copy.transform.position = position.Value;
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Value is Component c && !(c is Transform)) Repoint(c, map);
            }
            if (copy.activeInHierarchy) copy.Activate(true);
            return map[original];
        }

        private static GameObject CopyHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name);
            if (source.transform is RectTransform) copy.AddComponent<RectTransform>();
            copy.activeSelf = source.activeSelf;
            map[source] = copy;
            Transform from = source.transform, to = copy.transform;
            map[from] = to;
            to.CopyLocal(from);
            foreach (Component c in source.components)
            {
                if (c is Transform) continue;
                // Every field is copied shallowly here, serialized or not, while Unity copies
                // through serialization, so non-serialized fields are not carried over into its
                // clones.
                var clone = (Component)c.MemberwiseClone();
                clone.ResetEngineState(copy);
                copy.components.Add(clone);
                map[c] = clone;
            }
            foreach (Transform child in from.children)
            {
                CopyHierarchy(child.gameObject, map).transform.SetParent(to, false);
            }
            return copy;
        }

        private static void Repoint(Component clone, Dictionary<Object, Object> map)
        {
            for (Type t = clone.GetType(); t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = f.GetValue(clone);
                    if (value is Object o)
                    {
                        if (map.TryGetValue(o, out Object counterpart)) f.SetValue(clone, counterpart);
                    }
                    else if (value is Array array)
                    {
                        var copy = (Array)array.Clone();
                        for (int i = 0; i < copy.Length; i++)
                        {
                            if (copy.GetValue(i) is Object e && map.TryGetValue(e, out Object c)) copy.SetValue(c, i);
                        }
                        f.SetValue(clone, copy);
                    }
                    else if (value is IList list && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>))
                    {
                        var copy = (IList)Activator.CreateInstance(value.GetType());
                        foreach (object e in list)
                        {
                            copy.Add(e is Object eo && map.TryGetValue(eo, out Object c) ? c : e);
                        }
                        f.SetValue(clone, copy);
                    }
                }
            }
        }

        #endregion

        #region Destroy and find

        public static void Destroy(Object obj, float t = 0f)
        {
            if (!IsNull(obj)) StandIn.pendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // The root of the hierarchy is marked here, while Unity acts only on root GameObjects
            // and warns for any other.
            if (!IsNull(go)) go.transform.root.gameObject.dontDestroyOnLoad = true;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            T[] found = FindObjectsOfType<T>();
            return found.Length > 0 ? found[0] : null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            foreach (GameObject go in StandIn.objects)
            {
                if (!go.activeInHierarchy) continue;
                // Only components are matched, so FindObjectsOfType<GameObject> finds nothing
                // here, while Unity returns the active GameObjects.
                foreach (Component c in go.components)
                {
                    if (c is T t) found.Add(t);
                }
            }
            return found.ToArray();
        }

        #endregion
    }
}
