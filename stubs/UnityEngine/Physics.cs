// Stand-in for Unity's physics (UnityEngine): rigidbodies, colliders and the physics step of
// each frame.
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode
    {
        Force,
        Acceleration,
        Impulse,
        VelocityChange
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public float drag { get; set; }
        public float mass { get; set; } = 1;
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        internal bool sleeping;

        public void AddForce(Vector3 force, ForceMode mode)
        {
            velocity += mode == ForceMode.VelocityChange || mode == ForceMode.Acceleration ? force : force / mass;
            sleeping = false;
        }

        public void Sleep() => sleeping = true;

        public bool IsSleeping() => sleeping;
    }

    public class Collider : Component
    {
        public bool isTrigger { get; set; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
    }

    public class Collision
    {
        public GameObject gameObject { get; internal set; }
    }

    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);

        internal static void Step(float deltaTime)
        {
            foreach (Rigidbody body in Engine.FindAll<Rigidbody>().Where(b => !b.isKinematic && !b.sleeping).ToList())
            {
                if (body.useGravity)
                {
                    body.velocity += gravity * deltaTime;
                }
                body.velocity *= Mathf.Clamp01(1 - body.drag * deltaTime);
                body.transform.position += body.velocity * deltaTime;
            }
        }
    }
}
