/*
 * Checks the shared services one fact at a time: version patches, media download and caching,
 * symbols, states, streaming-asset files, web requests against a local backend, pattern spawning,
 * pooling, the data cache, the data loader, sequences and event listeners. Each fact starts from
 * TestHost.Fresh. TestHost.Restart stands for a relaunch, so the facts can check what persists
 * between launches. StandIn.Step advances time by one frame, so work that waits for the next frame
 * can take effect before the next assertion. The spawner fact builds its configuration objects by
 * type and field name through New, Set and ListOf, which can reach non-public members.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.DevTools.EventListener;
using AlreNor.Services.DevTools.Request;
using AlreNor.Services.DevTools.StateMachine;
using AlreNor.Services.GameTools.PatternSpawner;
using AlreNor.Services.GameTools.Pooling;
using AlreNor.Tools.NET;
using AlreNor.Tools.Unity;
using UnityEngine;
using Xunit;

public class CoreTests
{
    /// <summary>
    /// Base64 image bytes shared by the media and web-request facts: S6 writes them to a file, and
    /// S10 loads them into a texture.
    /// </summary>
    private const string Png = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==";
    /// <summary>
    /// One step at 60 frames a second; passing it to StandIn.Step advances exactly one frame.
    /// </summary>
    private const float Frame = 1f / 60;

    [Fact]
    public void S5_PatchingApplier_RunsNewerPatchesOnce()
    {
        // Patches are registered out of order, so the expected run order shows that Apply sorts
        // them itself.
        TestHost.Fresh();
        var ran = new List<string>();
        foreach (string version in new[] { "0.10.0", "0.8.0", "0.9.5" })
            PatchingApplier.RegisterPatch(version, () => ran.Add(version));
        // Only patches newer than 0.9.0 run, in ascending order: 0.9.5 before 0.10.0. The versions
        // are compared part by part as numbers, because as plain strings "0.10.0" would sort below
        // "0.9.5".
        PatchingApplier.Apply("0.9.0");
        // An older saved version runs nothing more, so each registered patch runs at most once.
        PatchingApplier.Apply("0.1.0");
        Assert.Equal(new[] { "0.9.5", "0.10.0" }, ran);

        // A newer version's launch runs only what is newer than the saved 1.0.0.
        TestHost.Restart();
        // Sets the running app version, which Apply uses when it is called with no argument.
        StandIn.Version = "1.1.0";
        foreach (string version in new[] { "1.0.0", "1.1.0" })
            PatchingApplier.RegisterPatch(version, () => ran.Add(version));
        // The 1.0.0 patch equals the saved version and is skipped; only the strictly newer 1.1.0
        // runs.
        PatchingApplier.Apply();
        Assert.Equal(new[] { "0.9.5", "0.10.0", "1.1.0" }, ran);

        // A first install saves its version too, so the upgrade after it runs what is newer.
        TestHost.Fresh();
        // The first install registers no patches here; the call only has to record the installed
        // version.
        PatchingApplier.Apply();
        TestHost.Restart();
        StandIn.Version = "1.2.0";
        PatchingApplier.RegisterPatch("1.1.0", () => ran.Add("upgrade"));
        PatchingApplier.Apply();
        // The list still holds the entries from the earlier sections, so only its last entry shows
        // the upgrade. That entry can only appear if the version saved at the first install is
        // below 1.1.0.
        Assert.Equal("upgrade", ran[ran.Count - 1]);
    }

    [Fact]
    public void S6_Media_DownloadsCachesAndRemoves()
    {
        TestHost.Fresh();
        string png = Path.Combine(UnityEngine.Application.persistentDataPath, "img.png");
        File.WriteAllBytes(png, Convert.FromBase64String(Png));
        string url = "file://" + png;
        // The disk copy is named after the full source path, with .png swapped for .json, under
        // the medias folder of the streaming assets.
        string diskCopy = UnityEngine.Application.streamingAssetsPath + "/medias/" + png.Replace(".png", ".json");

        // A failed download does not hold up the queue.
        var failed = Media.GetSprite(url.Replace("img", "missing"));
        // Awaited before the failing request is checked, so a rejected download must not block
        // later ones.
        Sprite first = TestHost.Await(Media.GetSprite(url + "?v=1"));
        Assert.ThrowsAny<Exception>(() => TestHost.Await(failed));
        Assert.Equal(1, first.texture.width);
        Assert.True(File.Exists(diskCopy));
        // GetLocalSprite answers straight from memory for the exact URL, query string included.
        Assert.Same(first, Media.GetLocalSprite(url + "?v=1"));
        Assert.Same(first, TestHost.Await(Media.GetSprite(url + "?v=1")));
        // A different query string is a separate cache entry and yields a new sprite.
        Assert.NotSame(first, TestHost.Await(Media.GetSprite(url + "?v=2")));

        // Called with the URL without its query, this still removes the disk copy, so the disk
        // name does not depend on the query.
        Media.RemoveImage(url);
        Assert.False(File.Exists(diskCopy));
        Assert.Null(Media.GetLocalSprite(url));

        // Two users' pictures at paths without an extension, below a dotted host, are kept apart.
        foreach (string user in new[] { "u1", "u2" })
        {
            // Both users' files share the name "picture" and differ only in their folder, so a
            // cache keyed on the last path segment alone would merge them.
            Directory.CreateDirectory(Path.Combine(UnityEngine.Application.persistentDataPath, "cdn.example", user));
            File.Copy(png, Path.Combine(UnityEngine.Application.persistentDataPath, "cdn.example", user, "picture"));
        }
        Sprite u1 = TestHost.Await(Media.DownloadProfilePicture(url.Replace("img.png", "cdn.example/u1/picture")));
        Assert.NotSame(u1, TestHost.Await(Media.DownloadProfilePicture(url.Replace("img.png", "cdn.example/u2/picture"))));

        File.WriteAllText(png.Replace("img.png", "v1.json"), "{\"a\":1}");
        // The same local-file URL scheme serves JSON, which is parsed on load.
        Assert.Equal(1, TestHost.Await(Media.GetJSONFile(url.Replace("img.png", "v1.json")))["a"].AsInt);
        // GetAssetBundle on that same file is only expected to resolve to something non-null.
        Assert.NotNull(TestHost.Await(Media.GetAssetBundle(url.Replace("img.png", "v1.json"))));
    }

    [Fact]
    public void S7_SymbolsManager_SavesSymbols()
    {
        TestHost.Fresh();
        // Get is asynchronous and is awaited before the manager can be used.
        SymbolsManager symbols = TestHost.Await(SymbolsManager.Get());
        symbols.AddIndependentSymbols(new[] { "A", "B" });
        symbols.RemoveIndependentSymbols(new[] { "A" });
        symbols.SetDependentSymbol("platform", "MOBILE");
        // The file already holds the dependent symbol right after it is set.
        JSONObject file = TestHost.Await(StreamingAssets.GetObject("symbols.json"));
        Assert.Equal("MOBILE", file["dependentSymbols"]["platform"].AsString);

        // One frame passes before the restart, so any save scheduled for the next frame can run
        // first.
        StandIn.Step(Frame);
        TestHost.Restart();
        symbols = TestHost.Await(SymbolsManager.Get());
        Assert.True(symbols.ContainsIndependentSymbol("B"));
        Assert.False(symbols.ContainsIndependentSymbol("A"));
        Assert.Equal("MOBILE", symbols.GetDependentSymbol("platform"));

        // One symbol at a time is saved too.
        symbols.RemoveIndependentSymbol("B");
        StandIn.Step(Frame);
        TestHost.Restart();
        Assert.False(TestHost.Await(SymbolsManager.Get()).ContainsIndependentSymbol("B"));
    }

    /// <summary>
    /// Counts Initialize calls to show that a state is set up again each time it is entered.
    /// </summary>
    private class CountingState : State
    {
        public int Initialized;
        public override void Initialize() => Initialized++;
        public override void OnDraw() { }
    }

    [Fact]
    public void S8_StateManager_SwitchesGoesBackSharesData()
    {
        var manager = new StateManager();
        var menu = new CountingState();
        manager.RegisterState("menu", menu);
        manager.RegisterState("game", new CountingState());
        // SetState returns true when the state changes and false when the named state is already
        // current.
        Assert.True(manager.SetState("menu"));
        Assert.False(manager.SetState("menu"));
        manager.SetState("game");
        // Going back re-enters menu, which raises its Initialize count to 2.
        Assert.True(manager.SetToPreviousState());
        Assert.True(manager.IsState("menu"));
        Assert.Equal(2, menu.Initialized);
        // After the step back, the history has nothing left to go back to.
        Assert.False(manager.CanGoBack);

        manager.StoreData("score", 3);
        manager.StoreData("name", "x");
        Assert.Equal(3, manager.GetData("score"));
        // Keys come back in the order they were stored.
        Assert.Equal(new[] { "score", "name" }, manager.GetDataKeys());
        manager.RemoveData("score");
        // A removed key reads as null rather than throwing.
        Assert.Null(manager.GetData("score"));
    }

    [Fact]
    public void S9_StreamingAssets_ReadWriteRemove()
    {
        TestHost.Fresh();
        // Reads the application file that ships with the streaming assets.
        Assert.Equal("grapple", TestHost.Await(StreamingAssets.GetObject("application.json"))["slug"].AsString);

        // The nested folders do not exist beforehand, so SaveObject must create them.
        StreamingAssets.SaveObject("dir/sub/x.json", new JSONObject { { "a", 1 } });
        Assert.Equal(1, TestHost.Await(StreamingAssets.GetObject("dir/sub/x.json"))["a"].AsInt);

        StreamingAssets.RemoveFile("dir/sub/x.json");
        // Once the file is removed, reading it rejects the promise.
        Assert.ThrowsAny<Exception>(() => TestHost.Await(StreamingAssets.GetFile("dir/sub/x.json")));
    }

    [Fact]
    public void S10_WebRequest_GetAndPostWithFile()
    {
        TestHost.Fresh();
        // A member posts a file as a new application's icon, then gets it back from the backend.
        string admin = "http://127.0.0.1:3000/api/admin/", slug = "s10-" + Guid.NewGuid().ToString("N");
        // The login answer carries the member id and token that App sends on each later call.
        JSONNode member = TestHost.Await(WebRequest.PostRequest(admin + "member/login", new JSONObject { { "mail", "dev@studio.example" }, { "password", "secret" } }))["data"];
        // Builds a fresh body for each request, so the create and update calls do not share one
        // object.
        JSONObject App() => new JSONObject { { "device", "editor" }, { "id", member["id"] }, { "token", member["token"] }, { "slug", slug }, { "orgSlug", "peldelix" } };
        // The test expects a status of 1 for a successful create.
        Assert.Equal(1, TestHost.Await(WebRequest.PostRequest(admin + "application/create", App()))["status"].AsInt);

        var file = new FormFile(Encoding.UTF8.GetBytes("{\"ok\":true}"), "icon.json");
        JSONNode answer = TestHost.Await(WebRequest.PostRequest(admin + "application/update", App(), 10, file));
        // The icon URL returned by the update serves back the uploaded JSON, parsed.
        Assert.True(TestHost.Await(WebRequest.GetRequest(answer["data"]["application"]["icon_url"]))["ok"].AsBool);

        // A texture given without a name goes as a PNG image.
        var texture = new Texture2D(1, 1);
        texture.LoadImage(Convert.FromBase64String(Png));
        // A FormFile built from a texture alone must still give the upload a PNG name.
        answer = TestHost.Await(WebRequest.PostRequest(admin + "application/update", App(), 10, new FormFile(texture)));
        Assert.EndsWith(".png", (string)answer["data"]["application"]["icon_url"]);
    }

    private class TestPattern : PatternController
    {
        protected override void AfterSpawn() { }
        protected override void BeforeDespawn() { }
    }

    /// <summary>
    /// Looks up a type by its short name in the spawner's namespace, in the assembly that holds
    /// PatternController. The true argument allows non-public constructors. A wrong name yields a
    /// null type, and CreateInstance then throws.
    /// </summary>
    private static object New(string type, params (string, object)[] fields)
    {
        object item = Activator.CreateInstance(typeof(PatternController).Assembly.GetType("AlreNor.Services.GameTools.PatternSpawner." + type), true);
        foreach ((string name, object value) in fields)
            Set(item, name, value);
        return item;
    }

    private static void Set(object target, string field, object value)
    {
        // Reaches public and non-public instance fields. A missing field name gives null here, and
        // SetValue then fails.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
    }

    private static IList ListOf(params object[] items)
    {
        // The list's element type comes from the runtime type of the first item, so the list
        // matches the field it is assigned to. It needs at least one item, and every item must
        // share that type.
        var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(items[0].GetType()));
        foreach (object item in items)
            list.Add(item);
        return list;
    }

    [Fact]
    public void S14_PatternSpawner_ChainsLevelAndSpawnsByScore()
    {
        TestHost.Fresh();
        // The prefab's EndObject sits 10 units to the right, which marks where the next pattern in
        // a chain begins.
        var prefab = new GameObject("Pattern").AddComponent<TestPattern>();
        prefab.EndObject = new GameObject("End").transform;
        prefab.EndObject.SetParent(prefab.transform);
        prefab.EndObject.localPosition = new Vector3(10, 0, 0);
        var picker = new DifficultyPicker();
        var patterns = new List<PatternController> { prefab };
        // The picker's level holds the same patterns list that is extended at 247, so the later
        // pattern is visible to it without any extra setup.
        Set(picker, "Difficulties", ListOf(New("PatternControllerLevelList", ("Tag", 1), ("Patterns", patterns))));
        Set(picker, "DebugPattern", New("DebugPatternSelection"));
        var stage = new StageLaw();
        // Two selections of difficulty 1 make the level spawn two patterns.
        IList selections = ListOf(New("PatternSelection", ("Difficulty", 1)), New("PatternSelection", ("Difficulty", 1)));
        Set(stage, "LevelDefinitions", ListOf(New("LevelDefinition", ("ToStage", 9), ("Patterns", selections))));
        Set(stage, "DebugLevel", New("DebugLevel"));
        var score = new ScoreLaw();
        // Difficulty 2 has no patterns, and its weight 0 must never pick it.
        IList weights = ListOf(New("ProbabiltyDefinition", ("Difficulty", 2), ("Weight", 0)), New("ProbabiltyDefinition", ("Difficulty", 1), ("Weight", 1)));
        // A score of 5 falls below MaxValue 100, so this table applies to every spawn below.
        Set(score, "DifficultyLevels", ListOf(New("ProbabilitiesDefinition", ("MaxValue", 100f), ("Probabilities", weights))));
        Set(score, "DebugProbability", New("DebugProbability"));
        var spawner = new GameObject("Spawner").AddComponent<PatternSpawnerManager>();
        Set(spawner, "DifficultyPicker", picker);
        Set(spawner, "secondLaw", stage);
        Set(spawner, "firstLaw", score);
        Set(spawner, "selectedLaw", LAW_TYPE.LEVEL);

        // Spawns the level under the LEVEL law set just above.
        Assert.True(TestHost.Await(spawner.SpawnLevel(0)));
        Assert.Equal(2, spawner.SpawnedPatterns.Count);
        // The second pattern starts at the first one's EndObject: the first sits at the origin, so
        // the second sits at (10, 0, 0).
        Assert.Equal(new Vector3(10, 0, 0), spawner.SpawnedPatterns[1].transform.position);

        spawner.Reset();
        Assert.Empty(spawner.SpawnedPatterns);
        // Switches to the score-driven law, where difficulty comes from the weights keyed by
        // score.
        Set(spawner, "selectedLaw", LAW_TYPE.RANDOM_PROBA);
        // Each pattern enters where the last one leaves: nothing entering only Low follows one leaving only High.
        prefab.exitPositions = HeightPosition.High;
        var low = new GameObject("Low").AddComponent<TestPattern>();
        low.entryPositions = low.exitPositions = HeightPosition.Low;
        patterns.Add(low);
        for (int i = 0; i < 20; i++)
            TestHost.Await(spawner.SpawnPattern(new Dictionary<string, object> { { "score", 5f } }));
        Assert.Equal(Vector3.zero, spawner.SpawnedPatterns[0].transform.position);
        Assert.Equal(20, spawner.SpawnedPatterns.Count);
        for (int i = 1; i < 20; i++)
            Assert.False(spawner.SpawnedPatterns[i - 1].exitPositions == HeightPosition.High && spawner.SpawnedPatterns[i].entryPositions == HeightPosition.Low);
    }

    /// <summary>
    /// A minimal pooled type whose spawn and despawn hooks do nothing.
    /// </summary>
    private class Coin : PoolObject
    {
        public override void AfterSpawn() { }
        public override void BeforeDespawn() { }
    }

    /// <summary>
    /// A subclass used to show that the pool keys on the exact type as well as the key string.
    /// </summary>
    private class Gem : Coin { }

    [Fact]
    public void S15_PoolingManager_ReusesByTypeAndKey()
    {
        TestHost.Fresh();
        var prefab = new GameObject("Coin").AddComponent<Coin>();
        Coin first = PoolingManager.Instance.Spawn(prefab, "gold");
        first.Despawn();
        // A despawned object is not handed out again in the same frame.
        Assert.NotSame(first, PoolingManager.Instance.Spawn(prefab, "gold"));

        StandIn.Step(Frame);
        // After a frame, a different key still gets a new object.
        Assert.NotSame(first, PoolingManager.Instance.Spawn(prefab, "silver"));
        // A different type with the same key also gets a new object.
        Assert.NotSame(first, PoolingManager.Instance.Spawn(new GameObject("Gem").AddComponent<Gem>(), "gold"));
        // Only the same type and key reuse the object despawned earlier.
        Assert.Same(first, PoolingManager.Instance.Spawn(prefab, "gold"));

        // Despawned twice, it is handed out once; the second spawn gets a new object.
        first.Despawn();
        first.Despawn();
        // The frame lets the despawn take effect before the next spawns.
        StandIn.Step(Frame);
        Assert.Same(first, PoolingManager.Instance.Spawn(prefab, "gold"));
        Assert.NotSame(first, PoolingManager.Instance.Spawn(prefab, "gold"));
    }

    [Fact]
    public void DataCache_ExpiresAndSurvivesRestart()
    {
        TestHost.Fresh();
        // Cached without the persist flag, the value does not survive the restart.
        DataCache.CacheValue("lost", 1);
        TestHost.Restart();
        Assert.Null(DataCache.GetValue("lost"));

        // Cached with the persist flag and a duration of -1, this value must still be there after
        // the 80 ms wait and the restart.
        DataCache.CacheValue("now", 2, -1, TIME_UNIT.Milliseconds, true);
        DataCache.CacheValue("short", 3, 50, TIME_UNIT.Milliseconds);
        Assert.Equal(3, DataCache.GetValue("short").AsInt);
        // Sleeping 80 ms outlasts the 50 ms lifetime of "short".
        Thread.Sleep(80);
        // An expired key returns the default passed in, here 7.
        Assert.Equal(7, DataCache.GetValue("short", 7).AsInt);
        var symbols = new SymbolsManager();
        symbols.AddIndependentSymbol("S");
        // CacheOne keeps the object itself, so GetOne returns the same instance.
        DataCache.CacheOne("object", symbols);
        Assert.Same(symbols, DataCache.GetOne<SymbolsManager>("object"));

        StandIn.Step(Frame);
        TestHost.Restart();
        Assert.Equal(2, DataCache.GetValue("now").AsInt);
        // After the restart the object is rebuilt from saved data, and its symbol comes back with
        // it.
        SymbolsManager restored = DataCache.GetOne<SymbolsManager>("object");
        Assert.True(restored.ContainsIndependentSymbol("S"));
        // Later reads return that one rebuilt instance, not a new object each time.
        Assert.Same(restored, DataCache.GetOne<SymbolsManager>("object"));

        // RemoveAll also clears the persisted values, as the read after the restart shows.
        DataCache.RemoveAll();
        TestHost.Restart();
        Assert.Null(DataCache.GetValue("now"));
    }

    [Fact]
    public void DataLoader_CacheThenBackendThenFile()
    {
        TestHost.Fresh();
        var cached = new JSONObjectClass();
        cached.Init(new JSONObject { { "from", "cache" } });
        DataCache.CacheOne("LOADER", cached);
        // A cache hit returns the cached instance, so the route that does not exist is never
        // needed.
        Assert.Same(cached, TestHost.Await(DataLoader.GetOne<JSONObjectClass>("/no/route", null, null, "LOADER")));

        StreamingAssets.SaveObject("loader.json", new JSONObject { { "from", "file" } });
        // forceReset skips the cache. When the route fails, the loader falls back to the named
        // streaming-assets file.
        JSONObjectClass fromFile = TestHost.Await(DataLoader.GetOne<JSONObjectClass>("/no/route", null, null, "LOADER", true, "loader.json", forceReset: true));
        Assert.Equal("file", fromFile.Data["from"].AsString);
        // With no fallback file and a failing route, the load rejects.
        Assert.ThrowsAny<Exception>(() => TestHost.Await(DataLoader.GetOne<JSONObjectClass>("/no/route", cacheKey: "LOADER", forceReset: true)));

        var data = new JSONObject { { "key", "hook_tuning" } };
        // Posts the data to a real backend route and reads the "value" field from the answer.
        JSONObjectClass fromBackend = TestHost.Await(DataLoader.GetOne<JSONObjectClass>("/liveops/get", "value", data, "LIVEOPS"));
        Assert.Equal(2, fromBackend.Data["CONFIGS"].AsArray.Count);
        // A loaded result is stored in the cache under the given key.
        Assert.Same(fromBackend, DataCache.GetOne<JSONObjectClass>("LIVEOPS"));
    }

    [Fact]
    public void Sequence_ScaledAndRealTimeDelays()
    {
        TestHost.Fresh();
        // At half time scale, a 1 s scaled delay takes about 2 s of unscaled time, while real-time
        // delays ignore the scale.
        Time.timeScale = 0.5f;
        float start = Time.unscaledTime;
        float scaled = -1, real = -1, delayed = -1;
        bool first = false, nextFrame = false;
        Sequence.Create().AddAction(() => first = true).AddDelay(1f).AddAction(() => scaled = Time.unscaledTime - start).Run();
        Sequence.Create().AddRealTimeDelay(1f).AddAction(() => real = Time.unscaledTime - start).Run();
        // The start delay passed to Run is scaled: 0.25 s at half scale takes about 0.5 s
        // unscaled, matching the range at 354.
        Sequence.Create().AddAction(() => delayed = Time.unscaledTime - start).Run(0.25f);
        // The action after a one-frame delay must not have run until StandIn.Step advances a
        // frame.
        Sequence.Create().AddFrameDelay(1).AddAction(() => nextFrame = true).Run();
        Assert.True(first);
        Assert.False(nextFrame);
        StandIn.Step(Frame);
        Assert.True(nextFrame);

        // Keeps running frames until the longest sequence, the scaled one, has finished.
        Assert.True(TestHost.Run(() => scaled > 0));
        Assert.InRange(delayed, 0.49f, 0.55f);
        Assert.InRange(real, 0.99f, 1.05f);
        Assert.InRange(scaled, 1.99f, 2.05f);
    }

    [Fact]
    public void EventListener_DroppedPoolsAndDestroyedOwnersStopListening()
    {
        TestHost.Fresh();
        int heard = 0, ownerHeard = 0;
        ListenerPool pool = EventListenerCenter.GetPool("game");
        Notification<bool> death = pool.GetNotification<bool>("death");
        // ForceNotify calls subscribers even when the value does not change, so two sends of true
        // count twice.
        death.Subscribe(v => heard++);
        death.SetValueAndForceNotify(true);
        death.SetValueAndForceNotify(true);
        Assert.Equal(2, heard);

        var owner = new GameObject("Owner");
        // The subscription is tied to the owner GameObject and ends once that object is destroyed.
        EventListenerCenter.Default.SubscribeUntilDestroy<bool>("ready", owner, v => ownerHeard++, null);
        EventListenerCenter.Default.SetValueAndForceNotify("ready", true);
        UnityEngine.Object.Destroy(owner);
        // Destroy takes effect at the end of the frame, so one frame must pass before the next
        // notify.
        StandIn.Step(Frame);
        EventListenerCenter.Default.SetValueAndForceNotify("ready", true);
        Assert.Equal(1, ownerHeard);

        EventListenerCenter.DestroyPool("game");
        // After the pool is destroyed, the old notification no longer reaches its subscriber.
        death.SetValueAndForceNotify(true);
        Assert.Equal(2, heard);
        // GetPool then creates a new pool under the same name.
        Assert.NotSame(pool, EventListenerCenter.GetPool("game"));
    }
}
