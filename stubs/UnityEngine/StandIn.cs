// Host controls of the UnityEngine stand-in (not Unity API): the example and the tests drive frames, input and scenes here.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class StandIn
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();
        internal static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        private static readonly Queue<KeyValuePair<bool, Vector3>> MouseChanges = new Queue<KeyValuePair<bool, Vector3>>();
        internal static bool pointerOverUI;

        /// <summary>What Application.streamingAssetsPath answers (default: "StreamingAssets" beside the running assembly).</summary>
        public static string StreamingAssetsPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

        /// <summary>What Application.persistentDataPath answers (default: "PersistentData" beside the running assembly).</summary>
        public static string PersistentDataPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "PersistentData");

        /// <summary>What Application.version answers.</summary>
        public static string Version { get; set; } = "1.0.0";

        /// <summary>One frame: time, Start, Update, coroutines, LateUpdate, end-of-frame coroutines, then the destroys due.</summary>
        public static void Step(float deltaTime)
        {
            Time.frameCount++;
            Time.unscaledTime += deltaTime;
            // deltaTime is not capped by Time.maximumDeltaTime as it is in Unity.
            Time.deltaTime = deltaTime * Time.timeScale;
            Time.time += Time.deltaTime;

            bool wasHeld = Input.held;
            if (MouseChanges.Count > 0)
            {
                KeyValuePair<bool, Vector3> change = MouseChanges.Dequeue();
                Input.held = change.Key;
                Input.mousePosition = change.Value;
            }
            Input.down = Input.held && !wasHeld;
            Input.up = !Input.held && wasHeld;

            var components = new List<Component>();
            foreach (GameObject go in objects.ToArray())
            {
                components.AddRange(go.components);
            }
            foreach (Component c in components)
            {
                if (!c.started && c.ActiveAndEnabled)
                {
                    c.started = true;
                    c.Message("Start");
                }
            }
            SendToStarted(components, "Update");
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                if (coroutine.Ready()) coroutine.Resume();
            }
            SendToStarted(components, "LateUpdate");
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                if (coroutine.WaitsForEndOfFrame) coroutine.Resume();
            }
            coroutines.RemoveAll(c => c.Done);

            List<KeyValuePair<Object, float>> due = pendingDestroys.FindAll(d => d.Value <= Time.time);
            pendingDestroys.RemoveAll(d => d.Value <= Time.time);
            foreach (KeyValuePair<Object, float> d in due)
            {
                DestroyNow(d.Key);
            }
        }

        /// <summary>Queues a button change (and pointer position); each Step applies one, so GetMouseButtonDown/Up(0) hold in the frame after it.</summary>
        public static void SetMouseButton(bool down, Vector3 position)
        {
            MouseChanges.Enqueue(new KeyValuePair<bool, Vector3>(down, position));
        }

        /// <summary>What EventSystem.current.IsPointerOverGameObject() answers.</summary>
        public static void SetPointerOverUI(bool over)
        {
            pointerOverUI = over;
        }

        /// <summary>Registers a scene: SceneManager.LoadScene(name) destroys the loaded objects (not DontDestroyOnLoad ones) and runs build.</summary>
        public static void AddScene(string name, Action build)
        {
            scenes[name] = build;
        }

        /// <summary>Destroys every object; resets time, input, pointer-over-UI and scenes.</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (ReferenceEquals(go.transform.parent, null)) DestroyNow(go);
            }
            objects.Clear();
            coroutines.Clear();
            pendingDestroys.Clear();
            scenes.Clear();
            MouseChanges.Clear();
            Time.time = Time.deltaTime = Time.unscaledTime = 0f;
            Time.frameCount = 0;
            Time.timeScale = 1f;
            Input.held = Input.down = Input.up = false;
            Input.mousePosition = Vector3.zero;
            pointerOverUI = false;
        }

        private static void SendToStarted(List<Component> components, string message)
        {
            foreach (Component c in components)
            {
                if (c.started && c.ActiveAndEnabled) c.Message(message);
            }
        }

        internal static void StopCoroutines(Component owner)
        {
            foreach (Coroutine c in coroutines)
            {
                if (ReferenceEquals(c.owner, owner)) c.Stop();
            }
        }

        /// <summary>Destroys at once: OnDisable for what was active and enabled, OnDestroy for what had awoken.</summary>
        internal static void DestroyNow(Object obj)
        {
            if (Object.IsNull(obj)) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) go.Activate(false);
                DestroyHierarchy(go);
                Transform parent = go.transform.parent;
                if (!ReferenceEquals(parent, null)) parent.children.Remove(go.transform);
            }
            else if (obj is Component c && !(c is Transform))
            {
                if (c.ActiveAndEnabled && c.awoken) c.Message("OnDisable");
                StopCoroutines(c);
                if (c.awoken) c.Message("OnDestroy");
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            }
            else if (!(obj is Component))
            {
                obj.destroyed = true;
            }
        }

        private static void DestroyHierarchy(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (c.awoken) c.Message("OnDestroy");
                c.destroyed = true;
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                DestroyHierarchy(child.gameObject);
            }
            go.destroyed = true;
            objects.Remove(go);
        }

        /// <summary>SceneManager.LoadScene: destroys the loaded objects (not DontDestroyOnLoad ones), then builds the scene.</summary>
        internal static void LoadScene(string name)
        {
            if (!scenes.TryGetValue(name, out Action build))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded: it was not added with StandIn.AddScene.");
                return;
            }
            // The scene is swapped within this call, unlike Unity's SceneManager.LoadScene, which
            // completes in the next frame.
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.destroyed && ReferenceEquals(go.transform.parent, null) && !go.dontDestroyOnLoad) DestroyNow(go);
            }
            build();
        }
    }
}
