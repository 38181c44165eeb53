/*
 * Reuses scene objects instead of destroying them. Objects are filed in queues keyed by their
 * runtime type name followed by an optional key. Spawn takes an idle object from the matching
 * queue or instantiates a new one, and Despawn runs the object's hook and, after a delay, marks it
 * idle and queues it. At startup, inspector lists prewarm copies of prefabs one per frame and hand
 * existing scene objects to the pool. A lazily created singleton gives PoolObject.Despawn its
 * manager.
 */
using System.Collections;
using System.Collections.Generic;
using AlreNor.Services.DevTools;
using UnityEngine;

namespace AlreNor.Services.GameTools.Pooling
{
    public class PoolingManager : MonoBehaviour
    {
        /// <summary>
        /// Parallel to numberNeeded: entry i says how many copies of prefab i to prewarm, so
        /// numberNeeded needs at least as many entries as prefabs.
        /// </summary>
        [SerializeField]
        List<PoolObject> prefabs = null;
        [SerializeField]
        List<int> numberNeeded = null;

        [SerializeField]
        List<PoolObject> existingObjects = null;

        /// <summary>
        /// One queue per composed key, created on the first Despawn for that key, so Spawn just
        /// instantiates until then.
        /// </summary>
        Dictionary<string, Queue<PoolObject>> _queues = new Dictionary<string, Queue<PoolObject>>();

        private static PoolingManager _instance = null;

        public static PoolingManager Instance
        {
            get
            {
                // Without a manager in the scene, one is created on demand and kept across scene
                // loads.
                if (_instance == null)
                {
                    _instance = new GameObject("Pooling").AddComponent<PoolingManager>();
                    DontDestroyOnLoad(_instance.gameObject);
                }
                
                return _instance;
            }
        }

        void Awake()
        {
            // Set first so that the Despawn calls below reach this manager rather than a freshly
            // created one.
            _instance = this;
            if (prefabs != null)
            {
                for (int i = 0; i < prefabs.Count; i++)
                {
                    if (prefabs[i] == null)
                        continue;
                    LoadMultiple(prefabs[i], numberNeeded[i]);
                }
            }

            if (existingObjects != null)
            {
                foreach (var item in existingObjects)
                {
                    if (item == null)
                        continue;
                    item.Despawn();
                }
            }
        }

        public void LoadMultiple(PoolObject poolObject, int number)
        {
            StartCoroutine(_LoadMultiple(poolObject, number));
        }

        IEnumerator _LoadMultiple(PoolObject poolObject, int number)
        {
            for (int i = 0; i < number; i++)
            {
                // forceNew makes a fresh instance even if idle ones exist, and despawning it at
                // once files it under the empty key.
                Spawn(poolObject, string.Empty, true).Despawn();
                // Spreads instantiation over frames, one copy per frame.
                yield return new WaitForEndOfFrame();
            }
        }

        public T Spawn<T>() where T : PoolObject
        {
            return Spawn<T>(Vector3.zero, Quaternion.identity, transform);
        }

        public T Spawn<T>(Vector3 position) where T : PoolObject
        {
            return Spawn<T>(position, Quaternion.identity, transform);
        }

        public T Spawn<T>(Vector3 position, Quaternion rotation) where T : PoolObject
        {
            return Spawn<T>(position, rotation, transform);
        }

        public T Spawn<T>(Vector3 position, Quaternion rotation, Transform parent) where T : PoolObject
        {
            var type = typeof(T);
            // Takes the first prefab whose type is T or derives from it, so list order decides
            // between subclasses.
            foreach (var poolObject in prefabs)
            {
                if(poolObject != null && type.IsAssignableFrom(poolObject.GetType()))
                {
                    return Spawn<T>( poolObject as T, position, rotation, parent);
                }
            }

            Debug.LogError("This type was not specified in the editor. You should use Spawn<T>(T Object) function.");

            return null;
        }

        public T Spawn<T>(T Object, string key = "", bool forceNew = false) where T : PoolObject
        {
            return Spawn(Object, Vector3.zero, Quaternion.identity, transform, key, forceNew);
        }

        public T Spawn<T>(T Object, Vector3 position, string key = "", bool forceNew = false) where T : PoolObject
        {
            return Spawn(Object, position, Quaternion.identity, transform, key, forceNew);
        }

        public T Spawn<T>(T Object, Vector3 position, Quaternion rotation, string key = "", bool forceNew = false) where T : PoolObject
        {
            return Spawn(Object, position, rotation, transform, key, forceNew);
        }

        public T Spawn<T>(T Object, Vector3 position, Quaternion rotation, Transform parent, string key = "", bool forceNew = false) where T : PoolObject
        {
            Queue<PoolObject> pool = null;

            // Uses the same key form as Despawn, e.g. a Bullet prefab with key "big" maps to
            // Bullet's full type name followed by big.
            string composedKey = Object.GetType() + key;

            if (!forceNew && _queues.TryGetValue(composedKey, out pool) && pool.Count > 0)
            {
                T res = null;
                lock (pool)
                {
                    // Discards entries still flagged as spawned until it reaches an idle one or
                    // empties the queue; discarded entries leave the queue.
                    while (pool.Count > 0 && (res == null || res.IsSpawned))
                        res = pool.Dequeue() as T;
                }
                if (res != null && !res.IsSpawned)
                {
                    // Unparenting before setting the world position and rotation, then reparenting
                    // with SetParent's default of keeping world position, preserves the given pose
                    // under the new parent.
                    res.transform.SetParent(null);
                    res.transform.position = position;
                    res.transform.rotation = rotation;
                    res.transform.SetParent(parent);
                    res.IsSpawned = true;
                    res.AfterSpawn();
                    return res;
                }
            }

            // New objects get key so that their Despawn returns them to the same queue. AfterSpawn
            // runs here before IsSpawned is set, the reverse of the reuse path.
            var newObject = Instantiate(Object, position, rotation, parent);
            newObject.AfterSpawn();
            newObject.TypeKey = key;
            newObject.IsSpawned = true;
            return newObject;
        }

        public void Despawn(PoolObject Object)
        {
            if (Object == null)
                return;

            string composedKey = Object.GetType().ToString() + Object.TypeKey;

            Queue<PoolObject> pool = null;

            if (!_queues.TryGetValue(composedKey, out pool))
            {
                pool = new Queue<PoolObject>();
                _queues.Add(composedKey, pool);
            }

            // The hook runs at once, but the object becomes idle and queued only when the delayed
            // action runs; until then Spawn cannot hand it out.
            Object.BeforeDespawn();

            Sequence
                .Create()
                .AddFrameDelay(1)
                .AddAction(() => {
                    Object.IsSpawned = false;
                    pool.Enqueue(Object);
                })
                .Run();
        }
    }
}
