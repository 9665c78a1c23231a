// Stand-in for Unity's physics, without a simulation: rigidbodies and wheel colliders hold their
// values, Physics.Raycast tests a ray against the boxes of the enabled colliders, honouring
// layer masks, and trigger zones are told when a rigidbody's box enters or leaves theirs. That is
// what building by touch, hit-scan weapons and the ambience zones need.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public PhysicMaterial material, sharedMaterial;
        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }

        /// <summary>The box of the collider in its own space.</summary>
        internal virtual Bounds LocalBox { get { return new Bounds(Vector3.zero, Vector3.one); } }

        public Bounds bounds
        {
            get
            {
                var box = LocalBox;
                var b = new Bounds(transform.TransformPoint(box.min), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(transform.TransformPoint(new Vector3((i & 1) == 0 ? box.min.x : box.max.x, (i & 2) == 0 ? box.min.y : box.max.y, (i & 4) == 0 ? box.min.z : box.max.z)));
                return b;
            }
        }

        /// <summary>
        /// The ray meets LocalBox, so spheres, wheels and meshes are hit on their boxes here, not
        /// on their true shapes as in Unity.
        /// </summary>
        public bool Raycast(Ray ray, out RaycastHit hit, float maxDistance)
        {
            hit = default(RaycastHit);
            var origin = transform.InverseTransformPoint(ray.origin);
            var dir = transform.InverseTransformPoint(ray.origin + ray.direction) - origin;
            float d;
            var box = LocalBox;
            if (!box.IntersectRay(new Ray(origin, dir), out d)) return false;
            var local = origin + dir.normalized * d;
            var world = transform.TransformPoint(local);
            var distance = Vector3.Distance(ray.origin, world);
            if (distance > maxDistance) return false;
            var rel = local - box.center;
            int axis = 0; float best = -1;
            for (int i = 0; i < 3; i++)
            {
                var ext = Mathf.Max(box.extents[i], 1e-6f);
                var f = Mathf.Abs(rel[i]) / ext;
                if (f > best) { best = f; axis = i; }
            }
            var n = Vector3.zero; n[axis] = Mathf.Sign(rel[axis]);
            hit = new RaycastHit { point = world, normal = transform.TransformDirection(n).normalized, distance = distance, collider = this };
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        internal override Bounds LocalBox { get { return new Bounds(center, size); } }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        internal override Bounds LocalBox { get { return new Bounds(center, Vector3.one * radius * 2f); } }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
        public bool convex;
        internal override Bounds LocalBox { get { return sharedMesh == null ? new Bounds() : sharedMesh.bounds; } }
    }

    public struct JointSpring { public float spring, damper, targetPosition; }

    public struct WheelFrictionCurve { public float extremumSlip, extremumValue, asymptoteSlip, asymptoteValue, stiffness; }

    public struct WheelHit { public Vector3 point, normal, forwardDir, sidewaysDir; public float force, forwardSlip, sidewaysSlip; public Collider collider; }

    public class WheelCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f, suspensionDistance = 0.3f, mass = 20f, wheelDampingRate = 0.25f, forceAppPointDistance;
        public float motorTorque, brakeTorque, steerAngle;
        public JointSpring suspensionSpring;
        public WheelFrictionCurve forwardFriction, sidewaysFriction;
        /// <summary>
        /// Wheels never touch ground in this stub: rpm stays zero, isGrounded is false and
        /// GetGroundHit finds nothing, where Unity simulates the wheel.
        /// </summary>
        public float rpm { get { return 0f; } }
        public bool isGrounded { get { return false; } }
        public bool GetGroundHit(out WheelHit hit) { hit = default(WheelHit); return false; }
        /// <summary>
        /// The pose is just the centre point and the object's rotation, without the suspension
        /// travel, spin and steering that Unity includes.
        /// </summary>
        public void GetWorldPose(out Vector3 pos, out Quaternion quat) { pos = transform.TransformPoint(center); quat = transform.rotation; }
        internal override Bounds LocalBox { get { return new Bounds(center, Vector3.one * radius * 2f); } }
    }

    public class PhysicMaterial : Object { public float bounciness, dynamicFriction, staticFriction; }

    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }
    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }
    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic }
    public enum RigidbodyConstraints { None = 0, FreezeRotation = 112, FreezeAll = 126 }

    /// <summary>Holds its values; forces change the velocity, but nothing moves by itself.</summary>
    public class Rigidbody : Component
    {
        public float mass = 1f, drag, angularDrag = 0.05f, maxAngularVelocity = 7f, sleepThreshold;
        public bool useGravity = true, isKinematic, detectCollisions = true;
        public Vector3 velocity, angularVelocity, centerOfMass;
        public RigidbodyInterpolation interpolation;
        public CollisionDetectionMode collisionDetectionMode;
        public RigidbodyConstraints constraints;
        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }
        public Vector3 worldCenterOfMass { get { return transform.TransformPoint(centerOfMass); } }
        public void MovePosition(Vector3 p) { transform.position = p; }
        public void MoveRotation(Quaternion q) { transform.rotation = q; }
        public void AddForce(Vector3 f) { AddForce(f, ForceMode.Force); }
        public void AddForce(Vector3 f, ForceMode mode)
        {
            // Velocity changes even when isKinematic is set, and constraints are ignored, unlike
            // Unity, where forces leave a kinematic body alone.
            velocity += mode == ForceMode.Force ? f / mass * Time.fixedDeltaTime : mode == ForceMode.Impulse ? f / mass : mode == ForceMode.Acceleration ? f * Time.fixedDeltaTime : f;
        }
        public void AddRelativeForce(Vector3 f) { AddForce(transform.TransformDirection(f)); }
        /// <summary>
        /// The point is ignored, so no torque results, unlike Unity.
        /// </summary>
        public void AddForceAtPosition(Vector3 f, Vector3 p) { AddForce(f); }
        public void AddForceAtPosition(Vector3 f, Vector3 p, ForceMode mode) { AddForce(f, mode); }
        /// <summary>
        /// Torque is divided by mass here; Unity uses the inertia tensor.
        /// </summary>
        public void AddTorque(Vector3 t) { angularVelocity += t / mass * Time.fixedDeltaTime; }
        public void AddRelativeTorque(Vector3 t) { AddTorque(transform.TransformDirection(t)); }
        /// <summary>
        /// The full force is applied whatever the distance and radius is ignored, while Unity fades
        /// the force and skips bodies beyond the radius.
        /// </summary>
        public void AddExplosionForce(float force, Vector3 at, float radius) { AddForce((position - at).normalized * force); }
        /// <summary>
        /// Angular velocity is left out, unlike Unity.
        /// </summary>
        public Vector3 GetPointVelocity(Vector3 p) { return velocity; }
        public void Sleep() { velocity = Vector3.zero; angularVelocity = Vector3.zero; }
        public void WakeUp() { }
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
        public Transform transform { get { return collider == null ? null : collider.transform; } }
        public Rigidbody rigidbody { get { return collider == null ? null : collider.attachedRigidbody; } }
    }

    public struct ContactPoint { public Vector3 point, normal; }

    public class Collision
    {
        public Vector3 relativeVelocity;
        public Collider collider;
        public ContactPoint[] contacts = new ContactPoint[0];
        public GameObject gameObject { get { return collider == null ? null : collider.gameObject; } }
        public Transform transform { get { return collider == null ? null : collider.transform; } }
        public Rigidbody rigidbody { get { return collider == null ? null : collider.attachedRigidbody; } }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);

        /// <summary>The nearest hit among the enabled colliders of active objects on the mask's layers.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = RaycastAll(ray, maxDistance, layerMask);
            hit = hits.Length > 0 ? hits[0] : default(RaycastHit);
            return hits.Length > 0;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Raycast(new Ray(origin, direction), out hit, maxDistance, layerMask);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit hit;
            return Raycast(new Ray(origin, direction), out hit, maxDistance, layerMask);
        }

        static Dictionary<(Rigidbody body, Collider trigger), Collider> touching = new Dictionary<(Rigidbody, Collider), Collider>();

        /// <summary>Once a step: OnTriggerEnter and OnTriggerExit go to the trigger's object and the
        /// rigidbody's when a rigidbody's collider starts or stops overlapping an enabled collider
        /// marked isTrigger (their boxes), each given the other's collider.</summary>
        internal static void SendTriggers()
        {
            var colliders = Object.FindObjectsOfType<Collider>().Where(c => c.enabled).ToList();
            // Only a non-trigger collider with a rigidbody can set off a trigger here; Unity also
            // reports a trigger that carries the rigidbody itself touching a static collider.
            var bodies = colliders.Where(c => !c.isTrigger && c.attachedRigidbody != null).ToList();
            var now = new Dictionary<(Rigidbody body, Collider trigger), Collider>();
            foreach (var trigger in colliders.Where(c => c.isTrigger))
                foreach (var c in bodies.Where(c => c.attachedRigidbody != trigger.attachedRigidbody))
                    if (!now.ContainsKey((c.attachedRigidbody, trigger)) && c.bounds.Intersects(trigger.bounds)) now[(c.attachedRigidbody, trigger)] = c;
            foreach (var pair in now.Where(p => !touching.ContainsKey(p.Key)).ToList()) Notify(pair.Key.body, pair.Key.trigger, pair.Value, "OnTriggerEnter");
            foreach (var pair in touching.Where(p => !now.ContainsKey(p.Key) && p.Key.body != null && p.Key.trigger != null)) Notify(pair.Key.body, pair.Key.trigger, pair.Value, "OnTriggerExit");
            touching = now;
        }

        static void Notify(Rigidbody body, Collider trigger, Collider other, string message)
        {
            foreach (var mb in trigger.GetComponents<MonoBehaviour>()) Engine.Send(mb, message, other);
            foreach (var mb in body.GetComponents<MonoBehaviour>()) Engine.Send(mb, message, trigger);
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = new List<RaycastHit>();
            foreach (var c in Object.FindObjectsOfType<Collider>())
            {
                RaycastHit h;
                // Trigger colliders are never hit here, whereas Unity's queries hit triggers by
                // default.
                if (c.enabled && !c.isTrigger && (layerMask & (1 << c.gameObject.layer)) != 0 && c.Raycast(ray, out h, maxDistance)) hits.Add(h);
            }
            // Hits come sorted nearest first here; Unity gives no order.
            return hits.OrderBy(h => h.distance).ToArray();
        }
    }

    public struct LayerMask
    {
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Block", "Player", "Enemy", "GUI", "BlockHolder", "Ground", "Weapon", "Bullet" };
        public int value;
        public static int NameToLayer(string name) { return System.Array.IndexOf(names, name); }
        public static string LayerToName(int layer) { return layer >= 0 && layer < names.Length ? names[layer] : ""; }
        public static int GetMask(params string[] layers) { return layers.Aggregate(0, (m, n) => NameToLayer(n) >= 0 ? m | 1 << NameToLayer(n) : m); }
        public static implicit operator int(LayerMask m) { return m.value; }
        public static implicit operator LayerMask(int v) { return new LayerMask { value = v }; }
    }
}
