// Stand-in for the contact solving of Unity's physics engine, kept plain: after each fixed step a moving body's
// sphere or capsule colliders are pushed out of the static (or kinematic) colliders they sank into, and the
// body loses its velocity into those surfaces. No friction, bounce, rotation or body-against-body response.
using System.Collections.Generic;

namespace UnityEngine
{
	internal static class CollisionResponse
	{
		// What is left sunk in, so the contact still counts (as Unity's contact offset keeps it).
		const float Skin = 0.005f;

		internal static void Resolve(List<Collider> live)
		{
			int n = live.Count;
			Rigidbody[] rb = new Rigidbody[n];
			for (int i = 0; i < n; i++) rb[i] = live[i].isTrigger ? null : live[i].attachedRigidbody;
			for (int i = 0; i < n; i++)
			{
				Rigidbody body = rb[i];
				Collider own = live[i];
				if (body == null || body.isKinematic || !body.detectCollisions) continue;
				for (int j = 0; j < n; j++)
				{
					Collider other = live[j];
					if (j == i || other.isTrigger || (rb[j] != null && !rb[j].isKinematic)) continue;
					if (Physics.GetIgnoreLayerCollision(own.gameObject.layer, other.gameObject.layer) || Physics.GetIgnoreCollision(own, other)) continue;
					WorldShape s = own.GetShape();
					if (s.isBox || !own.bounds.Intersects(other.bounds)) continue;
					Vector3 normal; float depth;
					if (!Penetration(s, other.GetShape(), out normal, out depth) || depth <= Skin) continue;
					body.transform.position += normal * (depth - Skin);
					float into = Vector3.Dot(body.velocity, normal);
					if (into < 0f) body.velocity -= normal * into;
				}
			}
		}

		// How deep the sphere/capsule core sank into the other shape, and the way out (unit normal).
		static bool Penetration(WorldShape core, WorldShape other, out Vector3 normal, out float depth)
		{
			normal = Vector3.up; depth = 0f;
			Vector3 q = PhysicsShapes.ClosestOnSegment(core.a, core.b, other.isBox ? other.center : (other.a + other.b) * 0.5f), p = q;
			for (int i = 0; i < 5; i++)
			{
				p = other.isBox ? PhysicsShapes.ClosestOnBox(other, q) : PhysicsShapes.ClosestOnSegment(other.a, other.b, q);
				q = PhysicsShapes.ClosestOnSegment(core.a, core.b, p);
			}
			p = other.isBox ? PhysicsShapes.ClosestOnBox(other, q) : PhysicsShapes.ClosestOnSegment(other.a, other.b, q);
			Vector3 d = q - p;
			float dist = d.magnitude, reach = core.r + (other.isBox ? 0f : other.r);
			if (dist > 1e-5f)
			{
				normal = d / dist;
				depth = reach - dist;
				return depth > 0f;
			}
			if (!other.isBox) return false;
			// The core's centre line is inside the box: leave by the nearest face.
			Vector3 l = Quaternion.Inverse(other.rot) * (q - other.center);
			float[] slack = { other.half.x - Mathf.Abs(l.x), other.half.y - Mathf.Abs(l.y), other.half.z - Mathf.Abs(l.z) };
			int axis = slack[0] < slack[1] ? (slack[0] < slack[2] ? 0 : 2) : (slack[1] < slack[2] ? 1 : 2);
			float sign = (axis == 0 ? l.x : axis == 1 ? l.y : l.z) < 0f ? -1f : 1f;
			normal = other.rot * ((axis == 0 ? Vector3.right : axis == 1 ? Vector3.up : Vector3.forward) * sign);
			depth = slack[axis] + core.r;
			return true;
		}
	}
}
