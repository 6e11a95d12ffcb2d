// Stand-in for Unity's physics (UnityEngine): rigidbodies integrate their velocities, queries test collider bounds.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }
	public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic }

	public class Rigidbody : Component
	{
		public Vector3 velocity, angularVelocity, centerOfMass, inertiaTensor = Vector3.one;
		public Quaternion inertiaTensorRotation = Quaternion.identity;
		public float mass = 1, drag, angularDrag = 0.05f, maxAngularVelocity = 7;
		public bool useGravity = true, isKinematic, freezeRotation;
		public CollisionDetectionMode collisionDetectionMode;
		internal Vector3 force, torque;
		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
		public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }
		public void AddForce(Vector3 f) { AddForce(f, ForceMode.Force); }
		public void AddForce(Vector3 f, ForceMode mode)
		{
			if (mode == ForceMode.Force) force += f;
			else if (mode == ForceMode.Acceleration) force += f * mass;
			else if (mode == ForceMode.Impulse) velocity += f / mass;
			else velocity += f;
		}
		public void AddForce(float x, float y, float z) { AddForce(new Vector3(x, y, z)); }
		public void AddRelativeForce(Vector3 f) { AddForce(transform.TransformDirection(f)); }
		public void AddRelativeForce(Vector3 f, ForceMode mode) { AddForce(transform.TransformDirection(f), mode); }
		public void AddTorque(Vector3 t) { torque += t; }
		/// <summary>
		/// Every mode but Force adds the full amount to the angular velocity, whereas Unity scales
		/// Acceleration by the step and Impulse by the inertia tensor.
		/// </summary>
		public void AddTorque(Vector3 t, ForceMode mode) { if (mode == ForceMode.Force) torque += t; else angularVelocity += t; }
		public void AddRelativeTorque(Vector3 t) { AddTorque(transform.TransformDirection(t)); }
		public void AddRelativeTorque(Vector3 t, ForceMode mode) { AddTorque(transform.TransformDirection(t), mode); }
		public void AddRelativeTorque(float x, float y, float z) { AddRelativeTorque(new Vector3(x, y, z)); }
		public void AddRelativeTorque(float x, float y, float z, ForceMode mode) { AddRelativeTorque(new Vector3(x, y, z), mode); }
		public void AddExplosionForce(float f, Vector3 p, float radius) { AddExplosionForce(f, p, radius, 0, ForceMode.Force); }
		/// <summary>A push away from the point, fading with distance (radius 0: no fading), lifted by upwardsModifier.</summary>
		public void AddExplosionForce(float f, Vector3 p, float radius, float upwardsModifier, ForceMode mode)
		{
			Vector3 d = transform.position - (p - Vector3.up * upwardsModifier);
			float m = d.magnitude;
			if (radius > 0 && m > radius) return;
			AddForce(d.normalized * f * (radius > 0 ? 1 - m / radius : 1), mode);
		}
		/// <summary>
		/// This moves the transform at once; Unity applies MovePosition during the next physics
		/// step.
		/// </summary>
		public void MovePosition(Vector3 p) { transform.position = p; }
		public void MoveRotation(Quaternion r) { transform.rotation = r; }

		internal void Integrate(float dt)
		{
			if (isKinematic) { force = torque = Vector3.zero; return; }
			velocity += (force / mass + (useGravity ? Physics.gravity : Vector3.zero)) * dt;
			velocity *= Mathf.Clamp01(1 - drag * dt);
			// Torque is divided by mass, so inertiaTensor is never read; Unity divides by the
			// inertia tensor.
			angularVelocity += torque / mass * dt;
			angularVelocity *= Mathf.Clamp01(1 - angularDrag * dt);
			if (angularVelocity.magnitude > maxAngularVelocity) angularVelocity = angularVelocity.normalized * maxAngularVelocity;
			if (freezeRotation) angularVelocity = Vector3.zero;
			transform.position += velocity * dt;
			float w = angularVelocity.magnitude;
			if (w > 0) transform.rotation = Quaternion.AngleAxis(w * dt * Mathf.Rad2Deg, angularVelocity / w) * transform.rotation;
			force = torque = Vector3.zero;
		}
	}

	public class Collider : Component
	{
		public bool enabled = true, isTrigger;
		public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
		public virtual Bounds bounds { get { Vector3 s = transform.lossyScale; return new Bounds(transform.position, new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z))); } }
		public bool Raycast(Ray ray, out RaycastHit hit, float distance) { return Physics.Hit(this, ray, distance, out hit); }
	}
	public class BoxCollider : Collider
	{
		public Vector3 center, size = Vector3.one;
		public override Bounds bounds { get { return new Bounds(transform.TransformPoint(center), Vector3.Scale(size, Abs(transform.lossyScale))); } }
		static Vector3 Abs(Vector3 v) { return new Vector3(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z)); }
	}
	public class SphereCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
		/// <summary>
		/// A cube around the sphere, and the queries and contacts here test only such boxes, so its
		/// corners count, unlike Unity's true sphere shape.
		/// </summary>
		public override Bounds bounds { get { float s = Mathf.Max(Mathf.Abs(transform.lossyScale.x), Mathf.Abs(transform.lossyScale.y), Mathf.Abs(transform.lossyScale.z)); return new Bounds(transform.TransformPoint(center), Vector3.one * radius * 2 * s); } }
	}
	public struct JointSpring { public float spring, damper, targetPosition; }
	public struct WheelFrictionCurve { public float extremumSlip, extremumValue, asymptoteSlip, asymptoteValue, stiffness; }
	public struct WheelHit { public Collider collider; public Vector3 point, normal; public float force; }
	public class WheelCollider : Collider
	{
		public float radius = 0.5f, suspensionDistance = 0.3f, forceAppPointDistance, mass = 20, wheelDampingRate = 0.25f, steerAngle, motorTorque, brakeTorque;
		public JointSpring suspensionSpring = new JointSpring { spring = 35000, damper = 4500, targetPosition = 0.5f };
		/// <summary>
		/// Never read here; Unity's wheel uses these friction curves, while Suspend removes
		/// sideways slip directly.
		/// </summary>
		public WheelFrictionCurve forwardFriction, sidewaysFriction;
		/// <summary>The body's mass shared among its wheels.</summary>
		public float sprungMass { get { Rigidbody r = attachedRigidbody; return r == null ? 0 : r.mass / r.GetComponentsInChildren<WheelCollider>().Length; } }
		public bool isGrounded { get { WheelHit h; return GetGroundHit(out h); } }
		/// <summary>What lies under the wheel within its suspension travel, its own vehicle left out.</summary>
		public bool GetGroundHit(out WheelHit hit)
		{
			hit = new WheelHit();
			Rigidbody own = attachedRigidbody;
			foreach (RaycastHit h in Physics.RaycastAll(new Ray(transform.position, -transform.up), suspensionDistance + radius))
			{
				if (h.collider == this || (own != null && h.collider.attachedRigidbody == own)) continue;
				// force is left at 0 here, unlike Unity's WheelHit, which reports the force at the
				// contact.
				hit = new WheelHit { collider = h.collider, point = h.point, normal = h.normal };
				return true;
			}
			return false;
		}

		/// <summary>Holds the body up with the spring (hard at full compression) and drives, brakes and grips along the ground.</summary>
		internal void Suspend(Rigidbody body, int wheels, float dt)
		{
			WheelHit hit;
			if (!enabled || !GetGroundHit(out hit)) return;
			float compression = suspensionDistance + radius - Vector3.Distance(transform.position, hit.point);
			Vector3 up = hit.normal;
			float share = 1f / wheels;
			if (compression > suspensionDistance)
			{
				body.transform.position += up * (compression - suspensionDistance) * share;
				compression = suspensionDistance;
				if (Vector3.Dot(body.velocity, up) < 0) body.velocity -= up * Vector3.Dot(body.velocity, up) * share;
			}
			body.force += up * (suspensionSpring.spring * compression - suspensionSpring.damper * Vector3.Dot(body.velocity, up));
			Vector3 forward = Quaternion.AngleAxis(steerAngle, up) * transform.forward;
			forward = (forward - up * Vector3.Dot(forward, up)).normalized;
			Vector3 side = Vector3.Cross(up, forward);
			float along = Vector3.Dot(body.velocity, forward);
			float brake = Mathf.Min(brakeTorque / radius * dt / body.mass, Mathf.Abs(along));
			body.velocity += forward * (motorTorque / radius * dt / body.mass - Mathf.Sign(along) * brake);
			body.velocity -= side * Vector3.Dot(body.velocity, side) * share;
		}
	}

	public struct RaycastHit
	{
		public Vector3 point, normal;
		public float distance;
		public Collider collider;
		public Transform transform { get { return collider == null ? null : collider.transform; } }
		public Rigidbody rigidbody { get { return collider == null ? null : collider.attachedRigidbody; } }
	}

	public class ContactPoint { public Vector3 point, normal; }
	public class Collision
	{
		public Collider collider;
		public ContactPoint[] contacts = new ContactPoint[0];
		public Vector3 relativeVelocity;
		public GameObject gameObject { get { return rigidbody != null ? rigidbody.gameObject : collider.gameObject; } }
		public Transform transform { get { return gameObject.transform; } }
		public Rigidbody rigidbody { get { return collider.attachedRigidbody; } }
	}

	public static class Physics
	{
		public static Vector3 gravity = new Vector3(0, -9.81f, 0);
		public const int DefaultRaycastLayers = -5;
		static readonly HashSet<KeyValuePair<Collider, Collider>> touching = new HashSet<KeyValuePair<Collider, Collider>>();
		static readonly HashSet<KeyValuePair<Collider, Collider>> colliding = new HashSet<KeyValuePair<Collider, Collider>>();

		static IEnumerable<Collider> Colliders(int mask)
		{
			return Engine.SceneObjects().Where(g => g.activeInHierarchy && (mask & (1 << g.layer)) != 0)
				.SelectMany(g => g.components.OfType<Collider>()).Where(c => c.enabled && !c.destroyed);
		}
		internal static bool Hit(Collider c, Ray ray, float max, out RaycastHit hit)
		{
			hit = new RaycastHit();
			float d;
			// As in Unity, a ray that starts inside a collider does not hit it.
			if (c.bounds.Contains(ray.origin) || !c.bounds.IntersectRay(ray, out d) || d > max) return false;
			Bounds b = c.bounds;
			Vector3 p = ray.GetPoint(d), normal = -ray.direction;
			for (int i = 0; i < 3; i++)
				if (Mathf.Abs(p[i] - b.max[i]) < 1e-3f) { normal = Vector3.zero; normal[i] = 1; }
				else if (Mathf.Abs(p[i] - b.min[i]) < 1e-3f) { normal = Vector3.zero; normal[i] = -1; }
			hit = new RaycastHit { collider = c, distance = d, point = p, normal = normal };
			return true;
		}
		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			var hits = new List<RaycastHit>();
			// Triggers are always skipped and the result is sorted by distance; Unity's queries
			// hit triggers by default and give RaycastAll results in no set order.
			foreach (Collider c in Colliders(layerMask)) { RaycastHit h; if (!c.isTrigger && Hit(c, ray, maxDistance, out h)) hits.Add(h); }
			return hits.OrderBy(h => h.distance).ToArray();
		}
		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) { return RaycastAll(new Ray(origin, direction), maxDistance, layerMask); }
		public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			RaycastHit[] all = RaycastAll(ray, maxDistance, layerMask);
			hit = all.FirstOrDefault();
			return all.Length > 0;
		}
		public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) { RaycastHit h; return Raycast(ray, out h, maxDistance, layerMask); }
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) { return Raycast(new Ray(origin, direction), out hit, maxDistance, layerMask); }
		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) { RaycastHit h; return Raycast(new Ray(origin, direction), out h, maxDistance, layerMask); }
		public static bool Linecast(Vector3 a, Vector3 b) { return Raycast(a, b - a, (b - a).magnitude); }
		public static bool Linecast(Vector3 a, Vector3 b, out RaycastHit hit) { return Raycast(a, b - a, out hit, (b - a).magnitude); }
		public static Collider[] OverlapSphere(Vector3 p, float radius, int layerMask = DefaultRaycastLayers)
		{
			// A cube of side 2·radius, so colliders in its corners count, unlike Unity's sphere
			// test.
			Bounds sphere = new Bounds(p, Vector3.one * radius * 2);
			return Colliders(layerMask).Where(c => c.bounds.Intersects(sphere)).ToArray();
		}
		// The layer collision matrix: pairs of layers whose colliders pass through each other.
		static readonly HashSet<int> ignoredLayers = new HashSet<int>();
		public static void IgnoreLayerCollision(int a, int b)
		{
			ignoredLayers.Add(a * 32 + b);
			ignoredLayers.Add(b * 32 + a);
		}

		/// <summary>Integrates rigidbodies on their wheels, keeps them out of solid colliders (OnCollisionEnter/Stay/Exit
		/// to both sides) and sends OnTriggerEnter/Exit when bounds start or stop overlapping a trigger.</summary>
		internal static void Step()
		{
			float dt = Time.fixedDeltaTime;
			List<Rigidbody> bodies = Engine.SceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Rigidbody>()).ToList();
			foreach (Rigidbody r in bodies.Where(b => !b.isKinematic))
			{
				WheelCollider[] wheels = r.GetComponentsInChildren<WheelCollider>();
				foreach (WheelCollider w in wheels) w.Suspend(r, wheels.Length, dt);
			}
			foreach (Rigidbody r in bodies) r.Integrate(dt);
			List<Collider> all = Colliders(-1).ToList();
			var hits = new Dictionary<KeyValuePair<Collider, Collider>, Vector3>();
			foreach (Collider c in all.Where(c => !c.isTrigger && !(c is WheelCollider)))
			{
				Rigidbody r = c.attachedRigidbody;
				if (r == null || r.isKinematic) continue;
				foreach (Collider o in all)
				{
					if (o.isTrigger || o is WheelCollider || o.attachedRigidbody == r || ignoredLayers.Contains(c.gameObject.layer * 32 + o.gameObject.layer) || hits.ContainsKey(new KeyValuePair<Collider, Collider>(o, c))) continue;
					Vector3 push;
					if (!Separation(c.bounds, o.bounds, out push)) continue;
					Vector3 relative = r.velocity - (o.attachedRigidbody != null ? o.attachedRigidbody.velocity : Vector3.zero);
					r.transform.position += push;
					Vector3 n = push.normalized;
					if (Vector3.Dot(r.velocity, n) < 0) r.velocity -= n * Vector3.Dot(r.velocity, n);
					hits[new KeyValuePair<Collider, Collider>(c, o)] = relative;
				}
			}
			foreach (var p in hits)
			{
				string message = colliding.Contains(p.Key) ? "OnCollisionStay" : "OnCollisionEnter";
				SendCollision(p.Key.Key, p.Key.Value, message, p.Value);
				SendCollision(p.Key.Value, p.Key.Key, message, -p.Value);
			}
			foreach (var p in colliding.Where(p => !hits.ContainsKey(p)).ToList())
				if (p.Key != null && p.Value != null) { SendCollision(p.Key, p.Value, "OnCollisionExit", Vector3.zero); SendCollision(p.Value, p.Key, "OnCollisionExit", Vector3.zero); }
			colliding.Clear();
			colliding.UnionWith(hits.Keys);
			var now = new HashSet<KeyValuePair<Collider, Collider>>();
			// The layer collision matrix is not checked for triggers here, though in Unity it also
			// governs trigger events.
			foreach (Collider t in all.Where(c => c.isTrigger))
				foreach (Collider c in all)
					if (c != t && c.gameObject != t.gameObject && (c.attachedRigidbody != null || t.attachedRigidbody != null) && c.bounds.Intersects(t.bounds))
						now.Add(new KeyValuePair<Collider, Collider>(t, c));
			// No OnTriggerStay is sent here, unlike Unity, which sends it every step while the
			// overlap lasts.
			foreach (var p in now.Where(p => !touching.Contains(p)).ToList()) { Send(p.Key, "OnTriggerEnter", p.Value); Send(p.Value, "OnTriggerEnter", p.Key); }
			foreach (var p in touching.Where(p => !now.Contains(p)).ToList()) if (p.Key != null && p.Value != null) { Send(p.Key, "OnTriggerExit", p.Value); Send(p.Value, "OnTriggerExit", p.Key); }
			touching.Clear();
			touching.UnionWith(now);
		}
		/// <summary>The shortest move that takes box a out of box b, when they overlap.</summary>
		static bool Separation(Bounds a, Bounds b, out Vector3 push)
		{
			push = Vector3.zero;
			if (!a.Intersects(b)) return false;
			float best = float.MaxValue;
			for (int i = 0; i < 3; i++)
			{
				float up = b.max[i] - a.min[i], down = a.max[i] - b.min[i];
				if (up <= 0 || down <= 0) return false;
				float d = up < down ? up : -down;
				if (Mathf.Abs(d) < best) { best = Mathf.Abs(d); push = Vector3.zero; push[i] = d; }
			}
			return true;
		}
		static void SendCollision(Collider to, Collider other, string message, Vector3 relative)
		{
			Collision collision = new Collision { collider = other, relativeVelocity = relative, contacts = new[] { new ContactPoint { point = (Vector3.Max(to.bounds.min, other.bounds.min) + Vector3.Min(to.bounds.max, other.bounds.max)) / 2, normal = (to.bounds.center - other.bounds.center).normalized } } };
			Send(to, message, collision);
			Rigidbody r = to.attachedRigidbody;
			if (r != null && r.gameObject != to.gameObject) Send(r, message, collision);
		}
		static void Send(Component to, string message, object other)
		{
			foreach (MonoBehaviour b in to.gameObject.components.OfType<MonoBehaviour>().ToList())
				if (b.enabled && !b.destroyed && b.gameObject.activeInHierarchy) Engine.Call(b, message, other, true);
		}
	}

	public static class LayerMask
	{
		// Unity's built-in layers and the project's own (its tag manager settings).
		static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null, "terrain", "flag", "myself", "enemy" };
		public static int NameToLayer(string name) { return System.Array.FindIndex(names, n => string.Equals(n, name, System.StringComparison.OrdinalIgnoreCase)); }
	}
}
