// Stand-in for UnityEngine's Transform and RectTransform (plain: translation-only hierarchy, 2D rotation).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        private Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();

        internal Transform()
        {
        }

        public Vector3 localPosition { get; set; }

        public Quaternion rotation { get; set; } = Quaternion.identity;

        public Vector3 localScale { get; set; } = Vector3.one;

        public Vector3 position
        {
            // World position is the sum of the local positions up the chain, unlike Unity, which
            // also applies each parent's rotation and scale.
            get { return ReferenceEquals(_parent, null) ? localPosition : _parent.position + localPosition; }
            set { localPosition = ReferenceEquals(_parent, null) ? value : value - _parent.position; }
        }

        /// <summary>Turns the y axis to the given direction; rotation is around z only (2D).</summary>
        public Vector3 up
        {
            set { rotation = Quaternion.AroundZ((float)Math.Atan2(-value.x, value.y)); }
        }

        public Transform parent
        {
            get { return _parent; }
            set { SetParent(value); }
        }

        public Transform root
        {
            get { return ReferenceEquals(_parent, null) ? this : _parent.root; }
        }

        public IEnumerator GetEnumerator()
        {
            return children.ToArray().GetEnumerator();
        }

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            bool wasActive = gameObject.activeInHierarchy;
            Vector3 world = position;
            if (!ReferenceEquals(_parent, null)) _parent.children.Remove(this);
            _parent = IsNull(parent) ? null : parent;
            if (!ReferenceEquals(_parent, null)) _parent.children.Add(this);
            if (worldPositionStays) position = world;
            if (gameObject.activeInHierarchy != wasActive) gameObject.Activate(!wasActive);
        }

        /// <summary>The direct child named <paramref name="name"/>, or null.</summary>
        public Transform Find(string name)
        {
            // Only direct children are matched by exact name; Unity's Find also follows
            // slash-separated paths to deeper descendants.
            foreach (Transform child in children)
            {
                if (child.name == name) return child;
            }
            return null;
        }

        internal virtual void CopyLocal(Transform from)
        {
            localPosition = from.localPosition;
            rotation = from.rotation;
            localScale = from.localScale;
        }

        /// <summary>Replaces <paramref name="old"/> in the hierarchy (AddComponent of a RectTransform).</summary>
        internal void TakePlaceOf(Transform old)
        {
            _parent = old._parent;
            if (!ReferenceEquals(_parent, null)) _parent.children[_parent.children.IndexOf(old)] = this;
            children.AddRange(old.children);
            foreach (Transform child in children)
            {
                child._parent = this;
            }
            old.destroyed = true;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; }

        public Vector2 anchoredPosition { get; set; }

        internal override void CopyLocal(Transform from)
        {
            base.CopyLocal(from);
            if (from is RectTransform rect)
            {
                sizeDelta = rect.sizeDelta;
                anchoredPosition = rect.anchoredPosition;
            }
        }
    }
}
