/*
 * Plays a bounce animation on every 2D collision. It can also give the bumper its own bounciness,
 * and it can replace the other body's velocity with a fixed impulse.
 */
using UnityEngine;
using Com.LuisPedroFonseca.ProCamera2D;
using AlreNor.Tools.Extensions;

[RequireComponent(typeof(Animator))]
public class BumperAnimationController : MonoBehaviour
{

	Animator animator;

	[Header("Bounciness")]
	public bool overrideBounciness = false;
	public float bounciness = 1.3f;

	[Header("Force bounce")] 
	public bool forceBounce = false;
	public Vector2 forceImpulse = new Vector2(1f, 1f);

	void Awake()
	{
		animator = GetComponent<Animator>();
		if (overrideBounciness)
		{
			CapsuleCollider2D capsuleCollider2D= GetComponent<CapsuleCollider2D>();
			PhysicsMaterial2D currentMaterial = capsuleCollider2D.sharedMaterial;
			// The shared material is cloned first, so the new bounciness affects only this
			// collider and not every collider using the same asset.
			PhysicsMaterial2D newMaterial = Instantiate(currentMaterial);
			newMaterial.bounciness = bounciness;
			capsuleCollider2D.sharedMaterial = newMaterial;
		}
	}

	void OnCollisionEnter2D(Collision2D other)
	{
		animator.SetTrigger("Bounce");
		if (forceBounce)
		{
			Rigidbody2D body2D = other.gameObject.GetComponent<Rigidbody2D>();
			// Colliders without a Rigidbody2D get only the animation.
			if(body2D == null) return;
			// Velocity is zeroed so the impulse alone sets the rebound, whatever the incoming
			// speed.
			body2D.velocity = Vector2.zero;
			body2D.AddForce(forceImpulse, ForceMode2D.Impulse);
		}
	}
}
