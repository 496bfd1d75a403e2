// Stand-in for UnityEngine's Collider family; sphere, box and capsule shapes are real (world space from the transform), a MeshCollider is its mesh's bounds box.
using System.Collections.Generic;

namespace UnityEngine
{
	// A collider's shape in world space: kind Core is a segment a-b swept by radius r (sphere when a == b), kind Box an oriented box.
	internal struct WorldShape
	{
		public bool isBox;
		public Vector3 a, b; public float r;
		public Vector3 center; public Quaternion rot; public Vector3 half;
	}

	public class Collider : Component
	{
		[SerializeField] bool m_Enabled = true;
		[SerializeField] bool m_IsTrigger;
		[SerializeField] PhysicMaterial m_Material;

		internal static readonly List<Collider> s_All = new List<Collider>();
		internal readonly int m_Id;
		static int s_NextId;

		public Collider()
		{
			m_Id = ++s_NextId;
			lock (s_All) s_All.Add(this);
		}

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }
		/// <summary>
		/// material and sharedMaterial share one field here; Unity's material getter makes a
		/// per-collider copy of the shared material on first access.
		/// </summary>
		public PhysicMaterial material { get { return m_Material; } set { m_Material = value; } }
		public PhysicMaterial sharedMaterial { get { return m_Material; } set { m_Material = value; } }
		/// <summary>
		/// Starts at 0 here; Unity starts it at the physics default contact offset.
		/// </summary>
		public float contactOffset { get; set; }

		public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }

		// True when the collider takes part in queries and contacts: not destroyed, enabled, its object active.
		internal bool IsLive
		{
			get { return this != null && gameObject != null && m_Enabled && gameObject.activeInHierarchy; }
		}

		internal virtual WorldShape GetShape()
		{
			WorldShape s = new WorldShape();
			s.a = s.b = transform.position;
			return s;
		}

		public Bounds bounds
		{
			get
			{
				WorldShape s = GetShape();
				if (s.isBox)
				{
					Vector3 ex = PhysicsShapes.BoxExtents(s);
					return new Bounds(s.center, ex * 2f);
				}
				Vector3 min = Vector3.Min(s.a, s.b) - Vector3.one * s.r;
				Vector3 max = Vector3.Max(s.a, s.b) + Vector3.one * s.r;
				return new Bounds((min + max) * 0.5f, max - min);
			}
		}

		public Vector3 ClosestPoint(Vector3 position)
		{
			return PhysicsShapes.ClosestPoint(GetShape(), position);
		}

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			if (!IsLive) return false;
			Vector3 dir = ray.direction;
			if (dir.sqrMagnitude < 1e-12f) return false;
			dir.Normalize();
			float t; Vector3 p, n;
			if (PhysicsShapes.Cast(GetShape(), ray.origin, dir, maxDistance, 0f, out t, out p, out n) != 1) return false;
			hitInfo.m_Collider = this; hitInfo.m_Distance = t; hitInfo.m_Point = p; hitInfo.m_Normal = n;
			return true;
		}

		internal static Vector3 AbsScale(Transform t)
		{
			Vector3 s = t.lossyScale;
			return new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z));
		}
	}

	public class SphereCollider : Collider
	{
		[SerializeField] Vector3 m_Center;
		[SerializeField] float m_Radius = 0.5f;
		public Vector3 center { get { return m_Center; } set { m_Center = value; } }
		public float radius { get { return m_Radius; } set { m_Radius = value; } }

		internal override WorldShape GetShape()
		{
			WorldShape s = new WorldShape();
			Vector3 sc = AbsScale(transform);
			s.a = s.b = transform.TransformPoint(m_Center);
			s.r = Mathf.Abs(m_Radius) * Mathf.Max(sc.x, Mathf.Max(sc.y, sc.z));
			return s;
		}
	}

	public class CapsuleCollider : Collider
	{
		[SerializeField] Vector3 m_Center;
		[SerializeField] float m_Radius = 0.5f;
		[SerializeField] float m_Height = 2f;
		[SerializeField] int m_Direction = 1;
		public Vector3 center { get { return m_Center; } set { m_Center = value; } }
		public float radius { get { return m_Radius; } set { m_Radius = value; } }
		public float height { get { return m_Height; } set { m_Height = value; } }
		public int direction { get { return m_Direction; } set { m_Direction = value; } }

		internal override WorldShape GetShape()
		{
			WorldShape s = new WorldShape();
			Vector3 sc = AbsScale(transform);
			Vector3 axis; float along, radial;
			if (m_Direction == 0) { axis = Vector3.right; along = sc.x; radial = Mathf.Max(sc.y, sc.z); }
			else if (m_Direction == 2) { axis = Vector3.forward; along = sc.z; radial = Mathf.Max(sc.x, sc.y); }
			else { axis = Vector3.up; along = sc.y; radial = Mathf.Max(sc.x, sc.z); }
			Vector3 c = transform.TransformPoint(m_Center);
			s.r = Mathf.Abs(m_Radius) * radial;
			float half = Mathf.Max(0f, Mathf.Abs(m_Height) * along * 0.5f - s.r);
			Vector3 w = transform.rotation * axis;
			s.a = c - w * half; s.b = c + w * half;
			return s;
		}
	}

	public class BoxCollider : Collider
	{
		[SerializeField] Vector3 m_Center;
		[SerializeField] Vector3 m_Size = Vector3.one;
		public Vector3 center { get { return m_Center; } set { m_Center = value; } }
		public Vector3 size { get { return m_Size; } set { m_Size = value; } }

		internal override WorldShape GetShape()
		{
			return BoxShape(transform, m_Center, m_Size);
		}

		internal static WorldShape BoxShape(Transform t, Vector3 center, Vector3 size)
		{
			WorldShape s = new WorldShape();
			s.isBox = true;
			s.center = t.TransformPoint(center);
			s.rot = t.rotation;
			s.half = Vector3.Scale(new Vector3(Mathf.Abs(size.x), Mathf.Abs(size.y), Mathf.Abs(size.z)) * 0.5f, AbsScale(t));
			return s;
		}
	}

	// Plain approximation: the mesh collider is the box of its mesh's local bounds.
	public class MeshCollider : Collider
	{
		[SerializeField] Mesh m_Mesh;
		[SerializeField] bool m_Convex;
		public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }
		public bool convex { get { return m_Convex; } set { m_Convex = value; } }

		internal override WorldShape GetShape()
		{
			Bounds b = m_Mesh != null ? m_Mesh.bounds : new Bounds(Vector3.zero, Vector3.zero);
			return BoxCollider.BoxShape(transform, b.center, b.size);
		}
	}
}
