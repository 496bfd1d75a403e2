// Stand-in for UnityEngine's physics value types (RaycastHit, Collision, ContactPoint, LayerMask, enums); plain data.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }
	public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }
	public enum RigidbodyInterpolation { None = 0, Interpolate = 1, Extrapolate = 2 }
	public enum CollisionDetectionMode { Discrete = 0, Continuous = 1, ContinuousDynamic = 2 }
	public enum PhysicMaterialCombine { Average = 0, Minimum = 2, Multiply = 1, Maximum = 3 }

	[System.Flags]
	public enum RigidbodyConstraints
	{
		None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezePosition = 14,
		FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64, FreezeRotation = 112, FreezeAll = 126
	}

	public class PhysicMaterial : Object
	{
		public float dynamicFriction = 0.6f, staticFriction = 0.6f, bounciness;
		public PhysicMaterialCombine frictionCombine, bounceCombine;
		public PhysicMaterial() { }
		public PhysicMaterial(string name) { this.name = name; }
	}

	public struct RaycastHit
	{
		internal Collider m_Collider;
		internal Vector3 m_Point, m_Normal;
		internal float m_Distance;

		public Vector3 point { get { return m_Point; } set { m_Point = value; } }
		public Vector3 normal { get { return m_Normal; } set { m_Normal = value; } }
		public float distance { get { return m_Distance; } set { m_Distance = value; } }
		public Collider collider { get { return m_Collider; } }
		public Rigidbody rigidbody { get { return m_Collider != null ? m_Collider.attachedRigidbody : null; } }
		// As in Unity: the rigidbody's transform when the collider has one, else the collider's.
		public Transform transform
		{
			get
			{
				Rigidbody body = rigidbody;
				if (body != null) return body.transform;
				if (m_Collider != null) return m_Collider.transform;
				return null;
			}
		}
	}

	public struct ContactPoint
	{
		internal Vector3 m_Point, m_Normal;
		internal Collider m_This, m_Other;
		internal float m_Separation;
		public Vector3 point { get { return m_Point; } }
		public Vector3 normal { get { return m_Normal; } }
		public Collider thisCollider { get { return m_This; } }
		public Collider otherCollider { get { return m_Other; } }
		public float separation { get { return m_Separation; } }
	}

	public class Collision
	{
		internal Collider m_Collider;
		internal ContactPoint[] m_Contacts = new ContactPoint[0];
		internal Vector3 m_RelativeVelocity;

		public Collider collider { get { return m_Collider; } }
		public GameObject gameObject { get { return m_Collider != null ? m_Collider.gameObject : null; } }
		public Rigidbody rigidbody { get { return m_Collider != null ? m_Collider.attachedRigidbody : null; } }
		public Transform transform { get { Rigidbody b = rigidbody; return b != null ? b.transform : (m_Collider != null ? m_Collider.transform : null); } }
		public ContactPoint[] contacts { get { return m_Contacts; } }
		public Vector3 relativeVelocity { get { return m_RelativeVelocity; } }
		/// <summary>
		/// Always zero in this stub; Unity's Collision.impulse gives the total impulse applied to
		/// resolve the contact.
		/// </summary>
		public Vector3 impulse { get { return Vector3.zero; } }
	}

	public struct LayerMask
	{
		int m_Mask;

		// Names of the 32 layers: Unity's built-in ones and the game's layers (index from LayerManager.cs).
		static readonly string[] s_Names = BuildNames();

		/// <summary>
		/// s_Names is never read here, and this stub has no NameToLayer, LayerToName or GetMask,
		/// which Unity's LayerMask provides for turning names into layers and masks.
		/// </summary>
		static string[] BuildNames()
		{
			string[] n = new string[32];
			for (int i = 0; i < 32; i++) n[i] = "";
			n[0] = "Default"; n[1] = "TransparentFX"; n[2] = "Ignore Raycast"; n[4] = "Water"; n[5] = "UI";
			n[8] = "Player"; n[10] = "Spider"; n[11] = "BulletBlocker"; n[12] = "SpecialGrapple"; n[15] = "NonGrapple";
			n[19] = "NormGravZoneVolume"; n[21] = "TransitionTriggers"; n[22] = "PlayerHitbox"; n[24] = "Flag";
			n[25] = "ViewFov"; n[29] = "EquipmentHitbox"; n[30] = "DeployerHitbox"; n[31] = "DefaultIndoors";
			return n;
		}

		public int value { get { return m_Mask; } set { m_Mask = value; } }

		public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
		public static implicit operator LayerMask(int intVal) { LayerMask m; m.m_Mask = intVal; return m; }

		public override string ToString() { return m_Mask.ToString(); }
	}
}
