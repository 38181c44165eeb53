/*
 * Drives the player: spawning, grappling targets with a spring joint and a drawn rope, respawning
 * after leaving bounds, and detecting the finish. The real instance, which has no balancingHook,
 * registers itself as the static player and restores camera settings cached in static fields. Each
 * frame it picks the closest Target, updates the off-screen finish arrow, and grabs or releases on
 * mouse input. An instance with balancingHook set only hooks itself to that body one frame after
 * Awake and keeps its rope drawn. Spawn, Respawn and Finish run timed work through Sequence and
 * Extensions.CountTo, while PlayerAnimationController reads _rb, _t, hookedTarget and isReal to
 * pick animations.
 */
using System.Collections.Generic;
using System.Linq;

using Com.LuisPedroFonseca.ProCamera2D;

using AlreNor.Services.GameTools;
using AlreNor.Services.GameTools.FeedbackHaptic;
using AlreNor.Services.DevTools;
using AlreNor.Services.GameTools.Easings;
using AlreNor.Services.ExternalServices.Ads;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;


public class PlayerController : MonoBehaviour {
    /// <summary>
    /// Set to the real instance at the end of its Awake; a later real instance first destroys the
    /// previous one's GameObject.
    /// </summary>
    public static PlayerController player;

    public static float initialForwardFocus = 1f;
    public static float initialForwardFocusSmoothness = 0.5f;

    /// <summary>
    /// Filled only while camera is still null, so later loads restore the first scene's zoom and
    /// focus values rather than the ones left by a finish zoom.
    /// </summary>
    public static float initialCameraZoom;
    public static Camera camera;
    public static ProCamera2DForwardFocus forwardFocus;

    private float lastImpulse;

    [Header("Spawn")]
    public GameObject spawnFX;
    public Vector2 startingPos = Vector2.zero;

    public List<Target> targets = new List<Target>();

    public Target closestTarget { get; private set; }
    public Target hookedTarget { get; private set; }

    [Header("Rope Impulse")]
    public bool ropeImpulseActive = true;
    public float ropeImpulseForce = 0.05f;
    public float ropeImpulseCooldown = 0.5f;

    public SpriteRenderer finishLine { get; private set; }

    [Header("Other controllers")]
    public PlayerAnimationController animationController;

    [Range(0f, 1f)]
    public float timeToSpawn = 0.75f;
    [Range(0f, 1f)]
    public float growthDuration = 0.25f;

    [Header("Misc")]
    public float cameraZoomOnEndGame;

    /// <summary>
    /// Cleared when a CameraLimits trigger starts a respawn and set again at the end of the spawn
    /// delay, so staying inside the trigger starts only one respawn.
    /// </summary>
    private bool canRespawn = true;

    public Rigidbody2D balancingHook;

    public GameObject confettisPrefab;

    public int nbOfDeathBeforeSkip = 5;
    
    public Transform _t { get; private set; }
    public Rigidbody2D _rb { get; private set; }

    private CircleCollider2D _collider;
    private SpringJoint2D _joint;
    private LineRenderer _lineRd;
    private TrailRenderer _trailRd;

    private Vector2 finishSize;

    private bool finished;
    private bool canGrap;
    private float initialScale;

    public bool isReal { get; private set; }

    private int deathCount;

    private void Awake() {
        // Whether this is the player-controlled instance depends only on whether balancingHook was
        // left unassigned.
        isReal = balancingHook == null;
        _t = transform;
        _rb = GetComponent<Rigidbody2D>();
        _collider = GetComponent<CircleCollider2D>();
        _joint = GetComponent<SpringJoint2D>();
        _lineRd = GetComponent<LineRenderer>();
        _trailRd = transform.Find("Trail").GetComponent<TrailRenderer>();

        if (isReal) {
            if (camera == null) {
                camera = ProCamera2D.Instance.GetComponent<Camera>();
                initialCameraZoom = camera.orthographicSize;
                forwardFocus = camera.GetComponent<ProCamera2DForwardFocus>();
                initialForwardFocus = forwardFocus.LeftFocus;
                initialForwardFocusSmoothness = forwardFocus.TransitionSmoothness;
            }
            if (player != null) {
                Destroy(player.gameObject);
                player = null;
            }
            // A scene object named Spawn, if present, supplies the start position and is then
            // removed.
            GameObject spawn = GameObject.Find("Spawn");
            if (spawn != null) {
                startingPos = spawn.transform.position;
                Destroy(spawn);
            }

            initialScale = _t.localScale.x;

            Spawn();

            ProCamera2D.Instance.AddCameraTarget(_t);
            camera.orthographicSize = initialCameraZoom;
            forwardFocus.LeftFocus = initialForwardFocus;
            forwardFocus.RightFocus = initialForwardFocus;
            forwardFocus.TransitionSmoothness = initialForwardFocusSmoothness;

            targets = FindObjectsOfType<Target>().ToList();
            finishLine = FindObjectOfType<FinishScript>().GetComponent<SpriteRenderer>();
            finishSize = finishLine.size;

            player = this;
            GameManager.Instance.uiManager.HideSkipButton();
            GameManager.Instance.analyticsManager.SendStart();
        }
        else {
            Sequence.Create()
                .AddFrameDelay(1)
                .AddAction(() => {
                    Grab();
                })
                .Run(0f);
        }
    }

    private void Spawn() {
        //Never touch the other player
        if(!isReal) {
            return;
        }

        Extensions.SetTimeScale(1f);

        GameManager.Instance.uiManager.ResetProgressBar(false);

        // While the spawn effect plays, grabbing is off and the body is kinematic and parked 1000
        // units left of the start, so it neither moves under physics nor hooks anything.
        canGrap = false;
        _t.position = startingPos + new Vector2(-1000f, 0f);
        _rb.bodyType = RigidbodyType2D.Kinematic;

        GameObject fx = Instantiate(spawnFX, startingPos, Quaternion.identity);
        ParticleSystem ps = fx.GetComponent<ParticleSystem>();
        // The body reappears after timeToSpawn of the particle system's duration: 0.75 of a
        // 2-second effect gives 1.5 seconds.
        Sequence.Create()
            .AddDelay(ps.main.duration * timeToSpawn)
            .AddAction(() => {

                // The old trail is detached before the player is moved and is destroyed after its
                // own time, so it fades where it is. A clone parented to the player at the start
                // position replaces it, so the jump to the start does not streak across a trail.
                TrailRenderer trail = _trailRd;
                trail.transform.parent = null;
                Destroy(trail.gameObject, trail.time);

                canGrap = true;
                _rb.bodyType = RigidbodyType2D.Dynamic;
                _t.SetScale(0f);
                    _t.position = startingPos;
                    _rb.velocity = Vector2.zero;
                    _t.rotation = Quaternion.identity;
                    _rb.angularVelocity = 0f;
                // Scale grows from 0 to the scale read in Awake over growthDuration, with an
                // elastic ease.
                Extensions.CountTo(0f, initialScale, growthDuration, (val) => {
                    _t.SetScale(val);
                }, null, EasingFunctions.ElasticEaseOut);

                TrailRenderer newTrail = Instantiate(_trailRd, _t.position, Quaternion.identity, _t);
                _trailRd = newTrail;

                canRespawn = true;
                // Forced, so neither the animation cooldown nor the Roll-to-Fall guard can hold
                // the previous state.
                animationController.SetState(PlayerState.Fall, true);
            })
            .Run(0f);
    }

    private void Update() {
        if (finished) {
            return;
        }

        // While a rope is shown, draws it from the player to its anchor and turns the player's up
        // axis toward the anchor.
        void UpdateRope() {
            if (_lineRd.enabled) {
                Vector3 grappointPos = isReal ? hookedTarget.transform.position : balancingHook.transform.position;
                _lineRd.SetPositions(new Vector3[] { _t.position, grappointPos });
                _t.up = (grappointPos - _t.position).normalized;
            }
        }

        if (isReal) {

            // Input and target tracking pause while grabbing is disabled during spawn, while the
            // in-game UI is hidden, or once the Finished animation is set.
            if (!canGrap || !GameManager.Instance.uiManager.inGameCanvas.activeInHierarchy || animationController.currentState == PlayerState.Finished) {
                return;
            }

            UpdateClosestTarget();
            DrawFinishArrow();

            // Moving farther than 100 units from the world origin counts as a death.
            if (_t.position.magnitude > 100f) {
                Respawn(true);
                return;
            }

            // Presses and releases over UI elements are ignored, and a release does nothing when
            // no joint is active; the rope is still redrawn in those frames.
            if (Input.GetMouseButtonDown(0)) {
                if (Extensions.IsTouchOverUIObject(EventSystem.current)) {
                    UpdateRope();
                    return;
                }
                Grab();
            }
            else if (Input.GetMouseButtonUp(0)) {
                if (Extensions.IsTouchOverUIObject(EventSystem.current) || !_joint.enabled) {
                    UpdateRope();
                    return;
                }
                Ungrab();
            }

            UpdateRope();
        }
        else {
            UpdateRope();
        }
    }

    public void Grab() {

        // The rope length is fixed at the current distance to the anchor minus the length of the
        // joint's anchor offset: 5 units away with anchor (0, 0.5) gives 4.5, so the swing starts
        // from where the player is.
        _joint.connectedBody = isReal ? closestTarget.rb : balancingHook.GetComponent<Rigidbody2D>();
        _joint.autoConfigureDistance = false;
        _joint.distance = Vector2.Distance(_t.position, isReal ? closestTarget.transform.position : balancingHook.transform.position) - (_joint.anchor.magnitude);
        _joint.enabled = true;
        _lineRd.enabled = true;

        if (isReal) {
            closestTarget.MarkAsHooked();
            hookedTarget = closestTarget;

            HapticFeedback.Instance.Trigger(FeedbackType.ImpactMedium);
        }

        animationController.SetState(PlayerState.Hook);
    }

    public void Ungrab() {
        // Only the real instance releases, and only while it is hooked; the balancing instance
        // stays attached.
        if (hookedTarget == null || !isReal) {
            return;
        }

        _joint.connectedBody = null;
        _joint.enabled = false;
        _lineRd.enabled = false;
        hookedTarget.MarkNormal();
        hookedTarget = null;
        // The released target is reset to Normal first, so the closest target, even the same one,
        // can take the Close look.
        closestTarget.MarkAsClosest();

        // An upward impulse is added at most once per ropeImpulseCooldown: with 0.5, releases at
        // 10.0 and 10.4 push only once, and a release at 10.6 pushes again.
        if (ropeImpulseActive && Time.time - lastImpulse > ropeImpulseCooldown) {
            lastImpulse = Time.time;
            _rb.AddForce(Vector2.up * ropeImpulseForce, ForceMode2D.Impulse);
        }

        animationController.SetState(PlayerState.Roll);
    }

    public void AddTarget(Target t) {
        targets.Add(t);
    }

    /// <summary>
    /// Finds the target nearest to the player by a linear scan, keeping the first one on ties, then
    /// moves the Close marking to it.
    /// </summary>
    private void UpdateClosestTarget() {
        float distance = -1f;
        Target chosen = null;

        foreach (Target t in targets) {
            float tDistance = Vector2.Distance(_t.position, t.transform.position);
            if (chosen == null || tDistance < distance) {
                chosen = t;
                distance = tDistance;
            }
        }

        // While hooked, a previous closest target that is not the hooked one is reset when the
        // nearest target changes.
        if (hookedTarget != null && chosen != closestTarget && closestTarget != hookedTarget) {
            closestTarget.MarkNormal();
        }

        // When the nearest target is the hooked one, it is recorded without MarkAsClosest and
        // keeps its Hooked look.
        if (chosen == hookedTarget) {
            closestTarget = chosen;
            return;
        }

        // Otherwise the previous closest is reset unless it is hooked or still the nearest; an
        // empty list leaves closestTarget null.
        if (closestTarget != null) {
            if(closestTarget != hookedTarget && closestTarget != chosen) {
                closestTarget.MarkNormal();
            }
        }

        closestTarget = chosen;
        if (closestTarget != null) {
            closestTarget.MarkAsClosest();
        }
    }

    private void DrawFinishArrow() {
        GameObject leftArrow = GameManager.Instance.uiManager.leftArrowImg.gameObject;
        GameObject rightArrow = GameManager.Instance.uiManager.rightArrowImg.gameObject;

        // isVisible is true while any camera renders the finish sprite, and then both arrows are
        // hidden; otherwise only the arrow on the finish line's side of the camera shows.
        bool visible = finishLine.isVisible;
        bool right = (finishLine.transform.position - ProCamera2D.Instance.gameObject.transform.position).x > 0f;

        leftArrow.SetActive(!visible && !right);
        rightArrow.SetActive(!visible && right);

        // The shown arrow is moved to the finish line's screen-space height.
        if (!visible) {
            float yPos = ProCamera2D.Instance.GetComponent<Camera>().WorldToScreenPoint(finishLine.transform.position).y;
            if (right) {
                rightArrow.transform.SetPositionY(yPos);
            }
            else {
                leftArrow.transform.SetPositionY(yPos);
            }
        }
    }

    private void Respawn(bool countDeath = true) {
        System.Action death = () => {
            if (countDeath) {
                deathCount++;
                // At nbOfDeathBeforeSkip deaths the skip button appears if a rewarded ad is ready.
                // If not, the count drops to one below the threshold so the next death checks
                // again: with 5, the sixth death retries.
                if (deathCount >= nbOfDeathBeforeSkip) {
                    if (AdsCenter.Instance.IsRewardedReady) {
                        GameManager.Instance.uiManager.ShowSkipButton();
                    }
                    else {
                        deathCount = nbOfDeathBeforeSkip - 1;
                    }
                }
            }
            GameManager.Instance.analyticsManager.SendRespawn(GameManager.Instance.uiManager.progressBar.fillAmount);
            Spawn();
        };

        if (!countDeath) {
            death.Invoke();
            return;
        }

        death.Invoke();
    }

    private void OnTriggerEnter2D(Collider2D other) {
        // Touching a trigger named ForceFinish finishes without the position checks or the finish
        // FX.
        if (other.gameObject.name == "ForceFinish") {
            Finish();
        }
    }

    private void OnTriggerStay2D(Collider2D other) {
        if(other.gameObject.name.StartsWith("CameraLimits") && hookedTarget == null) {
            if (canRespawn) {
                canRespawn = false;
                Respawn();
            }
        }
    }

    private void OnCollisionEnter2D(Collision2D other) {
        // Any collision requests the Roll animation, subject to SetState's cooldown.
        animationController.SetState(PlayerState.Roll);

        if (other.gameObject.name == "Finish") {
            // A first contact while moving downward is not checked here; OnCollisionStay2D checks
            // it on later frames.
            if (_rb.velocity.y < 0f) {
                return;
            }
            checkFinish(other);
        }
    }

    private void OnCollisionStay2D(Collision2D other) {
        if (other.gameObject.name == "Finish") {
            checkFinish(other);
        }
    }

    private void checkFinish(Collision2D other) {
        // The player must be at or above the finish object and horizontally within size.x*scale.x
        // + size.y*scale.y of the finish line: size (2, 0.5) at scale 1 allows 2.5 units either
        // side, so a line at x = 10 accepts 7.5 to 12.5.
        if (finished || _t.position.y < other.transform.position.y) {
            return;
        }
        Vector2 finishScale = finishLine.transform.localScale;
        if (_t.position.x < finishLine.transform.position.x - ((finishSize.y * finishScale.y + finishSize.x * finishScale.x)) ||
            _t.position.x > finishLine.transform.position.x + ((finishSize.y * finishScale.y + finishSize.x * finishScale.x))) {
            return;
        }
        Finish(other);
    }

    private void Finish(Collision2D other = null) {
        // Setting finished first stops Update and keeps later checkFinish calls from finishing
        // again.
        finished = true;
        GameManager.Instance.uiManager.updateProgressBar = false;
        GameManager.Instance.uiManager.HideSkipButton();
        _rb.angularVelocity = 0f;
        _t.up = _rb.velocity.normalized;

        GameObject confettis = Instantiate(confettisPrefab);
        // Confetti is placed two frames of travel ahead of the player and faces along its
        // velocity.
        confettis.transform.position = (Vector2)transform.position + _rb.velocity * 2f * Time.deltaTime;
        confettis.transform.up = _rb.velocity.normalized;
        // Time scale eases from 1 down to 0.05. When that ends, it is restored to 1 after
        // AddRealTimeDelay(1f), and the end-game UI is shown.
        Extensions.CountTo(1f, 0.05f, 1f, (val) => {
            Extensions.SetTimeScale(val);
        }, () => {
            Sequence.Create()
                .AddRealTimeDelay(1f)
                .AddAction(() => {
                    Extensions.SetTimeScale(1f);
                })
                .AddAction(GameManager.Instance.uiManager.ShowEndGame)
                .Run(0f);
        }, EasingFunctions.CircularEaseOut);

        if (other != null) {
            Transform fx = other.gameObject.transform.Find("FX");
            if (fx != null) {
                fx.gameObject.SetActive(true);
            }
        }

        ZoomOnPlayer();
        // Ungrab releases the rope and target, and the forced Finished state then overrides the
        // Roll it requests.
        Ungrab();

        animationController.SetState(PlayerState.Finished, true);

        GameManager.Instance.uiManager.levelClearedText.gameObject.SetActive(true);

        GameManager.Instance.adsManager.ShowRatePopup();

        GameManager.Instance.analyticsManager.SendEnd(false);
    }

    private void ZoomOnPlayer() {
        // Forward focus is zeroed and the camera is snapped onto the player, then it zooms from
        // the cached initial size to cameraZoomOnEndGame over 0.5.
        forwardFocus.LeftFocus = 0f;
        forwardFocus.RightFocus = 0f;
        forwardFocus.TransitionSmoothness = 0.25f;
        ProCamera2D.Instance.MoveCameraInstantlyToPosition(transform.position);
        Extensions.CountTo(initialCameraZoom, cameraZoomOnEndGame, 0.5f, (val) => {
            camera.orthographicSize = val;
        }, null, EasingFunctions.SineEaseInOut);


        CameraBoundariesSetter cameraBoundaries = GameManager.Instance.levelManager.cameraBoundariesSetter;
        // Top and bottom boundaries are pushed outward from their stored values by up to 100 units
        // over 0.1.
        Extensions.CountTo(0f, 100f, 0.1f, (val) => {
            cameraBoundaries.bounds.TopBoundary = cameraBoundaries.topBoundary + val;
            cameraBoundaries.bounds.BottomBoundary = cameraBoundaries.botBoundary - val;
        }, null, EasingFunctions.Linear);
    }

    private void OnValidate() {
        // A threshold of 0 or less is raised to 1, so showing the skip button always needs at
        // least one counted death.
        if(nbOfDeathBeforeSkip <= 0) { 
            nbOfDeathBeforeSkip = 1;
        }
    }
}
