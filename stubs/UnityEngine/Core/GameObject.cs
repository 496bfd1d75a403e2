// Stand-in for UnityEngine's GameObject (engine not rebuilt; components, activation, tags, Find and messages are real).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	public sealed class GameObject : Object
	{
		internal static readonly List<GameObject> s_All = new List<GameObject>();

		internal readonly List<Component> m_Components = new List<Component>();
		internal Transform m_Transform;
		internal bool m_ActiveSelf = true;
		internal bool m_IsPrefab;
		internal bool m_DontDestroy;
		string m_Tag = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, typeof(Transform), true) { }
		public GameObject(string name, params Type[] components) : this(name, typeof(Transform), true)
		{
			foreach (Type t in components) AddComponent(t);
		}

		internal GameObject(string name, Type transformType, bool withTransform)
		{
			this.name = name;
			m_Transform = (Transform)AttachNew(transformType);
			s_All.Add(this);
		}

		/// <summary>Host hook: a prefab (asset) root. It and everything parented under it never get
		/// messages (no Awake, Update, ...) and are not found by Find/FindObjectsOfType; Instantiate
		/// copies it into the scene. Parent children under it before adding their components.</summary>
		public static GameObject CreatePrefab(string name)
		{
			GameObject go = new GameObject(name);
			go.m_IsPrefab = true;
			return go;
		}

		public bool isPrefab { get { return transform.root.gameObject.m_IsPrefab; } }

		// Takes part in the scene: active in the hierarchy (never true inside a prefab) and not destroyed.
		internal bool IsLive { get { return !m_Destroyed && activeInHierarchy; } }

		public Transform transform { get { return m_Transform; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return m_ActiveSelf; } }
		// As in Unity, objects of a prefab asset are not active in the hierarchy.
		public bool activeInHierarchy { get { return ActiveChain && !isPrefab; } }

		// This object and all its parents are activeSelf (what GetComponentsInChildren looks at).
		internal bool ActiveChain
		{
			get
			{
				for (Transform t = m_Transform; t != null; t = t.m_Parent)
					if (!t.gameObject.m_ActiveSelf) return false;
				return true;
			}
		}
		[Obsolete] public bool active { get { return activeInHierarchy; } set { SetActive(value); } }
		public bool isStatic { get; set; }
		/// <summary>
		/// Any int is kept here, while Unity accepts only layers 0 to 31 and logs an error for
		/// others.
		/// </summary>
		public int layer { get; set; }
		/// <summary>
		/// Any string is accepted as a tag in this stub, and null becomes "Untagged", whereas Unity
		/// rejects a tag that is not defined in the project.
		/// </summary>
		public string tag { get { return m_Tag; } set { m_Tag = value ?? "Untagged"; } }
		public bool CompareTag(string tag) { return m_Tag == tag; }

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value) return;
			m_ActiveSelf = value;
			RefreshTree(this);
		}

		// Brings every component below go in line with its state (Awake/OnEnable/OnDisable).
		internal static void RefreshTree(GameObject go)
		{
			if (EngineLoop.s_LoadDepth > 0 || go.m_Destroyed) return;
			foreach (Component c in go.m_Components.ToArray()) EngineLoop.Refresh(c);
			foreach (Transform child in go.m_Transform.m_Children.ToArray()) RefreshTree(child.gameObject);
		}

		// ---- components ----
		internal Component AttachNew(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			c.m_GameObject = this;
			m_Components.Add(c);
			EngineLoop.s_Components.Add(c);
			return c;
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type componentType)
		{
			if (typeof(Transform).IsAssignableFrom(componentType))
			{
				if (componentType.IsInstanceOfType(m_Transform)) return m_Transform;
				return ReplaceTransform(componentType);
			}
			foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type req in new Type[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
					if (req != null && GetComponent(req) == null) AddComponent(req);
			// DisallowMultipleComponent is not checked here, so a second copy gets attached where
			// Unity would refuse and log an error.
			Component c = AttachNew(componentType);
			Serialization.ApplyDefaults(c, 0);
			EngineLoop.Refresh(c);
			return c;
		}

		Transform ReplaceTransform(Type type)
		{
			Transform old = m_Transform;
			Transform t = (Transform)Activator.CreateInstance(type, true);
			t.m_GameObject = this;
			t.m_LocalPosition = old.m_LocalPosition;
			t.m_LocalRotation = old.m_LocalRotation;
			t.m_LocalScale = old.m_LocalScale;
			t.m_Parent = old.m_Parent;
			if (t.m_Parent != null) t.m_Parent.m_Children[t.m_Parent.m_Children.IndexOf(old)] = t;
			t.m_Children.AddRange(old.m_Children);
			foreach (Transform c in t.m_Children) c.m_Parent = t;
			m_Components[m_Components.IndexOf(old)] = t;
			EngineLoop.s_Components.Add(t);
			m_Transform = t;
			old.m_Destroyed = true;
			Serialization.ApplyDefaults(t, 0);
			EngineLoop.Refresh(t);
			return t;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_Components)
				if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}

		public Component GetComponent(string type)
		{
			foreach (Component c in m_Components)
				if (!c.m_Destroyed && (c.GetType().Name == type || c.GetType().FullName == type)) return c;
			return null;
		}

		public T[] GetComponents<T>() { return ToArray<T>(Collect(typeof(T), false, true, false)); }
		public Component[] GetComponents(Type type) { return (Component[])ToTypedArray(type, Collect(type, false, true, false)); }

		public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T), false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
		public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }
		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			List<Component> l = Collect(type, true, includeInactive, true);
			return l.Count > 0 ? l[0] : null;
		}

		public T[] GetComponentsInChildren<T>() { return ToArray<T>(Collect(typeof(T), true, false, false)); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return ToArray<T>(Collect(typeof(T), true, includeInactive, false)); }
		public Component[] GetComponentsInChildren(Type type) { return GetComponentsInChildren(type, false); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			return (Component[])ToTypedArray(type, Collect(type, true, includeInactive, false));
		}

		public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }
		public Component GetComponentInParent(Type type)
		{
			for (Transform t = m_Transform; t != null; t = t.m_Parent)
			{
				if (!t.gameObject.ActiveChain) continue;
				Component c = t.gameObject.GetComponent(type);
				if (c != null) return c;
			}
			return null;
		}

		public T[] GetComponentsInParent<T>() { return GetComponentsInParent<T>(false); }
		public T[] GetComponentsInParent<T>(bool includeInactive)
		{
			List<Component> l = new List<Component>();
			for (Transform t = m_Transform; t != null; t = t.m_Parent)
				if (includeInactive || t.gameObject.ActiveChain)
					l.AddRange(t.gameObject.Collect(typeof(T), false, true, false));
			return ToArray<T>(l);
		}

		// Components of the type on this object (and below when deep), depth first.
		List<Component> Collect(Type type, bool deep, bool includeInactive, bool firstOnly)
		{
			List<Component> list = new List<Component>();
			CollectInto(list, type, deep, includeInactive, firstOnly);
			return list;
		}

		void CollectInto(List<Component> list, Type type, bool deep, bool includeInactive, bool firstOnly)
		{
			if (!includeInactive && !ActiveChain) return;
			foreach (Component c in m_Components)
			{
				if (!c.m_Destroyed && type.IsInstanceOfType(c)) { list.Add(c); if (firstOnly) return; }
			}
			if (!deep) return;
			foreach (Transform child in m_Transform.m_Children)
			{
				if (child.m_Destroyed) continue;
				child.gameObject.CollectInto(list, type, true, includeInactive, firstOnly);
				if (firstOnly && list.Count > 0) return;
			}
		}

		static T[] ToArray<T>(List<Component> l)
		{
			T[] a = new T[l.Count];
			for (int i = 0; i < a.Length; i++) a[i] = (T)(object)l[i];
			return a;
		}

		static Array ToTypedArray(Type type, List<Component> l)
		{
			Array a = Array.CreateInstance(typeof(Component).IsAssignableFrom(type) ? type : typeof(Component), l.Count);
			for (int i = 0; i < l.Count; i++) a.SetValue(l[i], i);
			return a;
		}

		// ---- messages ----
		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver, false); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver, true); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { SendMessage(methodName, value, options, true); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options, false); }

		void SendMessage(string methodName, object value, SendMessageOptions options, bool hasArg)
		{
			bool got = Messages.SendToObject(this, methodName, value, hasArg);
			if (!got && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public void BroadcastMessage(string methodName) { Broadcast(methodName, null, SendMessageOptions.RequireReceiver, false); }
		public void BroadcastMessage(string methodName, object parameter) { Broadcast(methodName, parameter, SendMessageOptions.RequireReceiver, true); }
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) { Broadcast(methodName, parameter, options, true); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { Broadcast(methodName, null, options, false); }

		void Broadcast(string methodName, object value, SendMessageOptions options, bool hasArg)
		{
			List<GameObject> targets = new List<GameObject>();
			CollectTree(targets);
			bool got = false;
			foreach (GameObject go in targets) got |= Messages.SendToObject(go, methodName, value, hasArg);
			if (!got && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
		}

		void CollectTree(List<GameObject> list)
		{
			list.Add(this);
			foreach (Transform c in m_Transform.m_Children) c.gameObject.CollectTree(list);
		}

		public void SendMessageUpwards(string methodName) { Upwards(methodName, null, SendMessageOptions.RequireReceiver, false); }
		public void SendMessageUpwards(string methodName, object value) { Upwards(methodName, value, SendMessageOptions.RequireReceiver, true); }
		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options) { Upwards(methodName, value, options, true); }
		public void SendMessageUpwards(string methodName, SendMessageOptions options) { Upwards(methodName, null, options, false); }

		void Upwards(string methodName, object value, SendMessageOptions options, bool hasArg)
		{
			List<GameObject> targets = new List<GameObject>();
			for (Transform t = m_Transform; t != null; t = t.m_Parent) targets.Add(t.gameObject);
			bool got = false;
			foreach (GameObject go in targets) got |= Messages.SendToObject(go, methodName, value, hasArg);
			if (!got && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessageUpwards " + methodName + " has no receiver!");
		}

		// ---- finding ----
		public static GameObject Find(string name)
		{
			if (name == null) return null;
			if (name.IndexOf('/') < 0)
			{
				foreach (GameObject go in s_All)
					if (go.name == name && go.IsLive) return go;
				return null;
			}
			bool rootOnly = name.StartsWith("/");
			string path = name.TrimStart('/');
			int slash = path.IndexOf('/');
			string first = slash < 0 ? path : path.Substring(0, slash);
			string rest = slash < 0 ? null : path.Substring(slash + 1);
			foreach (GameObject go in s_All.ToArray())
			{
				if (go.m_Destroyed || go.name != first || go.isPrefab) continue;
				if (rootOnly && go.m_Transform.m_Parent != null) continue;
				Transform t = rest == null ? go.m_Transform : go.m_Transform.Find(rest);
				if (t != null && t.gameObject.IsLive) return t.gameObject;
			}
			return null;
		}

		/// <summary>
		/// A tag that is not defined gives an empty array in this stub, unlike Unity, which throws.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> l = new List<GameObject>();
			foreach (GameObject go in s_All)
				if (go.m_Tag == tag && go.IsLive) l.Add(go);
			return l.ToArray();
		}
	}
}
