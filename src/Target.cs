/*
 * Shows a grapple target as Normal, Close or Hooked by toggling its halo and setting the Animator
 * integer State to 0, 1 or 2. PlayerController calls the Mark methods as the closest and hooked
 * targets change.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
[RequireComponent(typeof(Animator))]
public class Target : MonoBehaviour {

    public GameObject halo;

    private SpriteRenderer rend;
    private Animator animator;

    private TargetState currentState;

    public Rigidbody2D rb { get; private set; }
    public bool active = true;

    private enum TargetState {
        Normal,
        Close,
        Hooked
    }

    public void Start() {
        rb = GetComponent<Rigidbody2D>();
        rend = GetComponent<SpriteRenderer>();
        animator = GetComponent<Animator>();
        // Forced because currentState already defaults to Normal, which MarkNormal would otherwise
        // skip.
        MarkNormal(true);
    }

    public void MarkNormal(bool force = false) {
        if (!force && currentState == TargetState.Normal) {
            return;
        }
        halo.SetActive(false);
        animator.SetInteger("State", 0);
        currentState = TargetState.Normal;
    }

    public void MarkAsClosest() {
        if (currentState == TargetState.Close) {
            return;
        }
        // A hooked target keeps its Hooked state and animation but still has its halo turned on.
        halo.SetActive(true);
        if (currentState == TargetState.Hooked) {
            return;
        }
        animator.SetInteger("State", 1);
        currentState = TargetState.Close;
    }

    public void MarkAsHooked() {
        if(currentState == TargetState.Hooked) {
            return;
        }
        halo.SetActive(false);
        animator.SetInteger("State", 2);
        currentState = TargetState.Hooked;
    }
}
