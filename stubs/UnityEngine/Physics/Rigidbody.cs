// Stand-in for UnityEngine's Rigidbody: integrates velocity each fixed step (gravity, drag, forces, constraints); no collision response.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Rigidbody : Component
	{
		[SerializeField] float m_Mass = 1f;
		[SerializeField] float m_Drag;
		[SerializeField] float m_AngularDrag = 0.05f;
		[SerializeField] bool m_UseGravity = true;
		[SerializeField] bool m_IsKinematic;
		[SerializeField] RigidbodyConstraints m_Constraints;
		[SerializeField] RigidbodyInterpolation m_Interpolation;
		[SerializeField] CollisionDetectionMode m_CollisionDetection;
		[SerializeField] bool m_DetectCollisions = true;

		Vector3 m_Velocity, m_AngularVelocity;
		// Forces gathered since the last step: as acceleration (per second) and as immediate velocity change.
		Vector3 m_Accel, m_DeltaV, m_AngAccel, m_DeltaW;
		bool m_HasMovePos, m_HasMoveRot;
		Vector3 m_MovePos;
		Quaternion m_MoveRot;

		internal static readonly List<Rigidbody> s_All = new List<Rigidbody>();

		public Rigidbody()
		{
			lock (s_All) s_All.Add(this);
		}

		public float mass { get { return m_Mass; } set { m_Mass = Mathf.Max(value, 1e-7f); } }
		public float drag { get { return m_Drag; } set { m_Drag = value; } }
		public float angularDrag { get { return m_AngularDrag; } set { m_AngularDrag = value; } }
		public bool useGravity { get { return m_UseGravity; } set { m_UseGravity = value; } }
		public bool isKinematic { get { return m_IsKinematic; } set { m_IsKinematic = value; } }
		public bool detectCollisions { get { return m_DetectCollisions; } set { m_DetectCollisions = value; } }
		public RigidbodyConstraints constraints { get { return m_Constraints; } set { m_Constraints = value; } }
		public bool freezeRotation
		{
			get { return (m_Constraints & RigidbodyConstraints.FreezeRotation) == RigidbodyConstraints.FreezeRotation; }
			set { m_Constraints = value ? (m_Constraints | RigidbodyConstraints.FreezeRotation) : (m_Constraints & ~RigidbodyConstraints.FreezeRotation); }
		}
		public RigidbodyInterpolation interpolation { get { return m_Interpolation; } set { m_Interpolation = value; } }
		/// <summary>
		/// Interpolation and collision detection mode are only stored; Step ignores both and moves
		/// the body without a sweep, so unlike Unity's Continuous modes a fast body can pass a thin
		/// collider in one step.
		/// </summary>
		public CollisionDetectionMode collisionDetectionMode { get { return m_CollisionDetection; } set { m_CollisionDetection = value; } }
		public float maxAngularVelocity { get; set; } = 7f;
		public Vector3 velocity { get { return m_Velocity; } set { m_Velocity = value; } }
		public Vector3 angularVelocity { get { return m_AngularVelocity; } set { m_AngularVelocity = value; } }
		public Vector3 centerOfMass { get; set; }
		public Vector3 worldCenterOfMass { get { return transform.TransformPoint(centerOfMass); } }
		/// <summary>
		/// Writes the transform at once; in Unity, setting Rigidbody.position moves the body and
		/// the transform follows only after the next physics step.
		/// </summary>
		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
		public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

		public void MoveRotation(Quaternion rot) { m_MoveRot = rot; m_HasMoveRot = true; }

		static void Apply(Vector3 v, ForceMode mode, float mass, ref Vector3 accel, ref Vector3 delta)
		{
			switch (mode)
			{
				case ForceMode.Force: accel += v / mass; break;
				case ForceMode.Acceleration: accel += v; break;
				case ForceMode.Impulse: delta += v / mass; break;
				default: delta += v; break;
			}
		}

		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
		{
			if (!m_IsKinematic) Apply(force, mode, m_Mass, ref m_Accel, ref m_DeltaV);
		}
		public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force) { AddForce(new Vector3(x, y, z), mode); }

		// Torque uses a plain inertia of `mass` about every axis.
		public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
		{
			if (!m_IsKinematic) Apply(torque, mode, m_Mass, ref m_AngAccel, ref m_DeltaW);
		}

		static Vector3 Freeze(Vector3 v, RigidbodyConstraints c, RigidbodyConstraints fx, RigidbodyConstraints fy, RigidbodyConstraints fz)
		{
			if ((c & fx) != 0) v.x = 0f;
			if ((c & fy) != 0) v.y = 0f;
			if ((c & fz) != 0) v.z = 0f;
			return v;
		}

		// One fixed step of this body (called by Physics.Step).
		internal void Step(float dt)
		{
			Transform t = transform;
			// This stub has no MovePosition, which Unity's Rigidbody has, so nothing sets
			// m_HasMovePos and this branch never runs.
			if (m_HasMovePos) { t.position = m_MovePos; m_HasMovePos = false; }
			if (m_HasMoveRot) { t.rotation = m_MoveRot; m_HasMoveRot = false; }
			if (m_IsKinematic)
			{
				m_Accel = m_DeltaV = m_AngAccel = m_DeltaW = Vector3.zero;
				return;
			}
			Vector3 v = m_Velocity + m_Accel * dt + m_DeltaV;
			if (m_UseGravity) v += Physics.gravity * dt;
			v *= Mathf.Max(0f, 1f - m_Drag * dt);
			v = Freeze(v, m_Constraints, RigidbodyConstraints.FreezePositionX, RigidbodyConstraints.FreezePositionY, RigidbodyConstraints.FreezePositionZ);
			Vector3 w = m_AngularVelocity + m_AngAccel * dt + m_DeltaW;
			w *= Mathf.Max(0f, 1f - m_AngularDrag * dt);
			if (w.magnitude > maxAngularVelocity) w = w.normalized * maxAngularVelocity;
			w = Freeze(w, m_Constraints, RigidbodyConstraints.FreezeRotationX, RigidbodyConstraints.FreezeRotationY, RigidbodyConstraints.FreezeRotationZ);
			m_Accel = m_DeltaV = m_AngAccel = m_DeltaW = Vector3.zero;
			m_Velocity = v;
			m_AngularVelocity = w;
			if (v != Vector3.zero) t.position = t.position + v * dt;
			float angle = w.magnitude * dt * Mathf.Rad2Deg;
			if (angle > 0f) t.rotation = Quaternion.AngleAxis(angle, w.normalized) * t.rotation;
		}
	}
}
