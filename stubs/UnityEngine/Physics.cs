// Stand-in for the Unity engine: a plain 2D physics for the player's character controller, rays
// and triggers. Colliders are boxes in the XY plane, turned by their transform; z is ignored.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CollisionFlags
    {
        None = 0,
        Sides = 1,
        CollidedSides = 1,
        Above = 2,
        CollidedAbove = 2,
        Below = 4,
        CollidedBelow = 4,
    }

    public abstract class Collider : Component
    {
        public bool isTrigger;
        public bool enabled = true;

        /// <summary>The collider's box: its centre, its unit x axis in the XY plane and its half sizes.</summary>
        internal abstract void GetBox(out Vector3 center, out Vector3 axisX, out Vector3 half);

        public Bounds bounds
        {
            get
            {
                Vector3 center, axisX, half;
                GetBox(out center, out axisX, out half);
                float cos = Mathf.Abs(axisX.x), sin = Mathf.Abs(axisX.y);
                return new Bounds(center, 2 * new Vector3(cos * half.x + sin * half.y, sin * half.x + cos * half.y, half.z));
            }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        /// <summary>
        /// Only the turn of the x axis within the XY plane is kept, so the box is a rectangle.
        /// Unity's BoxCollider is a box oriented in three dimensions.
        /// </summary>
        internal override void GetBox(out Vector3 worldCenter, out Vector3 axisX, out Vector3 half)
        {
            worldCenter = transform.TransformPoint(center);
            Vector3 turned = transform.rotation * Vector3.right;
            axisX = new Vector3(turned.x, turned.y, 0).normalized;
            Vector3 scaled = Vector3.Scale(size, transform.lossyScale) / 2;
            half = new Vector3(Mathf.Abs(scaled.x), Mathf.Abs(scaled.y), Mathf.Abs(scaled.z));
        }
    }

    public class ControllerColliderHit
    {
        public Vector3 point;
        public Vector3 normal;
        public Collider collider;
    }

    public class CharacterController : Collider
    {
        readonly HashSet<Collider> triggersInside = new HashSet<Collider>();

        public float height = 2;
        public float radius = 0.5f;
        public Vector3 center = Vector3.zero;
        /// <summary>
        /// This stub's Move never reads slopeLimit or skinWidth. Unity's controller refuses to
        /// climb slopes steeper than slopeLimit and uses skinWidth as its contact margin.
        /// </summary>
        public float slopeLimit = 45;
        public float skinWidth = 0.08f;
        public CollisionFlags collisionFlags { get; private set; }

        /// <summary>
        /// The controller is an upright, unturned box, radius wide to each side and max(height, 2 ×
        /// radius) tall. Unity's CharacterController is a capsule, so contacts at corners, ledges
        /// and slopes differ.
        /// </summary>
        internal override void GetBox(out Vector3 worldCenter, out Vector3 axisX, out Vector3 half)
        {
            worldCenter = transform.position + center;
            axisX = Vector3.right;
            half = new Vector3(radius, Mathf.Max(height, 2 * radius) / 2, radius);
        }

        /// <summary>
        /// Moves, then pushes out of each solid box the shortest way, sending OnControllerColliderHit
        /// for each; then sends OnTriggerEnter and OnTriggerExit for the triggers entered and left.
        /// </summary>
        public CollisionFlags Move(Vector3 motion)
        {
            // The whole motion is applied before any box is tested, so a step longer than a box is
            // thick can end beyond it. Unity's Move sweeps along the motion and stops at the first
            // contact.
            transform.position += motion;
            CollisionFlags flags = CollisionFlags.None;
            foreach (Collider other in Physics.Colliders(~0))
            {
                Vector3 push;
                if (other == this || other.isTrigger || !Physics.Overlap(this, other, out push))
                    continue;
                // Like Unity's skin, the controller stays a little inside what it touches, so that a
                // resting or sliding contact goes on counting as a collision.
                Vector3 normal = push.normalized;
                transform.position += push - normal * Mathf.Min(push.magnitude, 1e-3f);
                flags |= normal.y > 1e-3f ? CollisionFlags.Below : normal.y < -1e-3f ? CollisionFlags.Above : CollisionFlags.Sides;
                Vector3 boxCenter, axisX, half;
                GetBox(out boxCenter, out axisX, out half);
                Vector3 point = new Vector3(
                    boxCenter.x - (Mathf.Abs(normal.x) > 1e-3f ? Mathf.Sign(normal.x) * half.x : 0),
                    boxCenter.y - (Mathf.Abs(normal.y) > 1e-3f ? Mathf.Sign(normal.y) * half.y : 0),
                    boxCenter.z);
                gameObject.SendMessage("OnControllerColliderHit", new ControllerColliderHit { point = point, normal = normal, collider = other });
            }
            collisionFlags = flags;

            List<Collider> inside = new List<Collider>();
            foreach (Collider other in Physics.Colliders(~0))
            {
                Vector3 push;
                if (other != this && other.isTrigger && Physics.Overlap(this, other, out push))
                    inside.Add(other);
            }
            foreach (Collider other in inside)
                if (triggersInside.Add(other))
                    gameObject.SendMessage("OnTriggerEnter", other);
            foreach (Collider other in new List<Collider>(triggersInside))
                if (!inside.Contains(other) && triggersInside.Remove(other))
                    gameObject.SendMessage("OnTriggerExit", other);
            return flags;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        internal static IEnumerable<Collider> Colliders(int layerMask)
        {
            foreach (GameObject go in EngineLoop.scene.ToArray())
                if (go.active && (layerMask & (1 << go.layer)) != 0)
                    foreach (Component component in go.components.ToArray())
                        if (component is Collider collider && collider.enabled)
                            yield return collider;
        }

        /// <summary>
        /// Whether two boxes overlap, by separating axes; push is the shortest move that takes the
        /// first out of the second.
        /// </summary>
        internal static bool Overlap(Collider first, Collider second, out Vector3 push)
        {
            Vector3 centerA, axisA, halfA, centerB, axisB, halfB;
            first.GetBox(out centerA, out axisA, out halfA);
            second.GetBox(out centerB, out axisB, out halfB);
            Vector3 between = new Vector3(centerB.x - centerA.x, centerB.y - centerA.y, 0);
            push = Vector3.zero;
            float smallest = float.MaxValue;
            foreach (Vector3 axis in new[] { axisA, Perpendicular(axisA), axisB, Perpendicular(axisB) })
            {
                float overlap = Extent(axis, axisA, halfA) + Extent(axis, axisB, halfB) - Mathf.Abs(Vector3.Dot(between, axis));
                if (overlap <= 1e-5f)
                    return false;
                if (overlap < smallest)
                {
                    smallest = overlap;
                    push = axis * (Vector3.Dot(between, axis) > 0 ? -overlap : overlap);
                }
            }
            return true;
        }

        static Vector3 Perpendicular(Vector3 axis) { return new Vector3(-axis.y, axis.x, 0); }

        static float Extent(Vector3 onto, Vector3 axisX, Vector3 half)
        {
            return half.x * Mathf.Abs(Vector3.Dot(onto, axisX)) + half.y * Mathf.Abs(Vector3.Dot(onto, Perpendicular(axisX)));
        }

        /// <summary>
        /// The nearest box on the ray whose layer is in the mask and that does not hold the origin;
        /// triggers are hit too.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = new RaycastHit();
            Vector3 d = new Vector3(direction.x, direction.y, 0).normalized;
            if (d.sqrMagnitude == 0)
                return false;
            bool found = false;
            foreach (Collider collider in Colliders(layerMask))
            {
                Vector3 center, axisX, half;
                collider.GetBox(out center, out axisX, out half);
                Vector3[] axes = { axisX, Perpendicular(axisX) };
                Vector3 offset = new Vector3(origin.x - center.x, origin.y - center.y, 0);
                float enter = float.MinValue, exit = float.MaxValue;
                Vector3 normal = Vector3.zero;
                bool inside = true, missed = false;
                for (int i = 0; i < 2; i++)
                {
                    float o = Vector3.Dot(offset, axes[i]), v = Vector3.Dot(d, axes[i]), h = i == 0 ? half.x : half.y;
                    inside &= Mathf.Abs(o) <= h;
                    if (Mathf.Abs(v) < 1e-9f)
                    {
                        missed |= Mathf.Abs(o) > h;
                        continue;
                    }
                    float near = (-Mathf.Sign(v) * h - o) / v, far = (Mathf.Sign(v) * h - o) / v;
                    if (near > enter)
                    {
                        enter = near;
                        normal = axes[i] * -Mathf.Sign(v);
                    }
                    exit = Mathf.Min(exit, far);
                }
                if (inside || missed || enter > exit || enter < 0 || enter > maxDistance || (found && enter >= hitInfo.distance))
                    continue;
                found = true;
                hitInfo = new RaycastHit { point = origin + d * enter, normal = normal, distance = enter, collider = collider };
            }
            return found;
        }

        /// <summary>A sphere swept along the direction, taken as rays from its front and from either side.</summary>
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask)
        {
            bool found = Raycast(origin, direction, out hitInfo, distance + radius, layerMask);
            if (found)
                hitInfo.distance -= radius;
            Vector3 side = Perpendicular(new Vector3(direction.x, direction.y, 0).normalized) * radius;
            foreach (Vector3 start in new[] { origin + side, origin - side })
            {
                RaycastHit sideHit;
                if (Raycast(start, direction, out sideHit, distance, layerMask) && (!found || sideHit.distance < hitInfo.distance))
                {
                    hitInfo = sideHit;
                    found = true;
                }
            }
            return found;
        }
    }
}
