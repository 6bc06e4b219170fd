// Stand-in for Unity's 2D physics: no simulation and no contact detection. Bodies and joints keep what is set;
// OverlapPoint and CircleCastAll check the active colliders by position and size.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum ForceMode2D { Force = 0, Impulse = 1 }

	public class Rigidbody2D : Component
	{
		public Vector2 velocity { get; set; }
		public float angularVelocity { get; set; }
		public bool isKinematic { get; set; }
		public float mass { get; set; } = 1;
		public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
		{
			if (isKinematic) return;
			// Force mode changes velocity at once by force / mass × fixedDeltaTime; in Unity the
			// force is accumulated and applied in the next physics step.
			velocity += force / Math.Max(mass, 1e-4f) * (mode == ForceMode2D.Force ? Time.fixedDeltaTime : 1);
		}
		/// <summary>
		/// The position is ignored, so no torque is added and angularVelocity never changes, unlike
		/// Unity, which also turns the body when the point is off its centre of mass.
		/// </summary>
		public void AddForceAtPosition(Vector2 force, Vector2 position, ForceMode2D mode = ForceMode2D.Force) => AddForce(force, mode);
	}

	public class Collider2D : Behaviour
	{
		public bool isTrigger { get; set; }
		public Vector2 offset { get; set; }
		public PhysicsMaterial2D sharedMaterial { get; set; }
		public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();
		internal bool Active => this && enabled && gameObject.isLive && gameObject.activeInHierarchy;
		internal Vector2 Center => transform.TransformPoint(offset);
		internal virtual Vector2 HalfSize { get { Vector3 s = transform.lossyScale; return new Vector2(Math.Abs(s.x) * 0.5f, Math.Abs(s.y) * 0.5f); } }
		/// <summary>Distance from the point to the shape (0 inside).</summary>
		internal virtual float Distance(Vector2 p)
		{
			Vector2 c = Center, h = HalfSize;
			float dx = Math.Max(Math.Abs(p.x - c.x) - h.x, 0), dy = Math.Max(Math.Abs(p.y - c.y) - h.y, 0);
			return (float)Math.Sqrt(dx * dx + dy * dy);
		}
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size { get; set; } = Vector2.one;
		internal override Vector2 HalfSize { get { Vector3 s = transform.lossyScale; return new Vector2(Math.Abs(s.x * size.x) * 0.5f, Math.Abs(s.y * size.y) * 0.5f); } }
	}

	public class CircleCollider2D : Collider2D
	{
		public float radius { get; set; } = 0.5f;
		internal override float Distance(Vector2 p)
		{
			Vector3 s = transform.lossyScale;
			return Math.Max((p - Center).magnitude - radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y)), 0);
		}
	}


	public struct ContactPoint2D
	{
		public Vector2 point { get; set; }
	}

	/// <summary>What a collision message carries; the caller (a test or the start) builds it as the engine would on contact.</summary>
	public class Collision2D
	{
		public Collider2D collider { get; set; }
		public Rigidbody2D rigidbody => collider ? collider.attachedRigidbody : null;
		public GameObject gameObject => collider ? collider.gameObject : null;
		public ContactPoint2D[] contacts { get; set; } = new ContactPoint2D[0];
	}

	public struct RaycastHit2D
	{
		public Collider2D collider { get; set; }
		public Vector2 point { get; set; }
		public float distance { get; set; }
	}

	public class Physics2D
	{
		static IEnumerable<Collider2D> Colliders() => Object.FindObjectsOfType<Collider2D>().Where(c => c.Active);
		public static Collider2D OverlapPoint(Vector2 point) => Colliders().FirstOrDefault(c => c.Distance(point) <= 0);
		public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction, float distance = float.PositiveInfinity)
		{
			var hits = new List<RaycastHit2D>();
			Vector2 dir = direction.sqrMagnitude > 0 ? direction / direction.magnitude : Vector2.zero;
			float len = dir == Vector2.zero ? 0 : Math.Min(distance, 1e4f);
			foreach (Collider2D c in Colliders())
			{
				// nearest point of the cast's segment to the collider's centre
				float along = Mathf.Clamp(Vector2.Dot((Vector2)c.Center - origin, dir), 0, len);
				Vector2 p = origin + dir * along;
				if (c.Distance(p) <= radius) hits.Add(new RaycastHit2D { collider = c, point = p, distance = along });
			}
			return hits.OrderBy(h => h.distance).ToArray();
		}
	}

	public class Joint2D : Behaviour
	{
		public Rigidbody2D connectedBody { get; set; }
		public bool enableCollision { get; set; }
	}
	public class AnchoredJoint2D : Joint2D
	{
		public Vector2 anchor { get; set; }
		public Vector2 connectedAnchor { get; set; }
	}
	public struct JointSuspension2D
	{
		public float dampingRatio { get; set; }
		public float frequency { get; set; }
		public float angle { get; set; }
	}
	public struct JointMotor2D
	{
		public float motorSpeed { get; set; }
		public float maxMotorTorque { get; set; }
	}
	public class WheelJoint2D : AnchoredJoint2D
	{
		public JointSuspension2D suspension { get; set; }
		public JointMotor2D motor { get; set; }
		public bool useMotor { get; set; }
	}
	public class DistanceJoint2D : AnchoredJoint2D
	{
		public bool autoConfigureDistance { get; set; } = true;
		public float distance { get; set; } = 1;
		public bool maxDistanceOnly { get; set; }
	}
}
