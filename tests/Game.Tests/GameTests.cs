/*
 * Drives the whole game through GameManager in the scenes that Scenes builds: booting, hooking and
 * releasing the rope, dying and respawning, skipping and finishing levels, ads, the rate popup,
 * consent, skins, the saved level, the menu prop and bumpers. The helpers stand for input and
 * physics: Boot clicks through the menu, Mouse presses or releases at one screen point, and Die
 * and Land move the player and then deliver physics callbacks directly with SendMessage. Frames
 * advances time in 1/60 s steps. Results are read from UI objects, player fields and
 * TestHost.Logs, where analytics events and platform calls appear as lines that Count matches by
 * prefix.
 */
using System;
using System.Linq;
using System.Reflection;
using AlreNor.Services.DevTools;
using AlreNor.Services.DevTools.Request;
using AlreNor.Services.ExternalServices.Ads;
using AlreNor.Services.MetaGame;
using AlreNor.Services.Security;
using RSG;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>The game's jobs, from GameManager in the scenes the example builds.</summary>
public class GameTests
{
    private static UIManager UI
    {
        get { return GameManager.Instance.uiManager; }
    }

    private static LevelManager Levels
    {
        get { return GameManager.Instance.levelManager; }
    }

    private static void Frames(float seconds)
    {
        // Steps whole frames until the running total reaches the given time. For 0.1 s that is
        // about six steps, give or take one from float rounding; zero or a negative time runs
        // none.
        for (float t = 0f; t < seconds; t += 1f / 60f)
        {
            StandIn.Step(1f / 60f);
        }
    }

    /// <summary>Builds the scenes and starts; accepts the GDPR popup (ads then load); with play, clicks Play and
    /// waits for the player to spawn.</summary>
    private static PlayerController Boot(bool play = true, bool consent = true)
    {
        Scenes.Start();
        // Half a second lets the scenes start and the consent popup appear before anything is
        // clicked.
        Frames(0.5f);
        if (consent)
        {
            Scenes.Click("Accept");
            Frames(0.1f);
        }
        if (play)
        {
            Scenes.Click("Play");
            Frames(0.3f);
        }
        // Returns the static current player, which respawns and level changes replace with a new
        // instance.
        return PlayerController.player;
    }

    private static void Mouse(bool down)
    {
        // Sets the button state at a fixed screen point, then runs two frames so the game's
        // per-frame input handling sees the change.
        StandIn.SetMouseButton(down, new Vector3(540f, 960f));
        Frames(2f / 60f);
    }

    private static void Die(PlayerController player)
    {
        // Moves the player into the bottom camera-limit trigger and then sends the stay callback
        // directly, as the physics engine would.
        player.transform.position = new Vector3(8f, -12f);
        player.gameObject.SendMessage("OnTriggerStay2D", GameObject.Find("CameraLimitsBottom").GetComponent<Collider2D>());
        Frames(0.2f);
    }

    private static void Land(PlayerController player, Vector3 position, Vector2 velocity, string message = "OnCollisionEnter2D")
    {
        player.transform.position = position;
        player._rb.velocity = velocity;
        // Delivers a collision with the Finish object; Stay as the message stands for resting
        // contact instead of first contact.
        player.gameObject.SendMessage(message, new Collision2D(GameObject.Find("Finish")));
    }

    private static int Count(string logStart)
    {
        // Counts the log lines that start with the given text; null lines are skipped.
        return TestHost.Logs.Count(l => l != null && l.StartsWith(logStart));
    }

    [Fact]
    public void G1_PlayALevel()
    {
        TestHost.Fresh();
        PlayerController player = Boot();
        Assert.True(UI.inGameCanvas.activeSelf);
        Assert.False(UI.mainMenuCanvas.activeSelf);
        Target nearest = player.closestTarget;
        // The nearest target is highlighted with its halo as soon as the player spawns.
        Assert.Equal(new Vector3(4f, 5f), nearest.transform.position);
        Assert.True(nearest.halo.activeSelf);
        // The target lies to the right of the spawn point at the origin, so only the right arrow
        // shows.
        Assert.True(UI.rightArrowImg.gameObject.activeSelf);
        Assert.False(UI.leftArrowImg.gameObject.activeSelf);

        Mouse(true);
        // A press hooks the nearest target through an enabled spring joint and shows the rope
        // line.
        Assert.Same(nearest, player.hookedTarget);
        Assert.True(player.GetComponent<SpringJoint2D>().enabled);
        Assert.Same(nearest.rb, player.GetComponent<SpringJoint2D>().connectedBody);
        Assert.True(player.GetComponent<LineRenderer>().enabled);
        Assert.Equal(2, nearest.GetComponent<Animator>().GetInteger("State"));
        // Hooking also triggers a vibration, which appears as a log line.
        Assert.Contains("Handheld.Vibrate", TestHost.Logs);

        player.transform.position = new Vector3(10f, 0f);
        player._rb.velocity = Vector2.zero;
        Frames(1f / 60f);
        // Progress along the level reads half at x = 10.
        Assert.Equal(0.5f, UI.progressBar.fillAmount, 3);
        Mouse(false);
        Assert.Null(player.hookedTarget);
        Assert.False(player.GetComponent<SpringJoint2D>().enabled);
        // Velocity was zeroed before the release, so all of the upward speed comes from the rope
        // impulse.
        Assert.Equal(player.ropeImpulseForce, player._rb.velocity.y, 4);
    }

    [Fact]
    public void Release_ImpulseAtMostOncePerCooldown()
    {
        TestHost.Fresh();
        PlayerController player = Boot();
        Mouse(true);
        Mouse(false);
        player._rb.velocity = Vector2.zero;
        Mouse(true);
        Mouse(false);
        // A second release inside the cooldown adds no impulse, so the zeroed velocity stays at 0.
        Assert.Equal(0f, player._rb.velocity.y);
        // After the full cooldown has passed, a release gives the impulse again.
        Frames(player.ropeImpulseCooldown);
        Mouse(true);
        Mouse(false);
        Assert.Equal(player.ropeImpulseForce, player._rb.velocity.y, 4);
    }

    [Fact]
    public void G2_DieAndRespawn()
    {
        TestHost.Fresh();
        PlayerController player = Boot();
        Die(player);
        // Dying puts the player back at the spawn point, the origin.
        Assert.Equal(Vector3.zero, player.transform.position);
        Assert.Equal(1, Count("Analytics.CustomEvent stage respawn:1"));

        // Past 100 units from the origin.
        player.transform.position = new Vector3(150f, 0f);
        Frames(0.1f);
        Assert.Equal(new Vector3(-1000f, 0f), player.transform.position); // parked while the spawn effect plays
        Frames(0.1f);
        Assert.Equal(Vector3.zero, player.transform.position);
        Assert.Equal(2, Count("Analytics.CustomEvent stage respawn:1"));
        // Of the two respawn events so far, only the second has a progress value of 1.
        Assert.Equal(1, Count("Analytics.CustomEvent stage respawn:1 {value=1}")); // the progress at the death

        // Two deaths have already happened, so the loop starts at 2. The skip button stays hidden
        // until the death count reaches nbOfDeathBeforeSkip.
        for (int i = 2; i < player.nbOfDeathBeforeSkip; i++)
        {
            Assert.False(UI.skipButton.gameObject.activeSelf);
            Die(player);
        }
        Assert.True(UI.skipButton.gameObject.activeSelf);
    }

    [Fact]
    public void DeathZone_OnlyUnhookedAndOncePerSpawn()
    {
        TestHost.Fresh();
        PlayerController player = Boot();
        Collider2D limits = GameObject.Find("CameraLimitsBottom").GetComponent<Collider2D>();
        Mouse(true);
        // A hooked player touching the death zone does not die.
        player.gameObject.SendMessage("OnTriggerStay2D", limits);
        Mouse(false);
        Frames(0.1f);
        Assert.Equal(0, Count("Analytics.CustomEvent stage respawn"));

        player.gameObject.SendMessage("OnTriggerStay2D", limits);
        // Two stays within one spawn still count as one death.
        player.gameObject.SendMessage("OnTriggerStay2D", limits);
        Frames(0.1f);
        Assert.Equal(1, Count("Analytics.CustomEvent stage respawn"));
    }

    [Fact]
    public void SkipButton_WaitsForARewardedAd()
    {
        TestHost.Fresh();
        // Consent is never given here, so no rewarded ad has loaded by the time the deaths happen.
        PlayerController player = Boot(true, false);
        for (int i = 0; i < player.nbOfDeathBeforeSkip; i++)
        {
            Die(player);
        }
        // The check at the last death found no rewarded ad loaded and started one; the next death shows the button.
        Assert.False(UI.skipButton.gameObject.activeSelf);
        Die(player);
        Assert.True(UI.skipButton.gameObject.activeSelf);
    }

    [Fact]
    public void G3_SkipALevel()
    {
        TestHost.Fresh();
        PlayerController player = Boot();
        UI.Skip();
        // Skipping loads level 2 with a new player instance, so the test waits until both are
        // true.
        Assert.True(TestHost.Run(() => Levels.currentLevel == 2 && PlayerController.player != player));
        Assert.Equal(Scenes.FinishX[1], PlayerController.player.finishLine.transform.position.x);
        Assert.Contains(TestHost.Logs, l => l.StartsWith("Analytics.CustomEvent PRINT_ADS") && l.Contains("Rewarded"));
        // The skip is logged as a failed end of game at progression 1.
        Assert.Contains(TestHost.Logs, l => l.StartsWith("Analytics.CustomEvent END_GAME") && l.Contains("progression01=1") && l.Contains("status=fail"));
    }

    [Fact]
    public void G4_FinishALevel()
    {
        TestHost.Fresh();
        PlayerController player = Boot();
        ColorChanger skins = Levels.colorChanger;
        skins.NbLevelsToChange = 1;
        Frames(1f);
        // A first contact from above with velocity (3, 1) finishes the level.
        Land(player, new Vector3(Scenes.FinishX[0], 0.5f), new Vector2(3f, 1f));
        Assert.True(UI.levelClearedText.gameObject.activeSelf);
        Assert.True(GameObject.Find("Finish").transform.Find("FX").gameObject.activeSelf);
        Assert.NotNull(GameObject.Find("Confettis(Clone)"));
        Frames(0.3f);
        // Finishing slows time down; once the end canvas shows, time is back at normal speed and
        // the camera has zoomed in.
        Assert.True(Time.timeScale < 1f);
        Assert.Contains(TestHost.Logs, l => l.StartsWith("Analytics.CustomEvent END_GAME") && l.Contains("status=success"));
        Assert.True(TestHost.Run(() => UI.endGameCanvas.activeSelf));
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(player.cameraZoomOnEndGame, PlayerController.camera.orthographicSize, 3);

        // Next loads level 2, shows an end-of-game ad, hides the end UI and resets the camera
        // zoom.
        Scenes.Click("Next");
        Assert.True(TestHost.Run(() => Levels.currentLevel == 2 && PlayerController.player != player));
        Frames(0.1f);
        Assert.Contains(TestHost.Logs, l => l.StartsWith("Analytics.CustomEvent PRINT_ADS") && l.Contains("EndGame"));
        Assert.False(UI.endGameCanvas.activeSelf);
        Assert.False(UI.levelClearedText.gameObject.activeSelf);
        Assert.Equal("2", GameObject.Find("LevelText").GetComponent<TextMeshProUGUI>().text);
        Assert.Equal(PlayerController.initialCameraZoom, PlayerController.camera.orthographicSize);
        // Camera bounds follow the new level: the left edge is -5, the right edge is the finish x
        // plus 5, and the top is 6.
        Assert.Equal(-5f, Levels.cameraBoundariesSetter.bounds.LeftBoundary);
        Assert.Equal(Scenes.FinishX[1] + 5f, Levels.cameraBoundariesSetter.bounds.RightBoundary);
        Assert.Equal(6f, Levels.cameraBoundariesSetter.bounds.TopBoundary);
        Assert.Equal(1, skins.selectedSkin);
        Assert.Equal(skins.levelColors[1].CameraBackgroundColor.r, PlayerController.camera.backgroundColor.r);
    }

    [Fact]
    public void Finish_OnlyLandingFromAboveWithinReach_OrForceFinish()
    {
        TestHost.Fresh();
        PlayerController player = Boot();
        float x = Scenes.FinishX[0];
        // First contact with a downward velocity of (3, -1) does not finish the level.
        Land(player, new Vector3(x, 0.5f), new Vector2(3f, -1f));
        Land(player, new Vector3(x, -0.5f), Vector2.zero, "OnCollisionStay2D");
        Land(player, new Vector3(x + 5f, 0.5f), Vector2.zero, "OnCollisionStay2D");
        Assert.False(UI.levelClearedText.gameObject.activeSelf);
        Land(player, new Vector3(x + 4f, 0.5f), Vector2.zero, "OnCollisionStay2D");
        Assert.True(UI.levelClearedText.gameObject.activeSelf);

        TestHost.Fresh();
        player = Boot();
        // Touching the ForceFinish trigger finishes the level wherever the player is.
        player.gameObject.SendMessage("OnTriggerEnter2D", GameObject.Find("ForceFinish").GetComponent<Collider2D>());
        Assert.True(UI.levelClearedText.gameObject.activeSelf);
    }

    [Fact]
    public void EndGameDisplay_FollowsDisplaysAfterTheFirstSeconds()
    {
        TestHost.Fresh();
        Boot(false);
        AdsManager ads = GameManager.Instance.adsManager;
        // Nothing in the first minDelayBetweenInterstials seconds, then displays: Interstitial, PopupRate, None,
        // and Interstitial past the end.
        Assert.False(TestHost.Await(ads.ShowEndGameDisplay()));
        Frames(ads.minDelayBetweenInterstials);
        // Once the delay has passed, the first display is an interstitial, and it reports true.
        Assert.True(TestHost.Await(ads.ShowEndGameDisplay()));
        // The rate popup resolves only after one of its buttons is clicked, so the promise is held
        // while Later is clicked.
        var rate = ads.ShowEndGameDisplay();
        Assert.True(TestHost.Run(() => GameObject.Find("Later") != null));
        Scenes.Click("Later");
        Assert.True(TestHost.Await(rate));
        Assert.False(TestHost.Await(ads.ShowEndGameDisplay()));
        Frames(ads.minDelayBetweenInterstials);
        // The game quota is lowered to 1 so that, after the delay, the next display is an
        // interstitial again.
        AdsCenter.Instance.SetNbOfGamesBetweenInterstitial(1);
        Assert.True(TestHost.Await(ads.ShowEndGameDisplay()));
    }

    [Fact]
    public void G5_RatePopup()
    {
        TestHost.Fresh();
        Boot(false);
        AdsManager ads = GameManager.Instance.adsManager;
        // At level 15 the popup does not appear, while at level 20 it does.
        Levels.currentLevel = 15;
        ads.ShowRatePopup();
        Frames(0.1f);
        Assert.Null(GameObject.Find("Later"));

        Levels.currentLevel = 20;
        bool? answered = null;
        ads.ShowRatePopup(shown => answered = shown);
        Assert.True(TestHost.Run(() => GameObject.Find("Rate") != null));
        Scenes.Click("Rate");
        Assert.True(TestHost.Run(() => answered != null));
        Assert.True(answered);
        Assert.Contains(TestHost.Logs, l => l.StartsWith("Analytics.CustomEvent rate popup shown"));
        // Rating opens the store page, which appears as a logged URL.
        Assert.True(TestHost.Run(() => TestHost.Logs.Any(l => l != null && l.EndsWith("market://details?id=com.peldelix.grapple"))));

        // Once rated, even a forced popup answers false.
        answered = null;
        // The true argument forces the popup, yet after a rating the callback still answers false.
        ads.ShowRatePopup(shown => answered = shown, true);
        Assert.True(TestHost.Run(() => answered != null));
        Assert.False(answered);
    }

    [Fact]
    public void G6_GdprConsent()
    {
        TestHost.Fresh();
        Boot(false, false);
        Transform canvas = UI.mainMenuCanvas.transform.parent;
        GameObject popup = GameObject.Find("GDPRPopup(Clone)");
        // The consent popup is parented to the same canvas as the main menu.
        Assert.Same(canvas, popup.transform.parent);
        Scenes.Click("Accept");
        // Accepting records consent with the ads library, closes the popup and logs the answer.
        Assert.Equal(MoPubBase.Consent.Status.Consented, MoPubAndroid.CurrentConsentStatus);
        Assert.True(TestHost.Run(() => popup == null));
        Assert.Contains(TestHost.Logs, l => l.StartsWith("Analytics.CustomEvent GDPR popup:Accepted"));

        // From the menu button, when GDPR applicability is unknown.
        MoPubAndroid.IsGdprApplicable = null;
        Scenes.Click("GDPR");
        popup = GameObject.Find("GDPRPopup(Clone)");
        Assert.Same(canvas, popup.transform.parent);
        Frames(0.1f);
        Scenes.Click("Reject");
        Assert.Equal(MoPubBase.Consent.Status.Denied, MoPubAndroid.CurrentConsentStatus);
    }

    [Fact]
    public void G7_Ads()
    {
        TestHost.Fresh();
        Boot(false);
        AdsManager ads = GameManager.Instance.adsManager;
        AdsCenter center = AdsCenter.Instance;
        // With no purchase made, both the buy and the restore resolve false.
        Assert.False(TestHost.Await(ads.buyNoAds()));
        Assert.False(TestHost.Await(ads.RestorePurchases()));

        Assert.True(TestHost.Await(ads.StartRewarded()));
        Assert.Contains(TestHost.Logs, l => l.StartsWith("Analytics.CustomEvent PRINT_ADS") && l.Contains("Rewarded"));

        // A rewarded view resets the pacing: nothing before the min delay, then a game quota of 3.
        Frames(0.2f);
        Assert.False(center.ShouldPlayInterstitial());
        Frames(ads.minDelayBetweenInterstials);
        Assert.False(center.ShouldPlayInterstitial());
        // The first two end-of-game calls after the delay show nothing; the third shows an
        // interstitial and restarts the count.
        Assert.False(TestHost.Await(center.DisplayEndGameInterstitial()));
        Assert.False(TestHost.Await(center.DisplayEndGameInterstitial()));
        Assert.True(center.ShouldPlayInterstitial());
        Assert.True(TestHost.Await(center.DisplayEndGameInterstitial()));
        Assert.False(center.ShouldPlayInterstitial());

        center.DisplayBanner();
        Assert.True(MoPubAndroid.IsBannerShown("YOUR_AD_UNIT_ID"));

        // The player leaves the app through the rewarded ad: the reward still comes when the video closes, and the
        // banner with it.
        Assert.True(TestHost.Run(() => center.IsRewardedReady));
        IPromise<ActionToken> rewarded = center.DisplayRewarded();
        ((Action<string>)typeof(MoPubManager).GetField("OnRewardedVideoLeavingApplicationEvent", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null))("YOUR_AD_UNIT_ID");
        Assert.NotNull(TestHost.Await(rewarded));
        Assert.True(MoPubAndroid.IsBannerShown("YOUR_AD_UNIT_ID"));
        // Right after that close the next video is still loading, so one shown now fails to play: no reward, banner back.
        Assert.Null(TestHost.Await(UnityEngine.Object.FindObjectOfType<MoPubProvider>().DisplayRewarded()));
        Assert.True(MoPubAndroid.IsBannerShown("YOUR_AD_UNIT_ID"));

        center.HideBanner();
        Assert.False(MoPubAndroid.IsBannerShown("YOUR_AD_UNIT_ID"));
    }

    [Fact]
    public void S29_ActionToken_RecordedWithFreshToken()
    {
        TestHost.Fresh();
        Boot(false);
        ActionToken first = TestHost.Await(AdsCenter.Instance.DisplayRewarded());
        Assert.True(TestHost.Run(() => AdsCenter.Instance.IsRewardedReady));
        ActionToken second = TestHost.Await(AdsCenter.Instance.DisplayRewarded());
        // Each rewarded view gets its own action token.
        Assert.NotEqual(first.action_token, second.action_token);
        // The token's date must fall within the last minute, in Unix seconds.
        Assert.InRange(first.date, System.DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 60, System.DateTimeOffset.UtcNow.ToUnixTimeSeconds());
        // Both tokens reach the backend and are recorded under the open session.
        Assert.True(TestHost.Run(() => Session.Instance.IsOpen && TestHost.RecordedActionTokens(Session.Instance.Id).Count == 2));
        Assert.Contains(first.action_token, TestHost.RecordedActionTokens(Session.Instance.Id));
        // Sending an already recorded token again is rejected with AlreNorError.
        Assert.Throws<AlreNorError>(() => TestHost.Await(DataLoader.GetOne<ActionToken>("/api/signed/ads/reward/video/create", "action_token", first.ToJSON())));
    }

    [Fact]
    public void G8_Skins()
    {
        TestHost.Fresh();
        Boot(false);
        ColorChanger skins = Levels.colorChanger;
        // Applies skin 2 to the camera background, the shadow material and the skip button
        // background.
        skins.SetLevelColor(2);
        LevelColors colors = skins.levelColors[2];
        Assert.Equal(colors.CameraBackgroundColor.r, skins.cameraBackground.backgroundColor.r);
        Assert.Equal(colors.ShadowColor.r, skins.shadowsMaterial.color.r);
        Assert.Equal(colors.SkipButtonBGColor.r, skins.skipButtonBG.color.r);
        // The frame lets the skin choice be saved before the restart.
        Frames(0.1f);

        TestHost.Restart();
        Boot(false);
        skins = Levels.colorChanger;
        Assert.Equal(2, skins.selectedSkin);
        Assert.Equal(colors.CameraBackgroundColor.r, skins.cameraBackground.backgroundColor.r);
        // Past the last skin comes the first.
        skins.SetLevelColor();
        // Called with no argument, the next skin wraps from the last back to 0.
        Assert.Equal(0, skins.selectedSkin);
    }

    [Fact]
    public void Level_KeptAcrossRestarts()
    {
        TestHost.Fresh();
        Boot();
        // Advances to level 2, and the frame lets it be saved before the restart.
        Levels.NextLevel();
        Frames(0.1f);
        TestHost.Restart();
        PlayerController player = Boot();
        Assert.Equal(2, Levels.currentLevel);
        // The restored level also rebuilds its own finish line.
        Assert.Equal(Scenes.FinishX[1], player.finishLine.transform.position.x);
    }

    [Fact]
    public void G9_MenuProp()
    {
        TestHost.Fresh();
        Boot(false);
        GameObject prop = GameObject.Find("Balancing(Clone)");
        PlayerController hanging = prop.transform.Find("Player").GetComponent<PlayerController>();
        // The menu's hanging player is not the real player, and it hangs from the prop's Hook by a
        // spring joint.
        Assert.False(hanging.isReal);
        Assert.True(hanging.GetComponent<SpringJoint2D>().enabled);
        Assert.Same(prop.transform.Find("Hook").GetComponent<Rigidbody2D>(), hanging.GetComponent<SpringJoint2D>().connectedBody);
        Vector3 hookPoint = UI.mainMenuCanvas.transform.Find("HookPoint").position;
        // The prop sits at the world point under the menu's HookPoint; only x and y are compared,
        // since z differs between the two spaces.
        Assert.Equal((Vector2)Camera.main.ScreenToWorldPoint(hookPoint), (Vector2)prop.transform.position);

        Scenes.Click("Play");
        Frames(0.1f);
        // Pressing Play destroys the prop, and Unity's overloaded null check then sees the object
        // as null.
        Assert.True(prop == null);
    }

    [Fact]
    public void G10_Bumpers()
    {
        TestHost.Fresh();
        PlayerController player = Boot();
        GameObject bumper = GameObject.Find("Bumper");
        // The bumper's shared physics material has a bounciness of 1.3.
        Assert.Equal(1.3f, bumper.GetComponent<CapsuleCollider2D>().sharedMaterial.bounciness);
        player._rb.velocity = new Vector2(5f, -20f);
        bumper.SendMessage("OnCollisionEnter2D", new Collision2D(player.gameObject));
        // A hit at (5, -20) sets the player's velocity to exactly (2, 12), whatever the physics
        // engine would have done.
        Assert.Equal(new Vector2(2f, 12f), player._rb.velocity);
        // Something without a body only plays the bounce: nothing throws (the stand-in would log it).
        bumper.SendMessage("OnCollisionEnter2D", new Collision2D(GameObject.Find("Finish")));
        Assert.Equal(0, Count("Exception:"));
    }
}
