/*
 * Base for pooled components: the pool manager sets IsSpawned and TypeKey, and Despawn hands the
 * object back to the shared manager, which files it by type plus key.
 */
using UnityEngine;

namespace AlreNor.Services.GameTools.Pooling
{
    public abstract class PoolObject : MonoBehaviour
    {
        public abstract void AfterSpawn();
        public abstract void BeforeDespawn();

        public bool IsSpawned { get; internal set; }
        internal string TypeKey;

        public void Despawn()
        {
            PoolingManager.Instance.Despawn(this);
        }
    }
}
