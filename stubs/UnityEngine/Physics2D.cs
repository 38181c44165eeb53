// Stand-in for UnityEngine's 2D physics components (data only, no simulation).
namespace UnityEngine
{
    public enum ForceMode2D
    {
        /// <summary>
        /// Unity's ForceMode2D also has Force.
        /// </summary>
        Impulse
    }

    public enum RigidbodyType2D
    {
        Dynamic,
        Kinematic
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float angularVelocity;
        public RigidbodyType2D bodyType;

        /// <summary>An impulse adds force / mass to the velocity (mass 1).</summary>
        public void AddForce(Vector2 force, ForceMode2D mode)
        {
            // Velocity changes at once here, while Unity applies the impulse in the next physics
            // step.
            velocity = velocity + force;
        }
    }

    public class SpringJoint2D : Behaviour
    {
        public Rigidbody2D connectedBody;
        public bool autoConfigureDistance = true;
        public float distance;
        public Vector2 anchor;
    }

    public class PhysicsMaterial2D : Object
    {
        public float bounciness;
    }

    public class Collider2D : Behaviour
    {
    }

    public class CircleCollider2D : Collider2D
    {
    }

    public class CapsuleCollider2D : Collider2D
    {
        public PhysicsMaterial2D sharedMaterial;
    }

    public class Collider : Component
    {
    }

    /// <summary>What the host passes to OnCollision*2D through SendMessage.</summary>
    public class Collision2D
    {
        public Collision2D(GameObject gameObject)
        {
            this.gameObject = gameObject;
        }

        public GameObject gameObject { get; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }
    }
}
