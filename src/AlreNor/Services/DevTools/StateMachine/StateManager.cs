/*
 * Drives a simple navigation state machine. States are registered under string keys and one of
 * them is active at a time. A history stack records the path taken so SetToPreviousState can go
 * back. A key-value store lets states pass data to each other. OnDraw forwards to the active
 * state, and Initialize runs each time a state becomes active.
 */
using System;
using System.Collections.Generic;
using AlreNor.Tools.Extensions;
using UnityEngine;

namespace AlreNor.Services.DevTools.StateMachine
{
    public class StateManager
    {
        #region public

        public StateManager()
        {
            _states = new Dictionary<String, State>();
            _statesStack = new List<State>();
            _sharedData = new Dictionary<String, object>();
        }

        /// <summary>
        /// Going back needs at least two entries: the current state and the one before it.
        /// </summary>
        public bool CanGoBack
        {
            get { return _statesStack.Count > 1; }
        }

        public bool IsInitialized
        {
            get { return _activeState != null; }
        }

        public void OnDraw()
        {
            if (_activeState == null) return;

            _activeState.OnDraw();
        }

        /// <summary>
        /// Registering the same key twice throws, because Dictionary.Add rejects duplicate keys.
        /// </summary>
        public void RegisterState(String key, State newState)
        {
            _states.Add(key, newState);
        }

        public bool SetState(String stateKey, bool clearStack = false)
        {
            if (!_states.ContainsKey(stateKey))
                throw (new Exception("State " + stateKey + " not found"));

            return SetState(_states[stateKey], clearStack);
        }

        /// <summary>
        /// Selecting the already active state returns false and leaves the stack unchanged without
        /// calling Initialize. Otherwise the state is pushed, after the stack is emptied if
        /// clearStack is set.
        /// </summary>
        public bool SetState(State newState, bool clearStack = false)
        {
            if (_activeState == newState)
                return false;

            _activeState = newState;

            if (clearStack) _statesStack.Clear();
            _statesStack.Add(newState);

            newState.Initialize();

            return true;
        }

        /// <summary>
        /// With stack [A, B, C] and C active, B is taken, C and B are removed to leave [A], and
        /// SetState pushes B back to give [A, B]. B.Initialize runs again.
        /// </summary>
        public bool SetToPreviousState()
        {
            if (!CanGoBack)
                return false;

            State previousState = _statesStack[_statesStack.Count - 2];
            _statesStack.RemoveAt(_statesStack.Count - 1);
            _statesStack.RemoveAt(_statesStack.Count - 1);
            SetState(previousState);

            return true;
        }

        /// <summary>
        /// An unregistered key throws KeyNotFoundException from the dictionary indexer rather than
        /// returning false.
        /// </summary>
        public bool IsState(String state)
        {
            return _activeState == _states[state];
        }

        public void StoreData(String key, object data)
        {
            _sharedData[key] = data;
        }

        public void RemoveData(String key)
        {
            _sharedData.Remove(key);
        }

        /// <summary>
        /// A missing key and a key stored with a null value both return null.
        /// </summary>
        public object GetData(String key)
        {
            if (!_sharedData.ContainsKey(key))
                return null;

            return _sharedData[key];
        }

        /// <summary>
        /// The keys are also written to the Unity log on one line.
        /// </summary>
        public string[] GetDataKeys()
        {
            List<string> res = new List<string>();
            string dataKeys = "DataKeys : ";
            foreach (var key in _sharedData.Keys)
            {
                dataKeys += " " + key;
                res.Add(key);
            }

            Debug.Log(dataKeys);
            return res.ToArray();
        }

        #endregion

        #region private

        private State _activeState;
        private readonly Dictionary<String, State> _states;
        private readonly List<State> _statesStack;
        private readonly Dictionary<String, object> _sharedData;

        #endregion
    }
}
