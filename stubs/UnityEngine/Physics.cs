// Stand-in for the engine's physics (the engine is not in the repository), plain, as far as the
// game's jobs need it: gravity, forces and velocities of rigidbodies; contacts of moving bodies
// (taken as spheres) with boxes and spheres, pushed apart, raising OnCollision* with contact
// normals and OnTrigger* for triggers; and Physics.Raycast against colliders.
using System;
using System.Collections.Generic;

namespace UnityEngine {

    public enum ForceMode {
        Force = 0,
        Impulse = 1,
        VelocityChange = 2,
        Acceleration = 5,
    }

    public enum QueryTriggerInteraction {
        UseGlobal = 0,
        Ignore = 1,
        Collide = 2,
    }

    public class Rigidbody : Component {
        public float mass = 1f;
        public float drag;
        public bool useGravity = true;
        public bool isKinematic;
        public Vector3 velocity;
        public Vector3 angularVelocity;

        internal Vector3 m_Force;
        internal bool m_Sleeping;

        public Vector3 position { get { return transform.position; } set { transform.position = value; } }

        public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

        public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }

        public void AddForce(Vector3 force, ForceMode mode) {
            if(isKinematic) return;
            m_Sleeping = false;
            switch(mode) {
                case ForceMode.Force: m_Force += force / mass; break;
                case ForceMode.Acceleration: m_Force += force; break;
                case ForceMode.Impulse: velocity += force / mass; break;
                case ForceMode.VelocityChange: velocity += force; break;
            }
        }

        /// <summary>
        /// A force away from the explosion, falling off linearly to nothing at its radius; the
        /// upwards modifier moves the explosion's centre down by that much.
        /// </summary>
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force) {
            Vector3 centre = explosionPosition - Vector3.up * upwardsModifier;
            Vector3 away = position - centre;
            float distance = away.magnitude;
            if(explosionRadius > 0f && distance > explosionRadius) return;
            float scale = explosionRadius > 0f ? 1f - distance / explosionRadius : 1f;
            AddForce((distance > 0f ? away / distance : Vector3.up) * explosionForce * scale, mode);
        }

        public void MoveRotation(Quaternion newRotation) { rotation = newRotation; }

        /// <summary>
        /// Bodies sleep here only through Sleep and wake only through AddForce, unlike Unity, which
        /// also puts bodies to sleep when they come to rest and wakes them on contact.
        /// </summary>
        public void Sleep() { m_Sleeping = true; }

    }

    public abstract class Collider : Component {
        [SerializeField] private bool m_Enabled = true;
        public bool isTrigger;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }

        public abstract Bounds bounds { get; }

        /// <summary>The point of the collider nearest to a world point (the point itself if inside).</summary>
        public abstract Vector3 ClosestPoint(Vector3 position);

        /// <summary>Where a ray first meets the collider, within maxDistance.</summary>
        internal abstract bool RaycastInternal(Ray ray, float maxDistance, out float distance, out Vector3 normal);

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) {
            float distance;
            Vector3 normal;
            hitInfo = default(RaycastHit);
            if(!RaycastInternal(ray, maxDistance, out distance, out normal)) return false;
            hitInfo = new RaycastHit(this, ray.GetPoint(distance), normal, distance);
            return true;
        }
    }

    public class BoxCollider : Collider {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        private Vector3 HalfExtents { get { return Vector3.Scale(size, transform.lossyScale) * 0.5f; } }

        private Vector3 WorldCenter { get { return transform.TransformPoint(center); } }

        public override Bounds bounds {
            get {
                Vector3 e = HalfExtents;
                Quaternion r = transform.rotation;
                Vector3 ax = r * new Vector3(e.x, 0f, 0f), ay = r * new Vector3(0f, e.y, 0f), az = r * new Vector3(0f, 0f, e.z);
                var extents = new Vector3(Mathf.Abs(ax.x) + Mathf.Abs(ay.x) + Mathf.Abs(az.x), Mathf.Abs(ax.y) + Mathf.Abs(ay.y) + Mathf.Abs(az.y), Mathf.Abs(ax.z) + Mathf.Abs(ay.z) + Mathf.Abs(az.z));
                return new Bounds(WorldCenter, extents * 2f);
            }
        }

        public override Vector3 ClosestPoint(Vector3 position) {
            Quaternion r = transform.rotation;
            Vector3 local = Quaternion.Inverse(r) * (position - WorldCenter);
            Vector3 e = HalfExtents;
            var clamped = new Vector3(Mathf.Clamp(local.x, -e.x, e.x), Mathf.Clamp(local.y, -e.y, e.y), Mathf.Clamp(local.z, -e.z, e.z));
            return WorldCenter + r * clamped;
        }

        /// <summary>
        /// For a point inside the box: the nearest face's outward normal and the depth to it.
        /// </summary>
        internal Vector3 InsideNormal(Vector3 position, out float depth) {
            Quaternion r = transform.rotation;
            Vector3 local = Quaternion.Inverse(r) * (position - WorldCenter);
            Vector3 e = HalfExtents;
            depth = float.MaxValue;
            Vector3 normal = Vector3.up;
            for(int axis = 0; axis < 3; axis++) {
                for(int sign = -1; sign <= 1; sign += 2) {
                    float d = e[axis] - sign * local[axis];
                    if(d < depth) {
                        depth = d;
                        normal = Vector3.zero;
                        normal[axis] = sign;
                    }
                }
            }
            return r * normal;
        }

        internal override bool RaycastInternal(Ray ray, float maxDistance, out float distance, out Vector3 normal) {
            Quaternion r = transform.rotation, inverse = Quaternion.Inverse(r);
            Vector3 origin = inverse * (ray.origin - WorldCenter), direction = inverse * ray.direction;
            Vector3 e = HalfExtents;
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            int nearAxis = -1;
            float nearSign = 0f;
            distance = 0f;
            normal = Vector3.zero;
            for(int axis = 0; axis < 3; axis++) {
                if(Mathf.Abs(direction[axis]) < 1E-08f) {
                    if(origin[axis] < -e[axis] || origin[axis] > e[axis]) return false;
                    continue;
                }
                float t1 = (-e[axis] - origin[axis]) / direction[axis], t2 = (e[axis] - origin[axis]) / direction[axis];
                float sign = -1f;
                if(t1 > t2) { float t = t1; t1 = t2; t2 = t; sign = 1f; }
                if(t1 > near) { near = t1; nearAxis = axis; nearSign = sign; }
                if(t2 < far) far = t2;
                if(near > far || far < 0f) return false;
            }
            if(near < 0f || nearAxis < 0 || near > maxDistance) return false;
            distance = near;
            Vector3 n = Vector3.zero;
            n[nearAxis] = nearSign;
            normal = r * n;
            return true;
        }
    }

    public class SphereCollider : Collider {
        public Vector3 center;
        public float radius = 0.5f;

        internal Vector3 WorldCenter { get { return transform.TransformPoint(center); } }

        internal float WorldRadius {
            get { Vector3 s = transform.lossyScale; return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z))); }
        }

        public override Bounds bounds { get { return new Bounds(WorldCenter, Vector3.one * WorldRadius * 2f); } }

        public override Vector3 ClosestPoint(Vector3 position) {
            Vector3 offset = position - WorldCenter;
            return offset.magnitude <= WorldRadius ? position : WorldCenter + offset.normalized * WorldRadius;
        }

        /// <summary>
        /// A ray that starts inside the sphere hits it here at distance zero, unlike Unity, where a
        /// raycast does not detect a collider that contains its origin.
        /// </summary>
        internal override bool RaycastInternal(Ray ray, float maxDistance, out float distance, out Vector3 normal) {
            Vector3 m = ray.origin - WorldCenter;
            float b = Vector3.Dot(m, ray.direction), c = Vector3.Dot(m, m) - WorldRadius * WorldRadius;
            distance = 0f;
            normal = Vector3.zero;
            if(c > 0f && b > 0f) return false;
            float discriminant = b * b - c;
            if(discriminant < 0f) return false;
            distance = Mathf.Max(0f, -b - Mathf.Sqrt(discriminant));
            if(distance > maxDistance) return false;
            normal = (ray.GetPoint(distance) - WorldCenter).normalized;
            return true;
        }
    }

    public struct RaycastHit {
        private readonly Collider m_Collider;

        public Vector3 point;
        public Vector3 normal;
        public float distance;

        internal RaycastHit(Collider collider, Vector3 point, Vector3 normal, float distance) {
            m_Collider = collider;
            this.point = point;
            this.normal = normal;
            this.distance = distance;
        }

        public Collider collider { get { return m_Collider; } }
        public Transform transform { get { return m_Collider != null ? m_Collider.transform : null; } }
        public Rigidbody rigidbody { get { return m_Collider != null ? m_Collider.attachedRigidbody : null; } }
    }

    public struct ContactPoint {
        public Vector3 point;
        public Vector3 normal;
        public Collider thisCollider;
        public Collider otherCollider;
    }

    /// <summary>
    /// A contact as the receiving object sees it: the other object, and normals pointing from the
    /// other object towards the receiver.
    /// </summary>
    public class Collision {
        public Collider collider { get; internal set; }
        public ContactPoint[] contacts { get; internal set; }
        public Vector3 relativeVelocity { get; internal set; }
        public GameObject gameObject { get { return collider.gameObject; } }
        public Transform transform { get { return collider.transform; } }
        public Rigidbody rigidbody { get { return collider.attachedRigidbody; } }
    }

    public static class Physics {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public const int IgnoreRaycastLayer = 1 << 2;

        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
        public static bool queriesHitTriggers = true;

        private static HashSet<(Collider, Collider)> s_Touching = new HashSet<(Collider, Collider)>();
        private static readonly HashSet<(int, int)> s_IgnoredLayers = new HashSet<(int, int)>();
        private static HashSet<(Collider, Collider)> s_Overlapping = new HashSet<(Collider, Collider)>();

        public static bool Raycast(Vector3 origin, Vector3 direction) {
            RaycastHit hit;
            return Raycast(new Ray(origin, direction), out hit, float.PositiveInfinity, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) {
            return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        /// <summary>
        /// The nearest hit of enabled colliders on active objects in the layer mask.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) {
            bool hitTriggers = queryTriggerInteraction == QueryTriggerInteraction.Collide || queryTriggerInteraction == QueryTriggerInteraction.UseGlobal && queriesHitTriggers;
            hitInfo = default(RaycastHit);
            bool found = false;
            foreach(Collider c in Colliders()) {
                if((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if(c.isTrigger && !hitTriggers) continue;
                RaycastHit hit;
                if(c.Raycast(ray, out hit, maxDistance) && (!found || hit.distance < hitInfo.distance)) {
                    hitInfo = hit;
                    found = true;
                }
            }
            return found;
        }

        /// <summary>
        /// The layer collision matrix of the project's settings: colliders on two ignored layers
        /// pass through each other (raycasts still see both).
        /// </summary>
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true) {
            if(ignore) { s_IgnoredLayers.Add((layer1, layer2)); s_IgnoredLayers.Add((layer2, layer1)); }
            else { s_IgnoredLayers.Remove((layer1, layer2)); s_IgnoredLayers.Remove((layer2, layer1)); }
        }

        public static bool GetIgnoreLayerCollision(int layer1, int layer2) { return s_IgnoredLayers.Contains((layer1, layer2)); }

        private static List<Collider> Colliders() {
            var list = new List<Collider>();
            foreach(Collider c in Object.FindObjectsOfType<Collider>()) {
                if(c.enabled) list.Add(c);
            }
            return list;
        }

        /// <summary>
        /// One fixed step: move the bodies, resolve their contacts, send the messages.
        /// </summary>
        internal static void Simulate(float dt) {
            List<Collider> colliders = Colliders();
            var bodies = new List<Rigidbody>(Object.FindObjectsOfType<Rigidbody>());
            foreach(Rigidbody body in bodies) {
                if(body.isKinematic || body.m_Sleeping) { body.m_Force = Vector3.zero; continue; }
                if(body.useGravity) body.velocity += gravity * dt;
                body.velocity += body.m_Force * dt;
                body.m_Force = Vector3.zero;
                if(body.drag > 0f) body.velocity *= 1f / (1f + body.drag * dt);
                body.position += body.velocity * dt;
                // Angular velocity never decays here, unlike Unity, whose rigidbodies have an
                // angular drag of 0.05 by default.
                if(body.angularVelocity.sqrMagnitude > 0f) {
                    body.rotation = Quaternion.AngleAxis(body.angularVelocity.magnitude * dt * Mathf.Rad2Deg, body.angularVelocity) * body.rotation;
                }
            }

            var touching = new Dictionary<(Collider, Collider), Collision[]>();
            var overlapping = new HashSet<(Collider, Collider)>();
            foreach(Collider mover in colliders) {
                Rigidbody body = mover.attachedRigidbody;
                if(body == null) continue;
                foreach(Collider other in colliders) {
                    if(other == mover || other.attachedRigidbody == body) continue;
                    Rigidbody otherBody = other.attachedRigidbody;
                    // Each pair of two bodies is looked at once.
                    if(otherBody != null && other.GetInstanceID() < mover.GetInstanceID()) continue;
                    if(GetIgnoreLayerCollision(mover.gameObject.layer, other.gameObject.layer)) continue;
                    Vector3 normal, point;
                    float depth;
                    if(!Contact(mover, other, out normal, out point, out depth)) continue;
                    if(mover.isTrigger || other.isTrigger) {
                        overlapping.Add((mover, other));
                        continue;
                    }
                    // A kinematic body meeting a collider with no body or another kinematic body
                    // is not moved by Resolve, yet OnCollision* is still sent. Unity sends
                    // collision events only when one of the two has a non-kinematic rigidbody.
                    Resolve(body, otherBody, normal, depth);
                    touching[(mover, other)] = new[] {
                        new Collision { collider = other, contacts = new[] { new ContactPoint { point = point, normal = normal, thisCollider = mover, otherCollider = other } }, relativeVelocity = body.velocity - (otherBody != null ? otherBody.velocity : Vector3.zero) },
                        new Collision { collider = mover, contacts = new[] { new ContactPoint { point = point, normal = -normal, thisCollider = other, otherCollider = mover } }, relativeVelocity = (otherBody != null ? otherBody.velocity : Vector3.zero) - body.velocity },
                    };
                }
            }

            foreach(var pair in touching) {
                string message = s_Touching.Contains(pair.Key) ? "OnCollisionStay" : "OnCollisionEnter";
                Send(pair.Key.Item1, message, pair.Value[0]);
                Send(pair.Key.Item2, message, pair.Value[1]);
            }
            foreach(var pair in s_Touching) {
                if(touching.ContainsKey(pair) || pair.Item1 == null || pair.Item2 == null) continue;
                Send(pair.Item1, "OnCollisionExit", new Collision { collider = pair.Item2, contacts = new ContactPoint[0] });
                Send(pair.Item2, "OnCollisionExit", new Collision { collider = pair.Item1, contacts = new ContactPoint[0] });
            }
            foreach(var pair in overlapping) {
                string message = s_Overlapping.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter";
                Send(pair.Item1, message, pair.Item2);
                Send(pair.Item2, message, pair.Item1);
            }
            foreach(var pair in s_Overlapping) {
                if(overlapping.Contains(pair) || pair.Item1 == null || pair.Item2 == null) continue;
                Send(pair.Item1, "OnTriggerExit", pair.Item2);
                Send(pair.Item2, "OnTriggerExit", pair.Item1);
            }
            s_Touching = new HashSet<(Collider, Collider)>(touching.Keys);
            s_Overlapping = overlapping;
        }

        /// <summary>
        /// Whether two colliders meet; the normal points from other towards mover. A moving body's
        /// collider is taken as its bounding sphere unless it is a sphere.
        /// </summary>
        private static bool Contact(Collider mover, Collider other, out Vector3 normal, out Vector3 point, out float depth) {
            Bounds moverBounds = mover.bounds;
            var sphere = mover as SphereCollider;
            Vector3 centre = sphere != null ? sphere.WorldCenter : moverBounds.center;
            float radius = sphere != null ? sphere.WorldRadius : moverBounds.extents.magnitude;
            normal = Vector3.up;
            point = centre;
            depth = 0f;

            var otherSphere = other as SphereCollider;
            if(otherSphere != null) {
                Vector3 offset = centre - otherSphere.WorldCenter;
                float distance = offset.magnitude, reach = radius + otherSphere.WorldRadius;
                if(distance >= reach) return false;
                normal = distance > 0f ? offset / distance : Vector3.up;
                depth = reach - distance;
                point = otherSphere.WorldCenter + normal * otherSphere.WorldRadius;
                return true;
            }
            var box = other as BoxCollider;
            if(box != null) {
                Vector3 closest = box.ClosestPoint(centre);
                Vector3 offset = centre - closest;
                float distance = offset.magnitude;
                if(distance >= radius) return false;
                if(distance > 1E-06f) {
                    normal = offset / distance;
                    depth = radius - distance;
                } else {
                    float inside;
                    normal = box.InsideNormal(centre, out inside);
                    depth = inside + radius;
                }
                point = closest;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Contacts only push the bodies apart and cancel or share their speed along the normal,
        /// with no friction or bounce. In Unity, colliders without a material use a default
        /// material that has friction.
        /// </summary>
        private static void Resolve(Rigidbody body, Rigidbody otherBody, Vector3 normal, float depth) {
            bool otherMoves = otherBody != null && !otherBody.isKinematic;
            if(body.isKinematic) {
                if(!otherMoves) return;
                otherBody.position -= normal * depth;
                RemoveApproach(otherBody, -normal);
                return;
            }
            if(otherMoves) {
                body.position += normal * depth * 0.5f;
                otherBody.position -= normal * depth * 0.5f;
                // The bodies share their speed along the normal, by mass.
                float v1 = Vector3.Dot(body.velocity, normal), v2 = Vector3.Dot(otherBody.velocity, normal);
                if(v1 - v2 < 0f) {
                    float shared = (v1 * body.mass + v2 * otherBody.mass) / (body.mass + otherBody.mass);
                    body.velocity += normal * (shared - v1);
                    otherBody.velocity += normal * (shared - v2);
                }
                return;
            }
            body.position += normal * depth;
            RemoveApproach(body, normal);
        }

        private static void RemoveApproach(Rigidbody body, Vector3 normal) {
            float approach = Vector3.Dot(body.velocity, normal);
            if(approach < 0f) body.velocity -= normal * approach;
        }

        /// <summary>
        /// A physics message goes to the collider's object and, if different, its body's object.
        /// </summary>
        private static void Send(Collider receiver, string message, object argument) {
            if(receiver == null) return;
            var targets = new List<GameObject> { receiver.gameObject };
            Rigidbody body = receiver.attachedRigidbody;
            if(body != null && body.gameObject != receiver.gameObject) targets.Add(body.gameObject);
            foreach(GameObject go in targets) {
                if(!go.activeInHierarchy) continue;
                foreach(MonoBehaviour behaviour in go.GetComponents<MonoBehaviour>()) {
                    // Disabled scripts get no physics message in this stub, unlike Unity, which
                    // sends collision and trigger events to disabled MonoBehaviours as well.
                    if(behaviour.enabled) behaviour.SendMessageInternal(message, argument);
                }
            }
        }
    }
}
