// Stand-in helper for UnityEngine's physics engine: the shape maths behind ray/sphere casts, closest points and overlaps (real geometry).
namespace UnityEngine
{
	internal static class PhysicsShapes
	{
		static float Get(Vector3 v, int i) { return i == 0 ? v.x : (i == 1 ? v.y : v.z); }
		static Vector3 Axis(int i) { return i == 0 ? Vector3.right : (i == 1 ? Vector3.up : Vector3.forward); }

		internal static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
		{
			Vector3 ab = b - a;
			float len2 = Vector3.Dot(ab, ab);
			if (len2 < 1e-12f) return a;
			float t = Mathf.Clamp01(Vector3.Dot(p - a, ab) / len2);
			return a + ab * t;
		}

		internal static Vector3 ClosestOnBox(WorldShape s, Vector3 p)
		{
			Vector3 l = Quaternion.Inverse(s.rot) * (p - s.center);
			l = new Vector3(Mathf.Clamp(l.x, -s.half.x, s.half.x), Mathf.Clamp(l.y, -s.half.y, s.half.y), Mathf.Clamp(l.z, -s.half.z, s.half.z));
			return s.center + s.rot * l;
		}

		// Unity's Collider.ClosestPoint: the point itself when inside.
		internal static Vector3 ClosestPoint(WorldShape s, Vector3 p)
		{
			if (s.isBox) return ClosestOnBox(s, p);
			Vector3 q = ClosestOnSegment(s.a, s.b, p);
			Vector3 d = p - q;
			if (d.magnitude <= s.r) return p;
			return q + d.normalized * s.r;
		}

		internal static float Distance(WorldShape s, Vector3 p)
		{
			return (p - ClosestPoint(s, p)).magnitude;
		}

		internal static Vector3 BoxExtents(WorldShape s)
		{
			Vector3 x = s.rot * Vector3.right, y = s.rot * Vector3.up, z = s.rot * Vector3.forward;
			return new Vector3(
				Mathf.Abs(x.x) * s.half.x + Mathf.Abs(y.x) * s.half.y + Mathf.Abs(z.x) * s.half.z,
				Mathf.Abs(x.y) * s.half.x + Mathf.Abs(y.y) * s.half.y + Mathf.Abs(z.y) * s.half.z,
				Mathf.Abs(x.z) * s.half.x + Mathf.Abs(y.z) * s.half.y + Mathf.Abs(z.z) * s.half.z);
		}

		static float SphereEntry(Vector3 o, Vector3 d, Vector3 c, float r)
		{
			Vector3 oc = o - c;
			float b = Vector3.Dot(oc, d), cc = Vector3.Dot(oc, oc) - r * r;
			float h = b * b - cc;
			if (h < 0f) return -1f;
			return -b - Mathf.Sqrt(h);
		}

		// Sweeps a sphere of radius `inflate` (0 = a ray) from o along unit d up to max.
		// Returns 0 miss, 1 hit (t, surface point, normal), 2 already overlapping at the start.
		internal static int Cast(WorldShape s, Vector3 o, Vector3 d, float max, float inflate, out float t, out Vector3 point, out Vector3 normal)
		{
			t = 0f; point = Vector3.zero; normal = Vector3.zero;
			if (Distance(s, o) <= inflate) return 2;
			if (s.isBox)
			{
				Quaternion inv = Quaternion.Inverse(s.rot);
				Vector3 lo = inv * (o - s.center), ld = inv * d;
				float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
				int axis = -1; float sign = 1f;
				for (int i = 0; i < 3; i++)
				{
					float h = Get(s.half, i) + inflate, oi = Get(lo, i), di = Get(ld, i);
					if (Mathf.Abs(di) < 1e-9f)
					{
						if (oi < -h || oi > h) return 0;
						continue;
					}
					float t1 = (-h - oi) / di, t2 = (h - oi) / di, sg = -1f;
					if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; sg = 1f; }
					if (t1 > tmin) { tmin = t1; axis = i; sign = sg; }
					if (t2 < tmax) tmax = t2;
					if (tmin > tmax) return 0;
				}
				if (axis < 0 || tmin < 0f || tmin > max) return 0;
				t = tmin;
				Vector3 face = s.rot * (Axis(axis) * sign);
				Vector3 c = o + d * t;
				point = ClosestOnBox(s, c);
				normal = c - point;
				normal = normal.sqrMagnitude > 1e-10f ? normal.normalized : face;
				return 1;
			}
			float R = s.r + inflate, best = float.PositiveInfinity;
			float ta = SphereEntry(o, d, s.a, R);
			if (ta >= 0f) best = ta;
			float tb = SphereEntry(o, d, s.b, R);
			if (tb >= 0f && tb < best) best = tb;
			Vector3 ba = s.b - s.a, oa = o - s.a;
			float baba = Vector3.Dot(ba, ba), bard = Vector3.Dot(ba, d), baoa = Vector3.Dot(ba, oa);
			float A = baba - bard * bard;
			if (baba > 1e-12f && A > 1e-9f)
			{
				float B = baba * Vector3.Dot(d, oa) - baoa * bard;
				float C = baba * Vector3.Dot(oa, oa) - baoa * baoa - R * R * baba;
				float h = B * B - A * C;
				if (h >= 0f)
				{
					float tc = (-B - Mathf.Sqrt(h)) / A;
					float y = baoa + tc * bard;
					if (tc >= 0f && y > 0f && y < baba && tc < best) best = tc;
				}
			}
			if (float.IsInfinity(best) || best > max) return 0;
			t = best;
			Vector3 ce = o + d * t;
			Vector3 q = ClosestOnSegment(s.a, s.b, ce);
			normal = (ce - q).normalized;
			point = q + normal * s.r;
			return 1;
		}

		// Closest points between segments p1-q1 and p2-q2.
		static void SegSeg(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2, out Vector3 c1, out Vector3 c2)
		{
			Vector3 d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
			float a = Vector3.Dot(d1, d1), e = Vector3.Dot(d2, d2), f = Vector3.Dot(d2, r);
			float s, t;
			if (a <= 1e-12f && e <= 1e-12f) { c1 = p1; c2 = p2; return; }
			if (a <= 1e-12f) { s = 0f; t = Mathf.Clamp01(f / e); }
			else
			{
				float c = Vector3.Dot(d1, r);
				if (e <= 1e-12f) { t = 0f; s = Mathf.Clamp01(-c / a); }
				else
				{
					float b = Vector3.Dot(d1, d2), denom = a * e - b * b;
					s = denom > 1e-12f ? Mathf.Clamp01((b * f - c * e) / denom) : 0f;
					t = (b * s + f) / e;
					if (t < 0f) { t = 0f; s = Mathf.Clamp01(-c / a); }
					else if (t > 1f) { t = 1f; s = Mathf.Clamp01((b - c) / a); }
				}
			}
			c1 = p1 + d1 * s; c2 = p2 + d2 * t;
		}

		// Whether two shapes touch; the contact point and a normal pointing from s2 towards s1.
		internal static bool Overlap(WorldShape s1, WorldShape s2, out Vector3 point, out Vector3 normal)
		{
			point = Vector3.zero; normal = Vector3.up;
			if (!s1.isBox && !s2.isBox)
			{
				Vector3 c1, c2;
				SegSeg(s1.a, s1.b, s2.a, s2.b, out c1, out c2);
				Vector3 d = c1 - c2;
				float dist = d.magnitude;
				if (dist > s1.r + s2.r) return false;
				if (dist > 1e-6f) normal = d / dist;
				point = ((c1 - normal * s1.r) + (c2 + normal * s2.r)) * 0.5f;
				return true;
			}
			if (s1.isBox && s2.isBox) return BoxBox(s1, s2, out point, out normal);
			bool flip = !s1.isBox;
			WorldShape box = flip ? s2 : s1, core = flip ? s1 : s2;
			Vector3 q = ClosestOnSegment(core.a, core.b, box.center), p = q;
			for (int i = 0; i < 4; i++)
			{
				p = ClosestOnBox(box, q);
				q = ClosestOnSegment(core.a, core.b, p);
			}
			p = ClosestOnBox(box, q);
			Vector3 dd = q - p;
			if (dd.magnitude > core.r) return false;
			Vector3 n = dd.sqrMagnitude > 1e-12f ? dd.normalized : (q - box.center).normalized;
			if (n.sqrMagnitude < 0.5f) n = Vector3.up;
			point = p;
			normal = flip ? n : -n;
			return true;
		}

		static bool BoxBox(WorldShape A, WorldShape B, out Vector3 point, out Vector3 normal)
		{
			point = Vector3.zero; normal = Vector3.up;
			Vector3[] a = { A.rot * Vector3.right, A.rot * Vector3.up, A.rot * Vector3.forward };
			Vector3[] b = { B.rot * Vector3.right, B.rot * Vector3.up, B.rot * Vector3.forward };
			Vector3 t = B.center - A.center;
			for (int k = 0; k < 15; k++)
			{
				Vector3 L = k < 3 ? a[k] : (k < 6 ? b[k - 3] : Vector3.Cross(a[(k - 6) / 3], b[(k - 6) % 3]));
				if (L.sqrMagnitude < 1e-10f) continue;
				float ra = 0f, rb = 0f;
				for (int i = 0; i < 3; i++)
				{
					ra += Mathf.Abs(Vector3.Dot(a[i], L)) * Get(A.half, i);
					rb += Mathf.Abs(Vector3.Dot(b[i], L)) * Get(B.half, i);
				}
				if (Mathf.Abs(Vector3.Dot(t, L)) > ra + rb) return false;
			}
			Vector3 pa = ClosestOnBox(A, B.center);
			// Unity's narrow phase reports contacts on the touching faces with a normal along the
			// separating face; this stub takes the midpoint between the closest points of the two
			// boxes and a normal along the line between their centres, so for boxes resting
			// off-centre on each other the normal tilts away from the face normal.
			point = (pa + ClosestOnBox(B, pa)) * 0.5f;
			if (t.sqrMagnitude > 1e-12f) normal = -t.normalized;
			return true;
		}
	}
}
