// Stands in for the Unity engine's physics: bodies pushed by forces along a straight line, joints
// that make bodies move as one, box triggers and ray casts against boxes. There is no track, no
// contact and no turning of bodies; boxes are taken in world space with rotation ignored.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        float bodyMass = 1f;
        internal Vector3 force;

        // As in Unity, the mass stays above zero.
        public float mass
        {
            get => bodyMass;
            set => bodyMass = Math.Max(value, 1e-7f);
        }

        public Vector3 velocity { get; set; }
        public Vector3 centerOfMass { get; set; }
        public float drag { get; set; }

        public Vector3 position
        {
            get => transform.position;
            set => transform.position = value;
        }

        // The force acts in the next step; there is no torque.
        public void AddForceAtPosition(Vector3 force, Vector3 position)
        {
            this.force += force;
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        internal Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody body = t.GetComponent<Rigidbody>();
                    if (body != null)
                    {
                        return body;
                    }
                }
                return null;
            }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = new Vector3(1f, 1f, 1f);

        /// <summary>
        /// Scale is ignored as well: the box is its size in world units, unlike Unity, where a
        /// BoxCollider grows with its transform's lossy scale.
        /// </summary>
        internal Vector3 min => transform.position + center - 0.5f * size;
        internal Vector3 max => transform.position + center + 0.5f * size;

        internal bool Overlaps(BoxCollider other) =>
            min.x <= other.max.x && other.min.x <= max.x &&
            min.y <= other.max.y && other.min.y <= max.y &&
            min.z <= other.max.z && other.min.z <= max.z;
    }

    public class ConfigurableJoint : Component
    {
        public Rigidbody connectedBody { get; set; }
    }

    public static class Time
    {
        public static float fixedDeltaTime = 0.02f;
    }

    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction * (1f / direction.magnitude);
        }
    }

    public struct RaycastHit
    {
        public Transform transform { get; internal set; }
    }

    public static class Physics
    {
        // Below this speed a body with no force on it sleeps, as Unity's bodies do.
        const float SLEEP_SPEED = 0.1f;
        static HashSet<(BoxCollider trigger, BoxCollider other)> touching = new HashSet<(BoxCollider, BoxCollider)>();

        internal static void Reset()
        {
            touching.Clear();
        }

        public static void Simulate(float step)
        {
            Rigidbody[] bodies = Object.FindObjectsOfType<Rigidbody>();
            foreach (IGrouping<Rigidbody, Rigidbody> group in bodies.GroupBy(JoinedGroups(bodies)))
            {
                float mass = group.Sum(b => b.mass);
                Vector3 force = Vector3.zero, momentum = Vector3.zero;
                float drag = 0f;
                foreach (Rigidbody body in group)
                {
                    force += body.force;
                    momentum += body.mass * body.velocity;
                    drag += body.mass * body.drag / mass;
                    body.force = Vector3.zero;
                }
                Vector3 velocity = (momentum + step * force) * (1f / mass) * Math.Max(0f, 1f - drag * step);
                if (force == Vector3.zero && velocity.magnitude < SLEEP_SPEED)
                {
                    velocity = Vector3.zero;
                }
                foreach (Rigidbody body in group)
                {
                    body.velocity = velocity;
                    body.position += step * velocity;
                }
            }
            Triggers();
        }

        // Bodies joined by a ConfigurableJoint, directly or through others, share one group: its
        // first body.
        static Func<Rigidbody, Rigidbody> JoinedGroups(Rigidbody[] bodies)
        {
            Dictionary<Rigidbody, Rigidbody> root = bodies.ToDictionary(b => b, b => b);
            Rigidbody Find(Rigidbody b) => root[b] == b ? b : Find(root[b]);
            foreach (ConfigurableJoint joint in Object.FindObjectsOfType<ConfigurableJoint>())
            {
                Rigidbody body = joint.GetComponent<Rigidbody>();
                if (body != null && joint.connectedBody != null && root.ContainsKey(joint.connectedBody))
                {
                    root[Find(body)] = Find(joint.connectedBody);
                }
            }
            return Find;
        }

        static void Triggers()
        {
            BoxCollider[] boxes = Object.FindObjectsOfType<BoxCollider>().Where(b => b.enabled).ToArray();
            HashSet<(BoxCollider trigger, BoxCollider other)> now = new HashSet<(BoxCollider, BoxCollider)>();
            foreach (BoxCollider trigger in boxes.Where(b => b.isTrigger))
            {
                Rigidbody own = trigger.attachedRigidbody;
                foreach (BoxCollider other in boxes)
                {
                    Rigidbody body = other.attachedRigidbody;
                    if (body != null && body != own && trigger.Overlaps(other))
                    {
                        now.Add((trigger, other));
                    }
                }
            }
            // Partings go first, so that a trigger still touched by another collider hears of it last.
            foreach ((BoxCollider trigger, BoxCollider other) in touching.Where(p => !now.Contains(p)))
            {
                // Only the trigger's object gets these messages here, unlike Unity, which sends
                // OnTriggerEnter, Stay and Exit to the other collider's object as well.
                trigger.gameObject.SendMessage("OnTriggerExit", other);
            }
            foreach ((BoxCollider trigger, BoxCollider other) in now)
            {
                if (!touching.Contains((trigger, other)))
                {
                    trigger.gameObject.SendMessage("OnTriggerEnter", other);
                }
                trigger.gameObject.SendMessage("OnTriggerStay", other);
            }
            touching = now;
        }

        // The nearest enabled collider, triggers left out, that the ray meets within maxDistance.
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance)
        {
            hit = new RaycastHit();
            float nearest = maxDistance;
            // Unity's Raycast with no query argument hits triggers while
            // Physics.queriesHitTriggers is true, its default; this stub skips them in every case.
            foreach (BoxCollider box in Object.FindObjectsOfType<BoxCollider>().Where(b => b.enabled && !b.isTrigger))
            {
                float enter = Entry(ray, box);
                if (enter <= nearest)
                {
                    nearest = enter;
                    hit.transform = box.transform;
                }
            }
            return hit.transform != null;
        }

        // Where the ray enters the box, by its slabs; infinity when it misses.
        static float Entry(Ray ray, BoxCollider box)
        {
            // Starting enter at 0 makes a ray that starts inside a box hit it at distance 0,
            // unlike Unity, whose ray casts do not detect a collider the origin is inside.
            float enter = 0f, leave = float.PositiveInfinity;
            float[] origin = { ray.origin.x, ray.origin.y, ray.origin.z };
            float[] direction = { ray.direction.x, ray.direction.y, ray.direction.z };
            Vector3 low = box.min, high = box.max;
            float[] min = { low.x, low.y, low.z };
            float[] max = { high.x, high.y, high.z };
            for (int i = 0; i < 3; i++)
            {
                float a = (min[i] - origin[i]) / direction[i];
                float b = (max[i] - origin[i]) / direction[i];
                if (float.IsNaN(a) || float.IsNaN(b))
                {
                    return float.PositiveInfinity;
                }
                enter = Math.Max(enter, Math.Min(a, b));
                leave = Math.Min(leave, Math.Max(a, b));
            }
            return enter <= leave ? enter : float.PositiveInfinity;
        }
    }
}
