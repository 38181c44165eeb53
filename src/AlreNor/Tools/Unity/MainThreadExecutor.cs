using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

namespace AlreNor.Tools.Unity
{
    /// <summary>
    /// Runs coroutines and actions on the main thread, through a hidden object made on first use
    /// and kept across scene loads.
    /// </summary>
    public static class MainThreadExecutor
    {
        private static ExecutorHost _host;
        private static int _mainThreadId;
        private static ConcurrentQueue<Action> _actions;

        /// <summary>
        /// True on the thread that made the host, and before any host exists.
        /// </summary>
        private static bool IsMainThread => _host == null || Thread.CurrentThread.ManagedThreadId == _mainThreadId;

        /// <summary>
        /// Starts the coroutine at once on the main thread; from another thread, in the next Update.
        /// </summary>
        public static void ExecuteCoroutine(IEnumerator routine)
        {
            if (IsMainThread)
                Host.StartCoroutine(routine);
            else
                ExecuteInUpdate(() => Host.StartCoroutine(routine));
        }

        /// <summary>
        /// Queues the action for the host's next Update.
        /// </summary>
        public static void ExecuteInUpdate(Action action)
        {
            _ = Host;
            Actions.Enqueue(action);
        }

        /// <summary>
        /// Runs the action now on the main thread, else queues it.
        /// </summary>
        internal static void Run(Action action)
        {
            if (IsMainThread)
                action();
            else
                ExecuteInUpdate(action);
        }

        private static ConcurrentQueue<Action> Actions => _actions ?? (_actions = new ConcurrentQueue<Action>());

        private static ExecutorHost Host
        {
            get
            {
                if (_host == null)
                {
                    _host = new GameObject("MainThreadExecutor").AddComponent<ExecutorHost>();
                    UnityEngine.Object.DontDestroyOnLoad(_host.gameObject);
                    _mainThreadId = Thread.CurrentThread.ManagedThreadId;
                }
                return _host;
            }
        }

        private class ExecutorHost : MonoBehaviour
        {
            private void Update()
            {
                // Only the actions queued before this Update run now; those they queue wait a frame.
                for (int count = Actions.Count; count > 0 && Actions.TryDequeue(out Action action); count--)
                    action();
            }
        }
    }
}
