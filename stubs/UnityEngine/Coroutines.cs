// Stand-in for UnityEngine's coroutines and yield instructions (run by StandIn.Step).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>What UnityWebRequest.SendWebRequest returns: a coroutine yielding it waits until the call is done.</summary>
    public class AsyncOperation : YieldInstruction
    {
        internal Task task;
    }

    /// <summary>A coroutine yielding one waits while keepWaiting is true.</summary>
    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        private object _waitFor;
        private int _yieldFrame;
        private float _resumeTime;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            _stack.Push(routine);
        }

        internal bool Done
        {
            get { return _stack.Count == 0; }
        }

        internal bool WaitsForEndOfFrame
        {
            get { return !Done && _waitFor is WaitForEndOfFrame; }
        }

        internal void Stop()
        {
            _stack.Clear();
        }

        /// <summary>Whether the value yielded last lets the coroutine go on in this frame's coroutine phase.</summary>
        internal bool Ready()
        {
            if (Done || _waitFor is WaitForEndOfFrame || Time.frameCount <= _yieldFrame) return false;
            if (_waitFor is WaitForSeconds) return Time.time >= _resumeTime;
            if (_waitFor is AsyncOperation operation) return operation.task.IsCompleted;
            if (_waitFor is CustomYieldInstruction instruction) return !instruction.keepWaiting;
            return true;
        }

        /// <summary>Runs the routine to its next yield (a nested IEnumerator runs at once until it ends).</summary>
        internal void Resume()
        {
            while (_stack.Count > 0)
            {
                IEnumerator top = _stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    _stack.Clear();
                    return;
                }
                if (_stack.Count == 0) return;
                if (!moved)
                {
                    _stack.Pop();
                    continue;
                }
                if (top.Current is IEnumerator nested)
                {
                    _stack.Push(nested);
                    continue;
                }
                _waitFor = top.Current;
                _yieldFrame = Time.frameCount;
                if (_waitFor is WaitForSeconds wait) _resumeTime = Time.time + wait.seconds;
                return;
            }
        }
    }
}
