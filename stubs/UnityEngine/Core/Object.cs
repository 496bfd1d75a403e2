// Stand-in for UnityEngine's Object (engine not rebuilt; Unity's null rules, Destroy, Instantiate and Find are real).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	[Flags]
	public enum HideFlags
	{
		None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8,
		DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61
	}

	public class Object
	{
		static int s_NextId;
		readonly int m_InstanceID;
		string m_Name = "";
		internal bool m_Destroyed;

		public HideFlags hideFlags { get; set; }

		public Object()
		{
			m_InstanceID = Interlocked.Increment(ref s_NextId);
		}

		public string name { get { return GetName(); } set { SetName(value); } }
		internal virtual string GetName() { return m_Name; }
		internal virtual void SetName(string value) { m_Name = value ?? ""; }

		public override int GetHashCode() { return m_InstanceID; }

		public override bool Equals(object other)
		{
			Object o = other as Object;
			if (o == null && other != null && !(other is Object)) return false;
			return Compare(this, o);
		}

		public override string ToString()
		{
			if (m_Destroyed) return "null";
			return name + " (" + GetType().FullName + ")";
		}

		static bool Compare(Object a, Object b)
		{
			bool aNull = (object)a == null, bNull = (object)b == null;
			if (aNull && bNull) return true;
			if (bNull) return a.m_Destroyed;
			if (aNull) return b.m_Destroyed;
			return ReferenceEquals(a, b);
		}

		public static bool operator ==(Object x, Object y) { return Compare(x, y); }
		public static bool operator !=(Object x, Object y) { return !Compare(x, y); }
		public static implicit operator bool(Object exists) { return !Compare(exists, null); }

		// ---- Destroy ----
		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t)
		{
			if (obj == null) return;
			EngineLoop.s_PendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + Math.Max(0f, t)));
		}
		public static void DestroyImmediate(Object obj) { EngineLoop.DestroyNow(obj); }
		/// <summary>
		/// The allowDestroyingAssets flag is ignored here, whereas Unity refuses to destroy an
		/// asset unless it is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { EngineLoop.DestroyNow(obj); }
		public static void DestroyObject(Object obj) { Destroy(obj, 0f); }
		public static void DestroyObject(Object obj, float t) { Destroy(obj, t); }

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if (go == null && target is Component) go = ((Component)target).gameObject;
			// A child object marks its root here, whereas Unity applies DontDestroyOnLoad only to
			// root objects and logs a warning for others.
			if (go != null) go.transform.root.gameObject.m_DontDestroy = true;
		}

		// ---- Find ----
		public static Object FindObjectOfType(Type type)
		{
			Object[] all = FindObjectsOfType(type);
			return all.Length > 0 ? all[0] : null;
		}

		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static T[] FindObjectsOfType<T>() where T : Object { return (T[])FindObjectsOfType(typeof(T)); }

		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in GameObject.s_All.ToArray())
			{
				if (go.m_Destroyed || !go.IsLive) continue;
				if (type.IsInstanceOfType(go)) found.Add(go);
				foreach (Component c in go.m_Components)
					if (!c.m_Destroyed && type.IsInstanceOfType(c)) found.Add(c);
			}
			Array arr = Array.CreateInstance(typeof(Object).IsAssignableFrom(type) ? type : typeof(Object), found.Count);
			for (int i = 0; i < found.Count; i++) arr.SetValue(found[i], i);
			return (Object[])arr;
		}

		// ---- Instantiate ----
		public static Object Instantiate(Object original)
		{
			return Clone(original, false, Vector3.zero, Quaternion.identity, null, true);
		}
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Clone(original, true, position, rotation, null, true);
		}
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
		{
			return Clone(original, true, position, rotation, parent, true);
		}
		public static Object Instantiate(Object original, Transform parent)
		{
			return Clone(original, false, Vector3.zero, Quaternion.identity, parent, false);
		}
		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
		{
			return Clone(original, false, Vector3.zero, Quaternion.identity, parent, instantiateInWorldSpace);
		}
		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Clone(original, false, Vector3.zero, Quaternion.identity, null, true);
		}

		static readonly MethodInfo s_MemberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

		static Object Clone(Object original, bool setPose, Vector3 pos, Quaternion rot, Transform parent, bool worldStays)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject;
			if (src == null && original is Component) src = ((Component)original).gameObject;
			if (src == null)
			{
				// Assets (materials, scriptable objects, ...): a field-by-field copy under a new id.
				Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
				Serialization.CopyFields(original, copy, new Dictionary<Object, Object>(), 0);
				copy.name = original.name + "(Clone)";
				return copy;
			}

			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			List<Component> srcComps = new List<Component>();
			GameObject clone;
			EngineLoop.s_LoadDepth++;
			try
			{
				clone = CloneTree(src, null, map, srcComps);
				foreach (Component sc in srcComps)
				{
					Component dc = (Component)map[sc];
					Serialization.CopyFields(sc, dc, map, 0);
					Serialization.ApplyDefaults(dc, 0);
				}
				clone.name = src.name + "(Clone)";
				Transform t = clone.transform;
				if (!setPose) { pos = src.transform.position; rot = src.transform.rotation; }
				if (parent != null)
				{
					t.SetParent(parent, worldStays);
					if (setPose) { t.position = pos; t.rotation = rot; }
				}
				else { t.position = pos; t.rotation = rot; }
			}
			finally { EngineLoop.s_LoadDepth--; }
			GameObject.RefreshTree(clone);
			return original is Component ? map[original] : clone;
		}

		static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map, List<Component> srcComps)
		{
			GameObject g = new GameObject(src.name, src.transform.GetType(), true);
			g.m_ActiveSelf = src.m_ActiveSelf;
			g.tag = src.tag;
			g.layer = src.layer;
			g.isStatic = src.isStatic;
			g.hideFlags = src.hideFlags;
			map[src] = g;
			Transform st = src.transform, dt = g.transform;
			map[st] = dt;
			srcComps.Add(st);
			dt.m_LocalPosition = st.m_LocalPosition;
			dt.m_LocalRotation = st.m_LocalRotation;
			dt.m_LocalScale = st.m_LocalScale;
			if (parent != null) { dt.m_Parent = parent; parent.m_Children.Add(dt); }
			foreach (Component c in src.m_Components)
			{
				if (c is Transform || c.m_Destroyed) continue;
				Component d = g.AttachNew(c.GetType());
				if (c is Behaviour) ((Behaviour)d).m_Enabled = ((Behaviour)c).m_Enabled;
				d.hideFlags = c.hideFlags;
				map[c] = d;
				srcComps.Add(c);
			}
			foreach (Transform child in st.m_Children.ToArray())
				if (!child.m_Destroyed) CloneTree(child.gameObject, dt, map, srcComps);
			return g;
		}
	}
}
