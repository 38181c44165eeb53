using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AlreNor.Libs.JSON;
using AlreNor.Services.CustomUserData;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.DevTools.Language;
using AlreNor.Services.DevTools.Request;
using AlreNor.Services.ExternalServices.Analytics;
using AlreNor.Services.GamingCloud;
using AlreNor.Services.MetaGame;
using AlreNor.Services.MetaGame.Achievements;
using AlreNor.Tools.Facebook;
using UnityEngine;
using Xunit;

public class SdkTests
{
    public SdkTests()
    {
        TestHost.Fresh();
    }

    private static bool Logged(string text)
    {
        // Logs is appended to by the console writer, so reads take the same lock; null lines are
        // skipped before matching.
        lock (TestHost.Logs)
            return TestHost.Logs.Any(l => l != null && l.Contains(text));
    }

    [Fact]
    public void S2_Requests_SendSessionAndRejectWithServerError()
    {
        var profile = TestHost.Await(RequestHandler.Post("/user/get/profile"));
        // The returned profile id must match the id of the open player session.
        Assert.Equal(Session.Instance.Id, (string)profile.Data["profile"]["id"]);

        // A token the server does not know closes the player session.
        Session.Instance.Open(new JSONObject { { "id", Session.Instance.Id }, { "token", "stale" } });
        // Record.Exception captures what Await rethrows from the rejected promise, so the test
        // checks the error type and code rather than a timeout.
        var error = Assert.IsType<AlreNorError>(Record.Exception(() => TestHost.Await(RequestHandler.Post("/user/get/profile"))));
        Assert.Equal(ERROR_STATUS.WRONG_TOKEN, error.Code);
        Assert.False(Session.Instance.IsOpen);

        // The same for a member: admin calls send its session, and a stale token logs out.
        TestHost.Await(MemberController.Create(Guid.NewGuid().ToString("N") + "@studio.example", "pw", "Ann", "Lee"));
        // After Create this admin call must succeed, so the later WRONG_TOKEN can come only from
        // the stale token.
        TestHost.Await(RequestHandler.PostAsAdmin("/admin/member/get/applications", null, false));
        MemberController.SESSION.Open(new JSONObject { { "id", MemberController.SESSION.Id }, { "token", "stale" } });
        error = Assert.IsType<AlreNorError>(Record.Exception(() => TestHost.Await(RequestHandler.PostAsAdmin("/admin/application/get"))));
        Assert.Equal(ERROR_STATUS.WRONG_TOKEN, error.Code);
        Assert.False(MemberController.IsSessionOpen);
    }

    [Fact]
    public void S2_RequestsPool_KeepsRequestsAcrossRestartAndFlushes()
    {
        TestHost.Await(AlreNor.SDK.Init());
        var data = new JSONObject { { "custom_user_data", new JSONObject { { "default", new JSONObject { { "level", 7 } } } } } };
        // The request is only added to the pool, not sent; it carries level 7 in the default
        // custom data.
        new RequestsPool().AddRequest(new APIRequest("/custom_user_data/send", data));
        // Steps frames for 0.1 s with a condition that never holds, so work queued on frames gets
        // time to run before the restart.
        TestHost.Run(() => false, 0.1f);

        TestHost.Restart();
        // After the restart a new pool must still find the request on the device and send it,
        // leaving the POOLED_REQUESTS cache empty; a missing list counts as empty.
        Assert.True(TestHost.Await(new RequestsPool().Flush()));
        Assert.Empty(DataCache.GetList<APIRequest>("POOLED_REQUESTS", false) ?? new List<APIRequest>());

        // Setting level 1 locally and then pulling shows that the 7 came from the server, so the
        // flushed request reached it.
        UserDataSaver.SetInt("level", 1);
        Assert.True(TestHost.Await(UserDataSaver.Pull()));
        Assert.Equal(7, UserDataSaver.GetInt("level"));
    }

    [Fact]
    public void RequestHandler_RejectsWhenInitFails()
    {
        // Without the application file neither kind of request can be set up.
        File.Delete(Path.Combine(StandIn.StreamingAssetsPath, "application.json"));

        Assert.IsNotType<TimeoutException>(Assert.ThrowsAny<Exception>(() => TestHost.Await(RequestHandler.Post("/user/get/profile"))));
        Assert.IsNotType<TimeoutException>(Assert.ThrowsAny<Exception>(() => TestHost.Await(RequestHandler.PostAsAdmin("/admin/member/login", null, true, true))));
    }

    [Fact]
    public void S3_UserData_CachedRestoredPulledAndPushed()
    {
        UserDataSaver.SetInt("coins", 5);
        UserDataSaver.SetString("name", "Ada");
        UserDataSaver.AddModule<IapSave>("iap").NoAds = true;
        // Cache writes the values and the iap module to the device. The restart then shows they
        // are read back, and GetInt with a default returns 3 for a key never set.
        UserDataSaver.Cache();
        TestHost.Run(() => false, 0.1f);

        TestHost.Restart();
        Assert.Equal(5, UserDataSaver.GetInt("coins"));
        Assert.Equal("Ada", UserDataSaver.GetString("name"));
        Assert.Equal(3, UserDataSaver.GetInt("missing", 3));
        Assert.True(UserDataSaver.AddModule<IapSave>("iap").NoAds);

        // Push sends coins 5. Changing coins to 9 locally and then pulling must bring back the
        // server's 5.
        TestHost.Await(UserDataSaver.Push());
        UserDataSaver.SetInt("coins", 9);
        Assert.True(TestHost.Await(UserDataSaver.Pull()));
        Assert.Equal(5, UserDataSaver.GetInt("coins"));
    }

    [Fact]
    public void S4_Localization_LoadsRouteAndFallsBack()
    {
        var file = Path.Combine(StandIn.PersistentDataPath, "translations.json");
        // The routed file has the shape of a server answer: status 1, with the translations under
        // data and nested by key parts.
        File.WriteAllText(file, "{\"status\": 1, \"data\": {\"menu\": {\"play\": {\"title\": {\"en\": \"Play\", \"fr\": \"Jouer\"}}}, \"quit\": {\"en\": \"Quit\"}}}");

        // Init loads asynchronously, so Run waits until a lookup returns the text.
        LocalizedTranslate.Init(new Uri(file).AbsoluteUri);
        Assert.True(TestHost.Run(() => LocalizedTranslate.GetLocalized("quit", "en") == "Quit"));

        // Nested keys are looked up by joining their parts with underscores, so menu.play.title
        // becomes menu_play_title. A language with no entry, de here, gives the English text, and
        // an unknown key comes back unchanged.
        Assert.Equal("Jouer", LocalizedTranslate.GetLocalized("menu_play_title", "fr"));
        Assert.Equal("Play", LocalizedTranslate.GetLocalized("menu_play_title", "de"));
        Assert.Equal("unknown_key", LocalizedTranslate.GetLocalized("unknown_key", "fr"));

        // Without a route, the local file.
        TestHost.Restart();
        File.WriteAllText(Path.Combine(StandIn.StreamingAssetsPath, "translations.json"), "{\"quit\": {\"en\": \"Quit\"}}");
        // With a null route only the named file in StreamingAssets is read, and it holds the
        // translations without a status wrapper.
        LocalizedTranslate.Init(null, "translations.json");
        Assert.True(TestHost.Run(() => LocalizedTranslate.GetLocalized("quit", "en") == "Quit"));

        // A route that fails: the local file, and each lookup tries the route again.
        TestHost.Restart();
        File.WriteAllText(Path.Combine(StandIn.StreamingAssetsPath, "translations.json"), "{\"quit\": {\"en\": \"Quit\"}}");
        var later = Path.Combine(StandIn.PersistentDataPath, "later.json");
        // later.json does not exist yet, so the route fails and the local file answers. Once the
        // file is written, a later lookup must return Leave, which shows the route is tried again.
        LocalizedTranslate.Init(new Uri(later).AbsoluteUri, "translations.json");
        Assert.True(TestHost.Run(() => LocalizedTranslate.GetLocalized("quit", "en") == "Quit"));
        File.WriteAllText(later, "{\"status\": 1, \"data\": {\"quit\": {\"en\": \"Leave\"}}}");
        Assert.True(TestHost.Run(() => LocalizedTranslate.GetLocalized("quit", "en") == "Leave"));
    }

    [Fact]
    public void S11_Analytics_ReachesEveryProviderAndCountsAttempts()
    {
        // One event reaches GameAnalytics, Facebook and Unity Analytics. Only the first check
        // waits with Run; the others then read the log directly.
        AnalyticsCenter.SendEvent("bonus", new Dictionary<string, object> { { "value", 5f } });
        Assert.True(TestHost.Run(() => Logged("GameAnalytics: Design bonus 5")));
        Assert.True(Logged("Facebook: LogAppEvent bonus sum=5"));
        Assert.True(Logged("Analytics.CustomEvent bonus"));

        AnalyticsCenter.SendShowPage("Shop");
        AnalyticsCenter.PrintAds(AnalyticsCenter.ADS_TYPE.Rewarded, "Skip");
        AnalyticsCenter.SendTransaction("no_ads", "EUR", 1, 2.99, "tx-42");
        Assert.True(TestHost.Run(() => Logged("Analytics.CustomEvent PRINT_ADS")));
        Assert.True(Logged("Analytics.CustomEvent SHOW_PAGE"));
        Assert.True(Logged("Tenjin: Transaction no_ads 1 x 2.99 EUR tx-42"));

        GameEvents.StartGame(GAME_TYPE.STAGE, 4);
        // Two failed ends of stage 4 bring the logged attempt count to 2.
        GameEvents.EndGame(GAME_TYPE.STAGE, COMPLETION_STATUS.FAIL, 0, false, "Saw", 4);
        GameEvents.EndGame(GAME_TYPE.STAGE, COMPLETION_STATUS.FAIL, 0, false, "Saw", 4);
        Assert.True(Logged("Design stage attempt:4 2"));
        TestHost.Run(() => false, 0.1f);

        TestHost.Restart();
        // A purchase reported before any event has started analytics still reaches Tenjin.
        AnalyticsCenter.SendTransaction("no_ads", "EUR", 1, 2.99, "tx-43");
        Assert.True(Logged("Tenjin: Transaction no_ads 1 x 2.99 EUR tx-43"));
        GameEvents.EndGame(GAME_TYPE.STAGE, COMPLETION_STATUS.COMPLETE, 0, false, "Saw", 4);
        GameEvents.EndGame(GAME_TYPE.STAGE, COMPLETION_STATUS.COMPLETE, 0, false, "Saw", 4);
        // After the restart the assertion expects attempt 3 and retry 1, so the count is kept on
        // the device rather than only in memory.
        Assert.True(TestHost.Run(() => Logged("Design stage attempt:4 3") && Logged("Design stage retry:4 1")));

        // A level with no ad has no ad time taken off, whatever an earlier level's ad took.
        GameEvents.StartGame(GAME_TYPE.STAGE, 5);
        // Stage 5 holds a rewarded ad open for 2 stepped seconds; stage 6 then runs for 1 second
        // with no ad.
        GameEvents.StartRewarded();
        StandIn.Step(2);
        GameEvents.CloseRewarded("Skip");
        GameEvents.EndGame(GAME_TYPE.STAGE, COMPLETION_STATUS.COMPLETE, 0, false, "Saw", 5);
        GameEvents.StartGame(GAME_TYPE.STAGE, 6);
        StandIn.Step(1);
        GameEvents.EndGame(GAME_TYPE.STAGE, COMPLETION_STATUS.COMPLETE, 0, false, "Saw", 6);
        Assert.True(TestHost.Run(() => Logged("Design stage time no ads:6 ")));
        // Takes the last GameAnalytics design line for a name and returns its final
        // space-separated token, which is the logged value.
        Func<string, string> value = name => { lock (TestHost.Logs) return TestHost.Logs.Last(l => l != null && l.StartsWith("GameAnalytics: Design " + name + " ")).Split(' ').Last(); };
        // Equal values show that nothing was taken off stage 6's time for stage 5's 2-second ad.
        Assert.Equal(value("stage time:6"), value("stage time no ads:6"));
    }

    [Fact]
    public void S12_ABTesting_PicksAmongConfigsAndKeepsTheGroup()
    {
        // Each round is a fresh install that asks for hook_tuning. The loop stops once two
        // distinct force values have been seen, or after 20 installs.
        var seen = new HashSet<int>();
        for (int i = 0; i < 20 && seen.Count < 2; i++)
        {
            TestHost.Fresh();
            var config = TestHost.Await(ABTesting.GetMyConfig("hook_tuning"));
            seen.Add((int)config["hook"]["force"]);
            TestHost.Run(() => false, 0.05f);

            TestHost.Restart();
            // After a restart the same install must get the same force, so the group is kept on
            // the device.
            Assert.Equal((int)config["hook"]["force"], (int)TestHost.Await(ABTesting.GetMyConfig("hook_tuning"))["hook"]["force"]);
        }

        // Across the installs both values must turn up, and no other value.
        Assert.Equal(new HashSet<int> { 10, 14 }, seen);
    }

    [Fact]
    public void S24_FacebookLogin_GivesProfileWithToken()
    {
        // The logged-in profile must carry both an id and an access token.
        var profile = TestHost.Await(FbWraper.Instance.LogIn());
        Assert.NotNull((string)profile["id"]);
        Assert.NotNull((string)profile["access_token"]);

        // After Logout the Facebook SDK must report that no one is logged in.
        FbWraper.Instance.Logout();
        Assert.False(Facebook.Unity.FB.IsLoggedIn);
    }

    [Fact]
    public void Achievements_SetMultipleSkipsUnknownKeysAndSavesItsOwnFile()
    {
        var all = TestHost.Await(AchievementsSDK.GetAll(false));
        // The first known key makes one of the two values name a real achievement.
        var key = all.Achievements.Keys.First();

        // The unknown key must not make the call reject, because Await would rethrow the
        // rejection.
        TestHost.Await(AchievementsController.SetMultipleUserValues(new JSONObject { { "no_such_achievement", 3 }, { key, 1 } }));

        // The achievements file is written into StreamingAssets, and no shop catalogue file is
        // written there.
        Assert.True(File.Exists(Path.Combine(StandIn.StreamingAssetsPath, "achievements.json")));
        Assert.False(File.Exists(Path.Combine(StandIn.StreamingAssetsPath, "shop_catalogue.json")));
    }
}
