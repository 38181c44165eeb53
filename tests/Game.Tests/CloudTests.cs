/*
 * Drives the SDK's backend jobs end to end against seeded data: random names, workspace settings
 * and application records, member sessions, achievements, cross-promotion, friendship and hub
 * apps. Each test starts from TestHost.Fresh(), blocks on the SDK's tasks with TestHost.Await, and
 * passes a condition to TestHost.Run where a result arrives later. TestHost.Restart reopens the
 * SDK to show what was kept. UI behaviours are assembled by hand: Promotion and Set fill their
 * serialized fields by reflection, buttons are clicked with onClick.Invoke(), and TestHost.Logs is
 * searched for the expected links. Expected slugs, names and products come from the backend's
 * seed, so the tests depend on it.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using AlreNor;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools.Request;
using AlreNor.Services.GameTools;
using AlreNor.Services.GamingCloud;
using AlreNor.Services.MetaGame;
using AlreNor.Services.MetaGame.Achievements;
using AlreNor.Services.MetaGame.CrossPromotion;
using AlreNor.Services.MetaGame.HubApps;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The SDK's jobs that talk to the backend stand-in (seeded from stubs/Server/seed.json).
/// </summary>
public class CloudTests
{
    /// <summary>
    /// A names file holding only "Zed" fixes the first random name. GetRandomUsernames then fetches
    /// from the backend, and the four expected names are sorted before comparing because their
    /// order isn't relied on.
    /// </summary>
    [Fact]
    public void S13_IOName_FromFileAndBackend()
    {
        TestHost.Fresh();
        // The file must be in place at StreamingAssetsPath before Init is called, because Init is
        // given only its name.
        File.WriteAllText(Path.Combine(StandIn.StreamingAssetsPath, "names.json"), "[\"Zed\"]");
        IOName.Init("names.json");
        // Frames run under a condition that never holds, so Init's loading has time before the
        // first name is read.
        TestHost.Run(() => false, 0.1f);
        Assert.Equal("Zed", TestHost.Await(IOName.GetRandomName()));

        var names = TestHost.Await(IOName.GetRandomUsernames("Otto", "Ma"));
        Assert.Equal(new[] { "Ines", "Iris", "Nils", "Zoe" }, names.OrderBy(name => name));
        // The file's names are used up; the backend's now fill the cache.
        Assert.NotEqual("Bot", TestHost.Await(IOName.GetRandomName()));
    }

    /// <summary>
    /// requestTimeout 20 is saved and then read back after TestHost.Restart, which shows it was
    /// stored rather than only held in memory.
    /// </summary>
    [Fact]
    public void S16_GamingCloud_SettingsApplicationAndBuildTeam()
    {
        TestHost.Fresh();
        var settings = TestHost.Await(WorkspaceSettings.Get());
        Assert.Equal("http://127.0.0.1:3000", settings.ProdServerURL);
        TestHost.Await(settings.Save(new JSONObject { { "requestTimeout", 20 } }));
        TestHost.Restart();
        Assert.Equal(20, TestHost.Await(WorkspaceSettings.Get()).RequestTimeout);

        var app = TestHost.Await(ApplicationController.GetSelectedApplication());
        Assert.Equal("grapple", app.Slug);
        Assert.Equal(1000001, app.GetAndroidVersionCode());
        // LoadApplication writes fastlane/Appfile and fastlane/Fastfile relative to the working
        // directory. Their contents carry the seeded identifier and name, and the folder is
        // deleted so no files are left behind.
        Assert.True(TestHost.Await(BuildTeam.FindBuildTeam(settings.BuildTeamName).LoadApplication()));
        Assert.Contains("app_identifier(\"com.peldelix.grapple\")", File.ReadAllText("fastlane/Appfile"));
        Assert.Contains("app_name: \"Grapple\"", File.ReadAllText("fastlane/Fastfile"));
        Directory.Delete("fastlane", true);
    }

    /// <summary>
    /// Creates its own member, organization and application under a fresh id. It then checks
    /// selection, a full and a partial update, deselection, and login with a wrong and a right
    /// password.
    /// </summary>
    [Fact]
    public void S16_GamingCloud_MembersOrganizationsApplications()
    {
        TestHost.Fresh();
        // An 8-character slice of a new Guid keeps the mail and both slugs unique, so a rerun
        // against the same backend creates new records instead of clashing with old ones.
        string id = Guid.NewGuid().ToString("N").Substring(0, 8), mail = "ann" + id + "@studio.example";
        string orgSlug = "org-" + id, appSlug = "app-" + id;

        TestHost.Await(MemberController.Create(mail, "pw", "Ann", "Lee"));
        // Reopened with the member logged in, the shipped application is looked up by its slug alone.
        TestHost.Restart();
        Assert.True(MemberController.IsSessionOpen);
        Assert.Equal("grapple", TestHost.Await(ApplicationController.GetSelectedApplication()).Slug);
        Assert.EndsWith("/files/grapple_icon.png", ApplicationController.Application.IconURL); // the server's record, not the file's
        Assert.Equal(orgSlug, TestHost.Await(OrganizationController.Create("Ann Games", orgSlug)).Slug);
        TestHost.Await(ApplicationController.Create("Ann Run", appSlug, orgSlug));
        Assert.Equal(appSlug, TestHost.Await(ApplicationController.GetSelectedApplication()).Slug); // the new application is selected
        Assert.Equal(appSlug, TestHost.Await(MemberController.GetApplications())[orgSlug].Applications.Single().Slug);

        // Version 1.2.3 with build 4 is expected to give the Android version code 1020304.
        var record = new JSONObject { { "name", "Ann Run" }, { "slug", appSlug }, { "orgSlug", orgSlug }, { "versionNumber", "1.2.3" }, { "buildNumber", 4 } };
        var updated = TestHost.Await(ApplicationController.UpdateApplication(record, null));
        Assert.Equal(appSlug, updated.Slug);
        Assert.Equal(1020304, updated.GetAndroidVersionCode());
        // A partial update keeps the rest of the record.
        Assert.Equal("Ann Run", TestHost.Await(ApplicationController.UpdateApplication(new JSONObject { { "buildNumber", 5 } }, null)).Name);

        // With no application selected, GetSelectedApplication throws instead of falling back, and
        // SelectApplication by slug brings the record back.
        ApplicationController.DeselectApplication();
        Assert.Null(ApplicationController.Application);
        Assert.ThrowsAny<Exception>(() => TestHost.Await(ApplicationController.GetSelectedApplication()));
        Assert.Equal(appSlug, TestHost.Await(ApplicationController.SelectApplication(appSlug)).Slug);

        MemberController.LogOut();
        Assert.False(MemberController.IsSessionOpen);
        Assert.Equal(ERROR_STATUS.UNKNOWN_ERROR, Assert.Throws<AlreNorError>(() => TestHost.Await(MemberController.Login(mail, "wrong"))).Code);
        TestHost.Await(MemberController.Login(mail, "pw"));
        Assert.True(MemberController.IsSessionOpen);
        MemberController.LogOut();
    }

    /// <summary>
    /// Pushes levels_cleared past its first threshold and claims its reward once, and claims deaths
    /// in the same call that sets the value. It ends by showing that claims and values fail once
    /// the backend can't be reached.
    /// </summary>
    [Fact]
    public void S17_Achievements_ValuesRewardsAndClaims()
    {
        TestHost.Fresh();
        var all = TestHost.Await(AchievementsController.GetAll());
        Assert.Equal(new[] { "deaths", "hooks", "levels_cleared" }, all.Achievements.Keys.OrderBy(key => key).ToArray());

        Assert.False(TestHost.Await(AchievementsController.IncrementUserValue("levels_cleared", 3)));
        // The value goes to the backend on its own; the set below must reach it after the increment.
        Assert.True(TestHost.Run(() => TestHost.Await(AchievementsController.GetAll(true)).Achievements["levels_cleared"].UserValue == 3));
        Assert.True(TestHost.Await(AchievementsController.SetUserValue("levels_cleared", 6)));
        Assert.Equal(6, TestHost.Await(AchievementsController.GetOne("levels_cleared")).UserValue);
        // The backend's action token for the reached threshold arrives on its own.
        Assert.True(TestHost.Run(() => TestHost.Await(AchievementsController.GetOne("levels_cleared")).Thresholds[0].ActionToken != null));
        // The first claim yields the slowmo product; claiming the same threshold again throws.
        Assert.Equal("slowmo", TestHost.Await(AchievementsController.ClaimReward("levels_cleared")).Products.Single().ProductId);
        Assert.ThrowsAny<Exception>(() => TestHost.Await(AchievementsController.ClaimReward("levels_cleared")));
        Assert.True(TestHost.Run(() =>
        {
            var fromServer = TestHost.Await(AchievementsController.GetAll(true)).Achievements["levels_cleared"];
            return fromServer.UserValue == 6 && fromServer.Thresholds[0].ActionToken == null;
        }));

        Assert.ThrowsAny<Exception>(() => TestHost.Await(AchievementsController.SetUserValueAndClaim("deaths", 4))); // below the threshold
        // An increment of 6 crosses the deaths threshold that 4 did not, and the claim made in the
        // same call yields shield.
        Assert.Equal("shield", TestHost.Await(AchievementsController.IncrementUserValueAndClaim("deaths", 6)).Products.Single().ProductId);
        Assert.True(TestHost.Await(AchievementsController.SetMultipleUserValues(new JSONObject { { "hooks", 150 } })));

        // Without the backend a claim, a value, or a value with its claim fails instead of passing as done.
        Assert.True(TestHost.Run(() => TestHost.Await(AchievementsController.GetOne("hooks", true)).Thresholds[0].ActionToken != null));
        TestHost.Await(TestHost.Await(WorkspaceSettings.Get()).Save(new JSONObject { { "localIP", "127.0.0.2" } })); // nothing listens there
        Assert.ThrowsAny<Exception>(() => TestHost.Await(AchievementsController.ClaimReward("hooks")));
        Assert.ThrowsAny<Exception>(() => TestHost.Await(AchievementsController.SetUserValue("levels_cleared", 7)));
        Assert.ThrowsAny<Exception>(() => TestHost.Await(AchievementsController.IncrementUserValueAndClaim("levels_cleared", 13)));
    }

    /// <summary>
    /// Checks promotion lookup by format and platform, then checks that an application without an
    /// icon is rejected. It then builds a banner, a pop-up and a hub feature and clicks each one.
    /// </summary>
    [Fact]
    public void S18_CrossPromotion_PromotionAndItsComponents()
    {
        TestHost.Fresh();
        var banner = TestHost.Await(CrossPromotionManager.GetPromotion(CROSSPROMOTION_TYPE.BANNER));
        Assert.Equal("rope-run", banner.Slug);
        Assert.Equal("https://links.example/rope-run", banner.Links.GetURL());
        Assert.Equal(640, banner.PromotionMedia.Width);
        // The platform picks among the applications that have a media for the format.
        Assert.Equal("sky-jump", TestHost.Await(CrossPromotionManager.GetPromotion(CROSSPROMOTION_TYPE.HUB_FEATURE, "web")).Slug);
        // An application promoted without an icon is no promotion.
        TestHost.Await(MemberController.Login("dev@studio.example", "secret"));
        string slug = "bare-" + Guid.NewGuid().ToString("N").Substring(0, 6);
        // Created as an admin under peldelix with a random slug, then given a web link and only a
        // popup media, so no icon is among its medias.
        TestHost.Await(RequestHandler.PostAsAdmin("/admin/application/create", new JSONObject { { "name", "Bare" }, { "slug", slug }, { "orgSlug", "peldelix" } }, false));
        var popup = new JSONObject { { "url", "/files/rope-run_popup.png" }, { "width", 600 }, { "height", 800 } };
        var bare = new JSONObject { { "links", new JSONObject { { "web", "https://games.example/bare" } } }, { "medias", new JSONObject { { "popup", popup } } } };
        TestHost.Await(RequestHandler.PostAsAdmin("/admin/application/update", new JSONObject { { "slug", slug }, { "cross_promotion", bare } }, false));
        MemberController.LogOut();
        Assert.ThrowsAny<Exception>(() => TestHost.Await(CrossPromotionManager.GetPromotion(CROSSPROMOTION_TYPE.POPUP, "web")));

        GameObject panel = new GameObject("Panel"), cross = new GameObject("Cross"), feature = new GameObject("Feature");
        var shown = new CrossPromotionBehaviour[]
        {
            Promotion<CrossPromotionBanner>(CROSSPROMOTION_TYPE.BANNER),
            Promotion<CrossPromotionPopUp>(CROSSPROMOTION_TYPE.POPUP, ("Panel", panel), ("CrossButton", cross)),
            Promotion<HUBFeatureImage>(CROSSPROMOTION_TYPE.HUB_FEATURE, ("FeatureField", feature)),
        };
        // Run until every promotion's Image is enabled and has a sprite set.
        Assert.True(TestHost.Run(() => shown.All(p => p.GetComponent<Image>().enabled && p.GetComponent<Image>().sprite != null)));
        Assert.True(panel.activeSelf && cross.activeSelf && feature.activeSelf);
        // Each click is expected to log the rope-run link once, hence the count of 3 for three
        // promotions.
        foreach (var promotion in shown)
            promotion.GetComponent<Button>().onClick.Invoke();
        lock (TestHost.Logs)
            Assert.Equal(3, TestHost.Logs.Count(line => line.Contains("https://links.example/rope-run")));
    }

    /// <summary>
    /// Image, Button and T are added to an inactive object, so AdsType, Image, Button and any named
    /// extras are set by reflection before the component is enabled. SetActive(true) then activates
    /// it with those fields in place.
    /// </summary>
    private static T Promotion<T>(CROSSPROMOTION_TYPE type, params (string name, GameObject value)[] fields) where T : CrossPromotionBehaviour
    {
        var go = new GameObject(type.ToString());
        go.SetActive(false);
        var image = go.AddComponent<Image>();
        var button = go.AddComponent<Button>();
        var component = go.AddComponent<T>();
        Set(component, "AdsType", type);
        Set(component, "Image", image);
        Set(component, "Button", button);
        foreach (var (name, value) in fields)
            Set(component, name, value);
        go.SetActive(true);
        return component;
    }

    /// <summary>
    /// Searching before SDK.Init throws AlreNorError; after it, "ad" matches two users. Importing
    /// Facebook friends lists Hugo and Lea. Adding one more id gives four Facebook ids but still
    /// only two friends.
    /// </summary>
    [Fact]
    public void S19_Friendship_SearchAndFacebookFriends()
    {
        TestHost.Fresh();
        Assert.Throws<AlreNorError>(() => TestHost.Await(Friendship.SearchAlreNorUser("ad")));
        TestHost.Await(SDK.Init());
        // Ada and Adam.
        Assert.Equal(2, TestHost.Await(Friendship.SearchAlreNorUser("ad")).Count);

        var imported = TestHost.Await(Friendship.ImportAllFacebookFriends(true));
        Assert.Contains("Hugo", imported.Data["friends"].ToString());
        Assert.Contains("Lea", imported.Data["friends"].ToString());
        var added = TestHost.Await(Friendship.AddFacebookFriend("100000000000099", false));
        Assert.Equal(4, added.Data["facebook_ids"].AsArray.Count);
        Assert.Equal(2, added.Data["friends"].AsArray.Count);
    }

    /// <summary>
    /// GetOtherApps leaves out this application. An AppLineBehaviour built by hand for sky-jump
    /// loads its icon and, when clicked, logs sky-jump's web link.
    /// </summary>
    [Fact]
    public void S20_HubApps_ThisAppOthersAndLink()
    {
        TestHost.Fresh();
        Assert.Equal("grapple", TestHost.Await(GlobalAppManager.GetThisApp()).Slug);
        var others = TestHost.Await(GlobalAppManager.GetOtherApps());
        Assert.Contains(others, app => app.Slug == "rope-run");
        Assert.DoesNotContain(others, app => app.Slug == "grapple");

        var go = new GameObject("Line");
        var icon = go.AddComponent<Image>();
        var button = go.AddComponent<Button>();
        var line = go.AddComponent<AppLineBehaviour>();
        Set(line, "Icon", icon);
        // This field is named "button" in lower case, unlike "Icon"; Set matches names exactly.
        Set(line, "button", button);
        line.Init(others.Single(app => app.Slug == "sky-jump"));
        Assert.True(TestHost.Run(() => icon.sprite != null));
        button.onClick.Invoke();
        lock (TestHost.Logs)
            Assert.Contains(TestHost.Logs, entry => entry.Contains("https://games.example/sky-jump"));
    }

    /// <summary>
    /// Fills a serialized field, as a scene file would.
    /// </summary>
    private static void Set(object target, string name, object value)
    {
        // Starts at the runtime type and climbs BaseType until it finds the field, because
        // GetField on a derived type doesn't return private fields declared in a base class. For a
        // name no type declares, type becomes null after System.Object, and the next GetField
        // throws NullReferenceException.
        FieldInfo field = null;
        for (var type = target.GetType(); field == null; type = type.BaseType)
        {
            field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        }
        field.SetValue(target, value);
    }
}
