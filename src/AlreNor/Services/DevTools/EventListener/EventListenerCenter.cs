using System.Collections.Generic;

namespace AlreNor.Services.DevTools.EventListener
{
    /// <summary>
    /// Named pools of notifications; dropping a pool ends its subscriptions.
    /// </summary>
    public static class EventListenerCenter
    {
        private static Dictionary<string, ListenerPool> _pools = new Dictionary<string, ListenerPool>();

        public static ListenerPool Default => GetPool("default");

        /// <summary>
        /// Gets the pool, made on first use.
        /// </summary>
        public static ListenerPool GetPool(string name)
        {
            if (!_pools.TryGetValue(name, out ListenerPool pool))
            {
                pool = new ListenerPool();
                _pools.Add(name, pool);
            }
            return pool;
        }

        /// <summary>
        /// Disposes the pool's subscriptions; the next GetPool makes a fresh pool.
        /// </summary>
        public static void DestroyPool(string name)
        {
            if (_pools.TryGetValue(name, out ListenerPool pool))
            {
                pool.Dispose();
                _pools.Remove(name);
            }
        }
    }
}
