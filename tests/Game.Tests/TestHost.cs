using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using RSG;
using Server;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the game and the SDK as the engine would: a fresh device, the backend stand-in in process,
/// and frames stepped through StandIn.
/// </summary>
public static class TestHost
{
    /// <summary>
    /// Every console line since the last Fresh; the writer and all readers lock on the list itself.
    /// </summary>
    public static readonly List<string> Logs = new List<string>();

    private static BackendServer _server;
    private static string _persistentDataPath;
    /// <summary>
    /// For each static field, its initial value and, for lists and dictionaries, a copy of their
    /// initial items; dictionary items are kept as DictionaryEntry.
    /// </summary>
    private static List<(FieldInfo field, object value, object[] items)> _statics;
    /// <summary>
    /// Objects in readonly static fields whose constructor Restart runs again on the same instance.
    /// </summary>
    private static List<object> _readonlyObjects;

    /// <summary>A new install: empty device storage, settings copied afresh.</summary>
    public static void Fresh()
    {
        _persistentDataPath = NewFolder("PersistentData");
        Restart();
        // Logs is cleared after Restart, so lines written while setting up are dropped too.
        Logs.Clear();
    }

    /// <summary>An app restart: the device's files stay, memory is lost.</summary>
    public static void Restart()
    {
        Setup();
        StandIn.Reset();
        foreach (var (field, value, items) in _statics)
        {
            // Readonly fields cannot be reassigned, so for them only the collection contents below
            // are reset.
            if (!field.IsInitOnly)
                field.SetValue(null, value);
            if (items == null)
                continue;
            var collection = field.GetValue(null);
            // The collection is emptied through its own parameterless Clear, then refilled from
            // the snapshot: list items through IList and entries through IDictionary.
            collection.GetType().GetMethod("Clear", Type.EmptyTypes).Invoke(collection, null);
            foreach (var item in items)
                (collection as IList)?.Add(item);
            if (collection is IDictionary dictionary)
                foreach (DictionaryEntry entry in items)
                    dictionary.Add(entry.Key, entry.Value);
        }

        // StreamingAssets is copied into a new folder on every launch, so a test that deletes or
        // writes a file there affects only the current launch. The device folder is reused.
        var streamingAssets = NewFolder("StreamingAssets");
        foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "StreamingAssets"), "*", SearchOption.AllDirectories))
        {
            var target = Path.Combine(streamingAssets, Path.GetRelativePath(Path.Combine(AppContext.BaseDirectory, "StreamingAssets"), file));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target);
        }

        StandIn.StreamingAssetsPath = streamingAssets;
        StandIn.PersistentDataPath = _persistentDataPath;

        // Read-only singletons (such as the member session) are built again from the device.
        foreach (var instance in _readonlyObjects)
            instance.GetType().GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null).Invoke(instance, null);
    }

    /// <summary>Steps frames of 1/60 s until the condition holds or the wall-clock time runs out.</summary>
    public static bool Run(Func<bool> until, float seconds = 10)
    {
        // The limit is wall-clock time, not stepped game time: each pass steps one 1/60 s frame
        // and sleeps 1 ms.
        var end = DateTime.UtcNow.AddSeconds(seconds);
        while (!until() && DateTime.UtcNow < end)
        {
            StandIn.Step(1f / 60);
            Thread.Sleep(1);
        }

        // The condition is checked once more, so a result that arrives at the deadline still
        // counts.
        return until();
    }

    public static T Await<T>(IPromise<T> promise)
    {
        T value = default;
        Exception error = null;
        var settled = false;
        // Both callbacks only set flags, and frames are stepped until one fires. A promise still
        // unsettled after 10 s throws TimeoutException, and a rejection is rethrown to the caller.
        promise.Then(v => { value = v; settled = true; }).Catch(e => { error = e; settled = true; });
        if (!Run(() => settled))
            throw new TimeoutException("The promise did not settle.");
        if (error != null)
            throw error;
        return value;
    }

    public static void Await(IPromise promise)
    {
        Exception error = null;
        var settled = false;
        promise.Then(() => settled = true).Catch(e => { error = e; settled = true; });
        if (!Run(() => settled))
            throw new TimeoutException("The promise did not settle.");
        if (error != null)
            throw error;
    }

    /// <summary>The action tokens the backend stand-in in process recorded for a player.</summary>
    public static List<string> RecordedActionTokens(string playerId)
    {
        // Reads the server's private _state by reflection and locks it while reading; a missing
        // player or token map gives an empty list.
        var state = (System.Text.Json.Nodes.JsonObject)typeof(BackendServer).GetField("_state", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(_server);
        lock (state)
            return (state["players"]?[playerId]?["action_tokens"] as System.Text.Json.Nodes.JsonObject)?.Select(entry => entry.Key).ToList() ?? new List<string>();
    }

    private static void Setup()
    {
        // Runs once per test process; later calls reuse the snapshots and the running server.
        if (_statics != null)
            return;

        // Console output is routed through LogWriter, where Debug.Log lines end up.
        Console.SetOut(new LogWriter(Console.Out));
        _server = new BackendServer();
        try
        {
            _server.Start();
        }
        catch (System.Net.HttpListenerException)
        {
            // A backend stand-in started by hand already serves the port.
        }

        // The static state every type starts with, restored on each restart.
        _statics = new List<(FieldInfo, object, object[])>();
        _readonlyObjects = new List<object>();
        var assemblies = new[] { typeof(AlreNor.SDK).Assembly, typeof(StandIn).Assembly };
        // Open generic types are skipped because their static fields cannot be read. Class
        // constructors run first, so each snapshot holds the initialized value.
        foreach (var type in assemblies.SelectMany(a => a.GetTypes()).Where(t => !t.ContainsGenericParameters))
        {
            RuntimeHelpers.RunClassConstructor(type.TypeHandle);
            foreach (var field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (field.IsLiteral)
                    continue;
                var value = field.GetValue(null);
                // Readonly fields that are not collections are never restored by value. Those
                // holding a reference object from the SDK assembly that has a parameterless
                // constructor are rebuilt in place on each restart.
                if (field.IsInitOnly && !IsCollection(field.FieldType))
                {
                    if (value != null && value.GetType().Assembly == assemblies[0] && !value.GetType().IsValueType
                        && value.GetType().GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                        _readonlyObjects.Add(value);
                    continue;
                }
                object[] items = null;
                // Arrays are kept by reference only, with no copy of their items.
                if (value is IList list && !(value is Array))
                    items = list.Cast<object>().ToArray();
                else if (value is IDictionary dictionary)
                {
                    var entries = new List<object>();
                    foreach (DictionaryEntry entry in dictionary)
                        entries.Add(entry);
                    items = entries.ToArray();
                }
                _statics.Add((field, value, items));
            }
        }
    }

    private static bool IsCollection(Type type)
    {
        // Arrays are excluded, so a readonly array field is handled like any other readonly field.
        return !type.IsArray && (typeof(IList).IsAssignableFrom(type) || typeof(IDictionary).IsAssignableFrom(type));
    }

    private static string NewFolder(string name)
    {
        // Each folder sits under a new GUID in the temp directory, so no run sees another run's
        // files.
        var path = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"), name);
        Directory.CreateDirectory(path);
        return path;
    }

    /// <summary>Keeps every console line (Debug.Log writes there) and passes it on.</summary>
    private class LogWriter : TextWriter
    {
        private readonly TextWriter _inner;

        public LogWriter(TextWriter inner)
        {
            _inner = inner;
        }

        public override Encoding Encoding => _inner.Encoding;

        /// <summary>
        /// Only WriteLine(string) is captured. The line is stored under the Logs lock and then
        /// passed to the real console.
        /// </summary>
        public override void WriteLine(string value)
        {
            lock (Logs)
                Logs.Add(value);
            _inner.WriteLine(value);
        }
    }
}
