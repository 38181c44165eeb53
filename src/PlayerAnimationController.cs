/*
 * Chooses the player's animation from its velocity and its position relative to the grapple
 * anchor, and sends it to the Animator as the integer parameter "State". Update computes a state
 * only while the real player is hooked, or for the non-real instance, which swings on
 * balancingHook. SetState filters every request through a switch cooldown and a Roll-to-Fall
 * guard, both of which force bypasses, plus a minimum time spent in Hook.
 */
using UnityEngine;

public class PlayerAnimationController : MonoBehaviour {
    public Animator animator;
    public SpriteRenderer renderer;

    private PlayerController controller;

    public PlayerState currentState { get; private set; }

    [Header("Hooked vars")]
    public float hookedStoppedSpeedThreshold = 0.1f;
    public float hookAnimationDuration = 0.5f;

    [Header("Misc")]
    public float minCooldownBetweenAnimations = 0.2f;
    public float rollDuration = 0.2f;

    private float hookTime;
    private float switchTime;

    private void Awake() {
        controller = GetComponent<PlayerController>();
        SetState(PlayerState.Fall, false);
    }

    private void Update() {
        PlayerState state = currentState;

        Vector2 vel = controller._rb.velocity;

        if (controller.isReal) {
            if (controller.hookedTarget == null) {
                renderer.flipX = vel.x < 0f;
                return;
            }
        }

        
        Vector3 grapPos = controller.isReal ? controller.hookedTarget.transform.position : controller.balancingHook.transform.position;
        
        // At or below the anchor the sprite faces along its horizontal velocity; above it the
        // facing is inverted. In both cases the side of the anchor the player is on, combined with
        // the facing, picks HookFast or HookSlow.
        if (controller._t.position.y <= grapPos.y) {
            renderer.flipX = vel.x < 0f;
            if(vel.magnitude <= hookedStoppedSpeedThreshold) {
                state = PlayerState.HookStopped;

            }
            else if (controller._t.position.x <= grapPos.x) {
                state = renderer.flipX ? PlayerState.HookFast : PlayerState.HookSlow;
            }
            else {
                state = renderer.flipX ? PlayerState.HookSlow : PlayerState.HookFast;
            }
        }
        else {
            renderer.flipX = vel.x > 0f;

            if (controller._t.position.x > grapPos.x) {
                state = renderer.flipX ? PlayerState.HookSlow : PlayerState.HookFast;
            } else {
                state = renderer.flipX ? PlayerState.HookFast : PlayerState.HookSlow;
            }
        }
        
        SetState(state);
    }

    public void SetState(PlayerState state, bool force = false) {
        // Requests for the current state are ignored, and unforced ones that arrive within
        // minCooldownBetweenAnimations of the last switch are dropped: with 0.2, a switch at 4.0
        // blocks others until 4.2.
        if (currentState == state || (!force && Time.time - switchTime < minCooldownBetweenAnimations)) {
            return;
        }

        // Leaving Hook for HookFast or HookSlow waits until hookAnimationDuration has passed since
        // Hook began: entering Hook at 3.0 with 0.5 rejects those states until 3.5.
        if (currentState == PlayerState.Hook) {
            if (state == PlayerState.HookFast || state == PlayerState.HookSlow) {
                if(Time.time - hookTime < hookAnimationDuration) { 
                    return;
                }
                hookTime = Time.time;
            }
        }

        if (!force && state == PlayerState.Fall && currentState == PlayerState.Roll) {
            return;
        }

        switchTime = Time.time;
        if (state == PlayerState.Hook) {
            hookTime = Time.time;
        }
        
        currentState = state;

        animator.SetInteger("State", (int)state);

        // One frame after Finished is applied, the parameter is overwritten with 9999 while
        // currentState stays Finished.
        if (state == PlayerState.Finished) {
            AlreNor.Services.DevTools.Sequence.Create()
                .AddFrameDelay(1)
                .AddAction(() => {
                    animator.SetInteger("State", 9999);
                })
                .Run(0f);
        }
    }
}
