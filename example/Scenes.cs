/*
 * Registers a builder for the main scene and one per level with StandIn, then loads the main
 * scene; each builder creates GameObjects in code and wires the game's components to them.
 * BuildMain keeps the game root and the ads provider object inactive while their fields are
 * filled, and activates them last. Level roots go through Root into the shared levelObjects list,
 * inactive, and BuildLevel switches them all on at its end. Player and GdprPopupPrefab add objects
 * under the static prefabs holder that BuildMain creates, so BuildMain must run before any level
 * is built.
 */
using System.Collections.Generic;
using System.Reflection;
using AlreNor.Services.ExternalServices.Ads;
using AlreNor.Services.ExternalServices.Ads.GDPR;
using Com.LuisPedroFonseca.ProCamera2D;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Builds the game's scenes the way the scene files would: the main scene (camera, managers, ads provider,
/// canvases and buttons) and the level scenes (Spawn, targets, a bumper, Finish, camera marks and limits, the
/// player). Serialized fields the game keeps private are filled by reflection, as scene loading does.
/// </summary>
public static class Scenes
{
    public const string Main = "Main";
    /// <summary>
    /// Scene names in the order LevelManager receives them; index i pairs with FinishX[i].
    /// </summary>
    public static readonly string[] Levels = { "Level1", "Level2" };
    /// <summary>Each level's finish x; the player starts at (0, 0).</summary>
    public static readonly float[] FinishX = { 20f, 30f };

    /// <summary>
    /// Inactive holder for prefab objects. BuildMain sets it, and GdprPopupPrefab and Player add
    /// children under it.
    /// </summary>
    private static GameObject prefabs;

    /// <summary>Registers the scenes and loads the main one; the game starts on the next Step.</summary>
    public static void Start()
    {
        StandIn.AddScene(Main, BuildMain);
        for (int i = 0; i < Levels.Length; i++)
        {
            // Copied into a local so each lambda captures its own level's value. Capturing i would
            // give every lambda the final i of 2, which is out of range for FinishX.
            float finishX = FinishX[i];
            StandIn.AddScene(Levels[i], () => BuildLevel(finishX));
        }
        SceneManager.LoadScene(Main);
    }

    /// <summary>Clicks the active button of that name.</summary>
    public static void Click(string name)
    {
        // Find returns only active objects, so a button under a hidden canvas is not found and the
        // call throws NullReferenceException.
        GameObject.Find(name).GetComponent<Button>().onClick.Invoke();
    }

    #region main scene

    private static void BuildMain()
    {
        // Assets: prefabs sit under an inactive holder, so only their copies run.
        prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        // Kept across scene loads, so level builds can still add children under it after other
        // scenes load.
        Object.DontDestroyOnLoad(prefabs);

        GameObject root = new GameObject("GameManager");
        // Inactive while components are added and fields set; it is activated at the end of this
        // method.
        root.SetActive(false);
        GameManager game = root.AddComponent<GameManager>();

        // At z -10 the camera sits in front of the objects, which are all placed at z 0.
        GameObject cameraObject = Child(root, "Main Camera", new Vector3(0f, 0f, -10f));
        Camera camera = cameraObject.AddComponent<Camera>();
        camera.orthographicSize = 8f;
        cameraObject.AddComponent<ProCamera2D>();
        ProCamera2DForwardFocus focus = cameraObject.AddComponent<ProCamera2DForwardFocus>();
        focus.LeftFocus = focus.RightFocus = 0.25f;
        focus.TransitionSmoothness = 0.5f;
        // Handed to CameraBoundariesSetter below with a top of 6 and a bottom of -6.
        ProCamera2DNumericBoundaries bounds = cameraObject.AddComponent<ProCamera2DNumericBoundaries>();

        GameObject canvas = Child(root, "Canvas", Vector3.zero);
        GameObject menu = Child(canvas, "MainMenu", Vector3.zero);
        GameObject inGame = Child(canvas, "InGame", Vector3.zero);
        GameObject endGame = Child(canvas, "EndGame", Vector3.zero);
        // The menu shows once GameManager has loaded the level.
        menu.SetActive(false);
        // The in-game and end-game canvases start hidden too. Their buttons are then inactive in
        // the hierarchy, so Click cannot reach them until their canvas is shown.
        inGame.SetActive(false);
        endGame.SetActive(false);

        UIManager ui = root.AddComponent<UIManager>();
        ui.mainMenuCanvas = menu;
        ui.inGameCanvas = inGame;
        ui.endGameCanvas = endGame;
        ui.progressBar = Child(inGame, "ProgressBar", Vector3.zero).AddComponent<Image>();
        ui.leftArrowImg = Child(inGame, "LeftArrow", new Vector3(60f, 960f)).AddComponent<Image>();
        ui.rightArrowImg = Child(inGame, "RightArrow", new Vector3(1020f, 960f)).AddComponent<Image>();
        ui.leftArrowImg.gameObject.SetActive(false);
        ui.rightArrowImg.gameObject.SetActive(false);
        // The listener is bound to this UIManager instance's Skip method.
        ui.skipButton = MakeButton(inGame, "Skip", ui.Skip);
        ui.levelClearedText = Child(inGame, "LevelCleared", Vector3.zero).AddComponent<TextMeshProUGUI>();
        ui.levelClearedText.text = "Level cleared!";
        ui.levelClearedText.gameObject.SetActive(false);
        Child(inGame, "LevelText", Vector3.zero).AddComponent<TextMeshProUGUI>().gameObject.AddComponent<TextLevelSetter>();
        MakeButton(endGame, "Next", ui.Next);
        MakeButton(menu, "Play", ui.Play);

        CameraBoundariesSetter boundariesSetter = root.AddComponent<CameraBoundariesSetter>();
        boundariesSetter.bounds = bounds;
        boundariesSetter.topBoundary = 6f;
        boundariesSetter.botBoundary = -6f;

        ColorChanger colorChanger = root.AddComponent<ColorChanger>();
        // Three skins, each using one background color for the camera, effect, targets and skip
        // button.
        colorChanger.levelColors = new List<LevelColors>
        {
            Skin(new Color(0.1f, 0.1f, 0.2f)), Skin(new Color(0.2f, 0.1f, 0.1f)), Skin(new Color(0.1f, 0.2f, 0.1f))
        };
        colorChanger.cameraBackground = camera;
        colorChanger.fadeBackGroundMaterial = new Material();
        colorChanger.shadowsMaterial = new Material();
        colorChanger.targetsBackgroundMaterial = new Material();
        colorChanger.finishLightMaterial = new Material();
        colorChanger.wallsReflectionMaterial = new Material();
        // The Image is added only now, because ui.skipButton exists only after the MakeButton call
        // above.
        colorChanger.skipButtonBG = ui.skipButton.gameObject.AddComponent<Image>();

        LevelManager levelManager = root.AddComponent<LevelManager>();
        foreach (string level in Levels)
        {
            SceneField field = new SceneField();
            // SceneField keeps its scene name private, so reflection writes it. If the field were
            // renamed, GetField would return null and SetValue would throw NullReferenceException.
            typeof(SceneField).GetField("sceneName", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(field, level);
            // Added in Levels order, so entry 0 is Level1.
            levelManager.levels.Add(field);
        }
        levelManager.cameraBoundariesSetter = boundariesSetter;
        levelManager.colorChanger = colorChanger;

        AdsManager ads = root.AddComponent<AdsManager>();
        ads.adOnFirstGame = true;
        ads.minDelayBetweenInterstials = 2;
        // The end-game display kinds in order: interstitial, rate popup, none.
        ads.displays = new[] { DisplayType.Interstitial, DisplayType.PopupRate, DisplayType.None };
        ads.gdprPopup = GdprPopupPrefab();
        MakeButton(menu, "GDPR", ads.ShowGDPRPopup);

        game.uiManager = ui;
        game.levelManager = levelManager;
        game.analyticsManager = root.AddComponent<AnalyticsManager>();
        game.adsManager = ads;

        // The menu's prop: a non-real player hanging from a point under the title.
        BalancingPlayerManager balancing = menu.AddComponent<BalancingPlayerManager>();
        balancing.hookPoint = Child(menu, "HookPoint", new Vector3(540f, 1300f)).transform;
        GameObject prop = Child(prefabs, "Balancing", Vector3.zero);
        // A kinematic body that the prop's player receives as balancingHook; the player hangs 2
        // units below it.
        Rigidbody2D hook = Child(prop, "Hook", Vector3.zero).AddComponent<Rigidbody2D>();
        hook.bodyType = RigidbodyType2D.Kinematic;
        Player(Child(prop, "Player", new Vector3(0f, -2f)), hook);
        balancing.balancingPrefab = prop;

        GameObject mopub = new GameObject("MoPub");
        // Built inactive so the provider's private fields are filled by reflection before the
        // object is switched on.
        mopub.SetActive(false);
        MoPubProvider provider = mopub.AddComponent<MoPubProvider>();
        PlateformIds android = new PlateformIds();
        // Sets the private isActive flag on the android ids object before it is handed to the
        // provider.
        typeof(PlateformIds).GetField("isActive", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(android, true);
        typeof(MoPubProvider).GetField("android", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(provider, android);
        provider.gdprCanvas = canvas.transform;

        // The provider object is activated first, then the game root.
        mopub.SetActive(true);
        root.SetActive(true);
    }

    private static GDPRPopup GdprPopupPrefab()
    {
        // This object sits under the inactive holder, so it never runs itself.
        GameObject popup = Child(prefabs, "GDPRPopup", Vector3.zero);
        popup.AddComponent<RectTransform>();
        GDPRPopup gdpr = popup.AddComponent<GDPRPopup>();
        // With a null action MakeButton adds no listener, so these buttons do only what GDPRPopup
        // wires to them.
        gdpr.acceptButton = MakeButton(popup, "Accept", null);
        gdpr.rejectButton = MakeButton(popup, "Reject", null);
        gdpr.closeButton = MakeButton(popup, "Close", null);
        gdpr.privacyButton = MakeButton(popup, "Privacy", null);
        return gdpr;
    }

    private static LevelColors Skin(Color background)
    {
        return new LevelColors
        {
            CameraBackgroundColor = background, EffectBackgroundColor = background, ShadowColor = Color.black,
            TargetsBackgroundColor = background, FinishLightColor = Color.white, WallsReflectionColor = Color.white,
            SkipButtonBGColor = background
        };
    }

    #endregion

    #region level scenes

    private static void BuildLevel(float finishX)
    {
        // The spawn point is at the origin, matching the player's start at (0, 0).
        Root("Spawn", Vector3.zero);
        Root("StartCamera", new Vector3(-5f, 0f));
        // Camera marks are placed 5 units before the start and 5 units past the finish. For Level1
        // (finishX 20), EndCamera is at x 25.
        Root("EndCamera", new Vector3(finishX + 5f, 0f));
        // The bottom limit is centred under the level at y -12; Level1 puts it at (10, -12).
        Root("CameraLimitsBottom", new Vector3(finishX / 2f, -12f)).AddComponent<Collider2D>();
        Root("ForceFinish", new Vector3(finishX, 8f)).AddComponent<Collider2D>();

        // Targets are placed every 5 units from x 4 up to finishX, at height 5. Level1 (20) gets x
        // 4, 9, 14 and 19; Level2 (30) also gets 24 and 29.
        for (float x = 4f; x < finishX; x += 5f)
        {
            GameObject target = Root("Target", new Vector3(x, 5f));
            Target t = target.AddComponent<Target>();
            target.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            t.halo = Child(target, "Halo", Vector3.zero);
            t.halo.SetActive(false);
        }

        // The bumper sits mid-level at y -6, between the targets above and the bottom limit below.
        GameObject bumper = Root("Bumper", new Vector3(finishX / 2f, -6f));
        BumperAnimationController bounce = bumper.AddComponent<BumperAnimationController>();
        // The collider's material has bounciness 1, and the controller is set to force a bounce
        // with an impulse of (2, 12).
        bumper.AddComponent<CapsuleCollider2D>().sharedMaterial = new PhysicsMaterial2D { bounciness = 1f };
        bounce.overrideBounciness = true;
        bounce.forceBounce = true;
        bounce.forceImpulse = new Vector2(2f, 12f);

        GameObject finish = Root("Finish", new Vector3(finishX, 0f));
        finish.AddComponent<FinishScript>();
        finish.GetComponent<SpriteRenderer>().size = new Vector2(4f, 0.5f);
        finish.AddComponent<Collider2D>();
        Child(finish, "FX", Vector3.zero).SetActive(false);

        // Placed at the origin with no balancing hook, unlike the menu prop.
        Player(Root("Player", Vector3.zero), null);

        // All roots are switched on together once the level is complete. The list is then emptied,
        // so the next build starts from nothing.
        foreach (GameObject o in levelObjects)
        {
            o.SetActive(true);
        }
        levelObjects.Clear();
    }

    /// <summary>
    /// Shared by Root and BuildLevel; it is filled during one build and cleared at the end of it.
    /// </summary>
    private static readonly List<GameObject> levelObjects = new List<GameObject>();

    /// <summary>A root object of the level, activated once the whole level is built.</summary>
    private static GameObject Root(string name, Vector3 position)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        go.transform.position = position;
        levelObjects.Add(go);
        return go;
    }

    /// <summary>The player prefab: body, collider, rope (joint and line, off), trail, animation and effects.</summary>
    private static PlayerController Player(GameObject go, Rigidbody2D balancingHook)
    {
        go.AddComponent<Rigidbody2D>();
        go.AddComponent<CircleCollider2D>();
        SpringJoint2D joint = go.AddComponent<SpringJoint2D>();
        // The rope's joint and line start off. The joint is anchored half a unit above the body's
        // centre.
        joint.enabled = false;
        joint.anchor = new Vector2(0f, 0.5f);
        go.AddComponent<LineRenderer>().enabled = false;
        Child(go, "Trail", Vector3.zero).AddComponent<TrailRenderer>().time = 0.5f;

        PlayerController player = go.AddComponent<PlayerController>();
        // This is null for level players and the kinematic hook for the menu prop.
        player.balancingHook = balancingHook;
        player.cameraZoomOnEndGame = 4f;
        // Each Player call adds new SpawnFX and Confettis objects under prefabs, so every level
        // build adds two more.
        player.spawnFX = Child(prefabs, "SpawnFX", Vector3.zero);
        player.spawnFX.AddComponent<ParticleSystem>().main.duration = 0.2f;
        player.confettisPrefab = Child(prefabs, "Confettis", Vector3.zero);
        player.animationController = go.AddComponent<PlayerAnimationController>();
        player.animationController.animator = go.AddComponent<Animator>();
        player.animationController.renderer = go.AddComponent<SpriteRenderer>();
        return player;
    }

    #endregion

    private static GameObject Child(GameObject parent, string name, Vector3 localPosition)
    {
        GameObject go = new GameObject(name);
        // With false, the new object keeps its local values, and the next line then places it in
        // the parent's space.
        go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = localPosition;
        return go;
    }

    private static Button MakeButton(GameObject parent, string name, UnityEngine.Events.UnityAction onClick)
    {
        Button button = Child(parent, name, Vector3.zero).AddComponent<Button>();
        // A null action adds no listener, as for the popup buttons.
        if (onClick != null)
        {
            button.onClick.AddListener(onClick);
        }
        return button;
    }
}
