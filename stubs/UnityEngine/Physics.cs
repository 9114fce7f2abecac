// Stand-in for Unity's physics (UnityEngine): rigidbodies, colliders and the physics step of
// each frame. Bodies move by velocity, gravity and drag; colliders are spheres and axis-aligned
// boxes; a new overlap sends OnCollisionEnter, or OnTriggerEnter where one is a trigger.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode
    {
        VelocityChange
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public float drag { get; set; }
        public bool isKinematic { get; set; }
        internal bool sleeping;

        public void AddForce(Vector3 force, ForceMode mode)
        {
            velocity += force;
            sleeping = false;
        }

        public void Sleep() => sleeping = true;
    }

    public class Collider : Component
    {
        public bool isTrigger { get; set; }

        // The world bounds: a box's centre and half size, or a sphere's centre and radius.
        internal (Vector3 center, Vector3 half, float radius) Bounds
        {
            get
            {
                Vector3 scale = transform.lossyScale;
                scale = new Vector3(Mathf.Abs(scale.x), Mathf.Abs(scale.y), Mathf.Abs(scale.z));
                if (this is SphereCollider sphere)
                {
                    float radius = sphere.radius * Mathf.Max(scale.x, Mathf.Max(scale.y, scale.z));
                    return (transform.TransformPoint(sphere.center), Vector3.one * radius, radius);
                }
                var box = (BoxCollider)this;
                return (transform.TransformPoint(box.center), Vector3.Scale(box.size, scale) / 2, -1);
            }
        }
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
        // A body moves at most this far between two overlap tests, so that a fast ball does not
        // pass through a block.
        const float MaxMove = 0.25f;
        // A sleeping body hit slower than this stays put, and what hit it comes to rest on it.
        const float WakeSpeed = 10f;

        static readonly HashSet<(Collider, Collider)> contacts = new HashSet<(Collider, Collider)>();

        public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);

        internal static void Reset() => contacts.Clear();

        static bool Moving(Rigidbody body) => body && !body.isKinematic && !body.sleeping;

        internal static void Step(float deltaTime)
        {
            List<Rigidbody> bodies = Engine.FindAll<Rigidbody>().Where(Moving).ToList();
            if (bodies.Count == 0)
            {
                return;
            }
            List<Collider> colliders = Engine.FindAll<Collider>().ToList();
            float farthest = 0;
            foreach (Rigidbody body in bodies)
            {
                body.velocity = (body.velocity + gravity * deltaTime) * Mathf.Clamp01(1 - body.drag * deltaTime);
                farthest = Mathf.Max(farthest, body.velocity.magnitude * deltaTime);
            }
            // Each body is tested only against the colliders near the path it may take this frame.
            var near = bodies.ToDictionary(body => body, body => colliders.Where(c => c.gameObject != body.gameObject
                && Overlap(Inflate(body.GetComponent<Collider>(), farthest), c.Bounds)).ToList());
            int steps = Mathf.Clamp(Mathf.CeilToInt(farthest / MaxMove), 1, 200);
            for (int step = 0; step < steps; step++)
            {
                foreach (Rigidbody body in bodies.Where(Moving))
                {
                    body.transform.position += body.velocity * (deltaTime / steps);
                }
                foreach (Rigidbody body in bodies.Where(Moving).ToList())
                {
                    Collider collider = body.GetComponent<Collider>();
                    foreach (Collider other in near[body].Where(c => c && collider))
                    {
                        var pair = collider.order < other.order ? (collider, other) : (other, collider);
                        if (!Overlap(collider.Bounds, other.Bounds))
                        {
                            contacts.Remove(pair);
                        }
                        else if (contacts.Add(pair))
                        {
                            Contact(collider, other);
                        }
                    }
                }
            }
            contacts.RemoveWhere(pair => !pair.Item1 || !pair.Item2);
        }

        static (Vector3 center, Vector3 half, float radius) Inflate(Collider collider, float distance)
        {
            if (!collider)
            {
                return (Vector3.zero, Vector3.zero, -1);
            }
            var bounds = collider.Bounds;
            return (bounds.center, bounds.half + Vector3.one * distance, -1);
        }

        static bool Overlap((Vector3 center, Vector3 half, float radius) a, (Vector3 center, Vector3 half, float radius) b)
        {
            if (a.radius >= 0 && b.radius >= 0)
            {
                return Vector3.Distance(a.center, b.center) < a.radius + b.radius;
            }
            if (a.radius >= 0 || b.radius >= 0)
            {
                var (sphere, box) = a.radius >= 0 ? (a, b) : (b, a);
                Vector3 offset = sphere.center - box.center;
                Vector3 closest = box.center + new Vector3(Mathf.Clamp(offset.x, -box.half.x, box.half.x),
                    Mathf.Clamp(offset.y, -box.half.y, box.half.y), Mathf.Clamp(offset.z, -box.half.z, box.half.z));
                return Vector3.Distance(sphere.center, closest) < sphere.radius;
            }
            // Boxes that only touch, as stacked blocks do, do not overlap.
            Vector3 gap = a.center - b.center;
            const float touch = 1e-3f;
            return Mathf.Abs(gap.x) < a.half.x + b.half.x - touch && Mathf.Abs(gap.y) < a.half.y + b.half.y - touch
                && Mathf.Abs(gap.z) < a.half.z + b.half.z - touch;
        }

        static void Contact(Collider a, Collider b)
        {
            if (a.isTrigger || b.isTrigger)
            {
                Tell(a, "OnTriggerEnter", b);
                Tell(b, "OnTriggerEnter", a);
                return;
            }
            Respond(a.GetComponent<Rigidbody>(), b.GetComponent<Rigidbody>());
            Tell(a, "OnCollisionEnter", new Collision { gameObject = b.gameObject });
            Tell(b, "OnCollisionEnter", new Collision { gameObject = a.gameObject });
        }

        static void Tell(Collider receiver, string message, object argument)
        {
            foreach (MonoBehaviour behaviour in receiver.gameObject.components.OfType<MonoBehaviour>().ToList())
            {
                Engine.Send(behaviour, message, argument);
            }
        }

        /// <summary>
        /// Two free bodies (all of one mass here) leave the contact together, sharing their momentum. A body meeting a
        /// fixed one, or a sleeping one too slowly to wake it, comes to rest.
        /// </summary>
        static void Respond(Rigidbody a, Rigidbody b)
        {
            bool aFree = a && !a.isKinematic, bFree = b && !b.isKinematic;
            if (aFree && bFree && (!a.sleeping && !b.sleeping || (a.velocity - b.velocity).magnitude >= WakeSpeed))
            {
                Vector3 shared = (a.velocity + b.velocity) / 2;
                a.velocity = b.velocity = shared;
                a.sleeping = b.sleeping = false;
                return;
            }
            foreach (Rigidbody body in new[] { a, b }.Where(Moving))
            {
                body.velocity = Vector3.zero;
                body.sleeping = true;
            }
        }
    }
}
