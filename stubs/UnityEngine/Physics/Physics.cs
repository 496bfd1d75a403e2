// Stand-in for UnityEngine's Physics: real ray/sphere queries over sphere, box and capsule colliders with layer masks, and the fixed step (bodies, a plain push-out from static colliders, trigger/collision messages).
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Physics
	{
		public const int IgnoreRaycastLayer = 4;
		public const int DefaultRaycastLayers = -5;
		public const int AllLayers = -1;

		public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
		public static bool queriesHitTriggers = true;

		static readonly int[] s_LayerIgnore = new int[32];
		static readonly HashSet<long> s_IgnorePairs = new HashSet<long>();

		static long PairKey(Collider a, Collider b)
		{
			int x = a.m_Id, y = b.m_Id;
			return x < y ? ((long)x << 32) | (uint)y : ((long)y << 32) | (uint)x;
		}

		/// <summary>
		/// This stub has no IgnoreCollision setter and never adds to s_IgnorePairs, so this always
		/// returns false; in Unity, Physics.IgnoreCollision can make it return true.
		/// </summary>
		public static bool GetIgnoreCollision(Collider collider1, Collider collider2) { return s_IgnorePairs.Contains(PairKey(collider1, collider2)); }

		/// <summary>
		/// No code here writes s_LayerIgnore, so every layer pair counts as colliding and this
		/// always returns false; Unity reads the layer collision matrix, which project settings and
		/// Physics.IgnoreLayerCollision can change.
		/// </summary>
		public static bool GetIgnoreLayerCollision(int layer1, int layer2) { return (s_LayerIgnore[layer1] & (1 << layer2)) != 0; }

		// Live colliders (drops destroyed ones from the registry).
		static List<Collider> Live()
		{
			List<Collider> live = new List<Collider>();
			lock (Collider.s_All)
			{
				Collider.s_All.RemoveAll(c => c == null);
				foreach (Collider c in Collider.s_All)
					if (c.IsLive) live.Add(c);
			}
			return live;
		}

		static bool Accept(Collider c, int layerMask, QueryTriggerInteraction q)
		{
			if ((layerMask & (1 << c.gameObject.layer)) == 0) return false;
			if (c.isTrigger && (q == QueryTriggerInteraction.Ignore || (q == QueryTriggerInteraction.UseGlobal && !queriesHitTriggers))) return false;
			return true;
		}

		// Sweep (radius 0 = ray) against every accepted collider; hits sorted by distance. Start overlaps are kept only when `keepStart`.
		static List<RaycastHit> Sweep(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask, QueryTriggerInteraction q, bool keepStart)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			if (direction.sqrMagnitude < 1e-12f || maxDistance < 0f) return hits;
			Vector3 d = direction.normalized;
			foreach (Collider c in Live())
			{
				if (!Accept(c, layerMask, q)) continue;
				float t; Vector3 p, n;
				int r = PhysicsShapes.Cast(c.GetShape(), origin, d, maxDistance, radius, out t, out p, out n);
				if (r == 0 || (r == 2 && !keepStart)) continue;
				RaycastHit h = new RaycastHit();
				h.m_Collider = c;
				if (r == 1) { h.m_Distance = t; h.m_Point = p; h.m_Normal = n; }
				else { h.m_Distance = 0f; h.m_Point = Vector3.zero; h.m_Normal = -d; }
				hits.Add(h);
			}
			hits.Sort((x, y) => x.m_Distance.CompareTo(y.m_Distance));
			return hits;
		}

		static bool First(List<RaycastHit> hits, out RaycastHit hitInfo)
		{
			hitInfo = hits.Count > 0 ? hits[0] : new RaycastHit();
			return hits.Count > 0;
		}

		// Raycast
		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return Sweep(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction, false).Count > 0;
		}
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return First(Sweep(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction, false), out hitInfo);
		}
		public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return Raycast(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction);
		}
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
		}

		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return Sweep(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction, false).ToArray();
		}
		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return RaycastAll(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction);
		}

		// Linecast
		public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			RaycastHit hit;
			return Linecast(start, end, out hit, layerMask, queryTriggerInteraction);
		}
		public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			Vector3 d = end - start;
			return Raycast(start, d, out hitInfo, d.magnitude, layerMask, queryTriggerInteraction);
		}

		// SphereCast
		public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return First(Sweep(origin, direction, radius, maxDistance, layerMask, queryTriggerInteraction, false), out hitInfo);
		}
		public static bool SphereCast(Ray ray, float radius, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return Sweep(ray.origin, ray.direction, radius, maxDistance, layerMask, queryTriggerInteraction, false).Count > 0;
		}
		public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return SphereCast(ray.origin, radius, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
		}

		// As in Unity, colliders already overlapping the sphere at the start come back with distance 0, point zero and normal -direction.
		public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return Sweep(origin, direction, radius, maxDistance, layerMask, queryTriggerInteraction, true).ToArray();
		}
		public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return SphereCastAll(ray.origin, radius, ray.direction, maxDistance, layerMask, queryTriggerInteraction);
		}

		// Overlaps
		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			List<Collider> result = new List<Collider>();
			foreach (Collider c in Live())
				if (Accept(c, layerMask, queryTriggerInteraction) && PhysicsShapes.Distance(c.GetShape(), position) <= radius)
					result.Add(c);
			return result.ToArray();
		}

		public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			foreach (Collider c in Live())
				if (Accept(c, layerMask, queryTriggerInteraction) && PhysicsShapes.Distance(c.GetShape(), position) <= radius)
					return true;
			return false;
		}

		// ---- fixed step ----

		class Contact { public Collider a, b; public bool trigger; public bool seen; }
		static readonly Dictionary<long, Contact> s_Contacts = new Dictionary<long, Contact>();

		// Called by the player loop once per fixed step: moves the bodies, pushes them out of static colliders, then sends trigger/collision messages.
		internal static void Step(float dt)
		{
			List<Rigidbody> bodies;
			lock (Rigidbody.s_All)
			{
				Rigidbody.s_All.RemoveAll(b => b == null);
				bodies = new List<Rigidbody>(Rigidbody.s_All);
			}
			foreach (Rigidbody b in bodies)
			{
				if (b.gameObject == null || !b.gameObject.activeInHierarchy) continue;
				try { b.Step(dt); }
				catch (System.Exception e) { Debug.LogException(e); }
			}
			CollisionResponse.Resolve(Live());
			Contacts();
		}

		static void Contacts()
		{
			List<Collider> live = Live();
			int n = live.Count;
			Rigidbody[] rb = new Rigidbody[n];
			WorldShape[] shape = new WorldShape[n];
			Bounds[] box = new Bounds[n];
			for (int i = 0; i < n; i++)
			{
				rb[i] = live[i].attachedRigidbody;
				if (rb[i] != null && !rb[i].detectCollisions) rb[i] = null;
				shape[i] = live[i].GetShape();
				box[i] = live[i].bounds;
			}
			foreach (Contact c in s_Contacts.Values) c.seen = false;
			List<KeyValuePair<string, Contact>> events = new List<KeyValuePair<string, Contact>>();
			for (int i = 0; i < n; i++)
			{
				if (rb[i] == null) continue;
				for (int j = 0; j < n; j++)
				{
					if (j == i || (rb[j] != null && j < i) || rb[i] == rb[j]) continue;
					Collider a = live[i], b = live[j];
					bool trigger = a.isTrigger || b.isTrigger;
					// Unity: collisions need a non-kinematic body; triggers need any body.
					if (!trigger && rb[i].isKinematic && (rb[j] == null || rb[j].isKinematic)) continue;
					if (!box[i].Intersects(box[j])) continue;
					if (GetIgnoreLayerCollision(a.gameObject.layer, b.gameObject.layer) || s_IgnorePairs.Contains(PairKey(a, b))) continue;
					Vector3 point, normal;
					if (!PhysicsShapes.Overlap(shape[i], shape[j], out point, out normal)) continue;
					long key = PairKey(a, b);
					Contact c;
					if (s_Contacts.TryGetValue(key, out c) && c.trigger != trigger)
					{
						events.Add(new KeyValuePair<string, Contact>(c.trigger ? "OnTriggerExit" : "OnCollisionExit", c));
						s_Contacts.Remove(key);
						c = null;
					}
					// Unlike Unity, which sends OnTriggerStay every fixed step while a trigger
					// pair keeps overlapping, this stub sends a Stay message only for collisions,
					// so a continuing trigger contact gets no message.
					if (c == null)
					{
						c = new Contact { a = a, b = b, trigger = trigger };
						s_Contacts[key] = c;
						events.Add(new KeyValuePair<string, Contact>(trigger ? "OnTriggerEnter" : "OnCollisionEnter", c));
					}
					else if (!trigger)
						events.Add(new KeyValuePair<string, Contact>("OnCollisionStay", c));
					c.seen = true;
				}
			}
			List<long> gone = new List<long>();
			foreach (KeyValuePair<long, Contact> kv in s_Contacts)
			{
				if (kv.Value.seen) continue;
				gone.Add(kv.Key);
				// As in Unity 5, a disabled or destroyed collider leaves without an exit message.
				if (kv.Value.a.IsLive && kv.Value.b.IsLive)
					events.Add(new KeyValuePair<string, Contact>(kv.Value.trigger ? "OnTriggerExit" : "OnCollisionExit", kv.Value));
			}
			foreach (long k in gone) s_Contacts.Remove(k);
			foreach (KeyValuePair<string, Contact> e in events)
			{
				Send(e.Key, e.Value.a, e.Value.b);
				Send(e.Key, e.Value.b, e.Value.a);
			}
		}

		// Sends the message to `self`'s object and to its rigidbody's object (when that is another object).
		static void Send(string message, Collider self, Collider other)
		{
			if (!self.IsLive || other == null) return;
			object arg = other;
			if (message.StartsWith("OnCollision"))
			{
				Rigidbody ra = self.attachedRigidbody, rb = other.attachedRigidbody;
				Vector3 point, normal;
				PhysicsShapes.Overlap(self.GetShape(), other.GetShape(), out point, out normal);
				Collision col = new Collision();
				col.m_Collider = other;
				col.m_RelativeVelocity = (ra != null ? ra.velocity : Vector3.zero) - (rb != null ? rb.velocity : Vector3.zero);
				ContactPoint cp = new ContactPoint();
				// Unlike Unity, which can report several contact points with their separation,
				// each Collision here carries a single point, recomputed when the message is sent,
				// with separation left at 0.
				cp.m_Point = point; cp.m_Normal = normal; cp.m_This = self; cp.m_Other = other;
				col.m_Contacts = new ContactPoint[] { cp };
				arg = col;
			}
			GameObject go = self.gameObject;
			go.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
			Rigidbody body = self.attachedRigidbody;
			if (body != null && body.gameObject != go && body.gameObject != null)
				body.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
		}
	}
}
