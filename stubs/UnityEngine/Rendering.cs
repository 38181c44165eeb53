// Stand-in for UnityEngine's renderers, materials, particles, Animator and AudioClip (data only, no rendering).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled = true;
    }

    public class SpriteRenderer : Renderer
    {
        public Vector2 size = new Vector2(1f, 1f);
        public bool flipX;

        /// <summary>Whether the sprite's bounds (size times scale around the position) overlap Camera.main's view.</summary>
        public bool isVisible
        {
            get
            {
                Camera camera = Camera.main;
                if (camera == null || !enabled)
                {
                    return false;
                }
                Vector3 p = transform.position;
                Vector3 c = camera.transform.position;
                Vector3 scale = transform.localScale;
                float halfWidth = Math.Abs(size.x * scale.x) / 2f;
                float halfHeight = Math.Abs(size.y * scale.y) / 2f;
                float viewHalfHeight = camera.orthographicSize;
                float viewHalfWidth = viewHalfHeight * Screen.width / Screen.height;
                return Math.Abs(p.x - c.x) <= halfWidth + viewHalfWidth && Math.Abs(p.y - c.y) <= halfHeight + viewHalfHeight;
            }
        }
    }

    public class LineRenderer : Renderer
    {
        /// <summary>Nothing draws or reads the line.</summary>
        public void SetPositions(Vector3[] positions)
        {
        }
    }

    public class TrailRenderer : Renderer
    {
        public float time = 5f;
    }

    public class ParticleSystem : Component
    {
        public MainModule main = new MainModule();

        public class MainModule
        {
            public float duration = 5f;
        }
    }

    public class Material : Object
    {
        public Color color = Color.white;
    }

    public class AudioClip : Object
    {
    }

    /// <summary>Keeps its parameters; no state machine runs.</summary>
    public class Animator : Behaviour
    {
        // Parameters live at run time only: a copy made by Instantiate starts with none.
        private static readonly ConditionalWeakTable<Animator, Dictionary<string, int>> Integers = new ConditionalWeakTable<Animator, Dictionary<string, int>>();

        public void SetInteger(string name, int value)
        {
            Integers.GetOrCreateValue(this)[name] = value;
        }

        public int GetInteger(string name)
        {
            int value;
            Integers.GetOrCreateValue(this).TryGetValue(name, out value);
            return value;
        }

        public void SetTrigger(string name)
        {
        }
    }
}
