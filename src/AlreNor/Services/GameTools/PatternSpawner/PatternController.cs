/*
 * Base behaviour for a placeable level pattern. A source pattern produces a spawnable copy through
 * CheckBeforeSpawn, and a placer then calls Spawn, which flags the copy and runs the subclass
 * hook. Despawn later runs the other hook and destroys the copy's GameObject. Entry and exit
 * height flags let a picker chain compatible patterns.
 */
using System.Collections.Generic;
using UnityEngine;

namespace AlreNor.Services.GameTools.PatternSpawner
{
    public abstract class PatternController: MonoBehaviour
    {

        /// <summary>
        /// Heights a pattern can be entered at; these are compared against the previous pattern's
        /// exitPositions.
        /// </summary>
        [EnumFlag]
        public HeightPosition entryPositions = HeightPosition.Low | HeightPosition.Mid | HeightPosition.High;

        [EnumFlag]
        public HeightPosition exitPositions = HeightPosition.Low | HeightPosition.Mid | HeightPosition.High;

        public Transform EndObject;

        [HideInInspector]
        public Transform MyTransform { get; private set; }

        private List<PatternController> Clones;

        private bool IsClone = false;

        protected bool IsSpawned = false;

        public PatternController CheckBeforeSpawn() 
        {

            if (Clones == null)
                Clones = new List<PatternController>();

            PatternController clone = null;

            // The copy has no parent and is recorded in this instance's Clones list, not in the
            // copy's own list.
            clone = Instantiate(this, null);
            clone.IsClone = true;
            Clones.Add(clone);

            return clone;
        }

        private void Awake()
        {
            // Cached before Init so that subclasses can use MyTransform there.
            MyTransform = transform;
            Init();
        }

        public Transform GetEndPoint()
        {
            return EndObject;
        }

        public void Spawn()
        {
            IsSpawned = true;
            AfterSpawn();
        }

        protected abstract void AfterSpawn();
        protected virtual void Init() { }

        public void Despawn()
        {
            BeforeDespawn();
            IsSpawned = false;
            // Destroys the whole GameObject, so a despawned pattern cannot be spawned again.
            Destroy(gameObject);
        }

        protected abstract void BeforeDespawn();

        /// <summary>
        /// Keeps MyTransform set while editing, when Awake has not run.
        /// </summary>
        void OnValidate()
        {
            MyTransform = transform;
        }
    }

}
