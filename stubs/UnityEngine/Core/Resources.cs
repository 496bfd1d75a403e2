// Stand-in for UnityEngine's Resources, TextAsset and ScriptableObject (engine not rebuilt; assets come from a registry the host fills).
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public class Resources
	{
		static readonly List<KeyValuePair<string, Object>> s_Assets = new List<KeyValuePair<string, Object>>();

		internal static void Reset() { s_Assets.Clear(); }

		static string Norm(string path) { return (path ?? "").Replace('\\', '/').Trim('/'); }

		/// <summary>Host hook: makes asset loadable as path (no extension, e.g. "BuildType" or "Challenges/Race1").</summary>
		public static void Register(string path, Object asset)
		{
			if (string.IsNullOrEmpty(asset.name)) asset.name = Norm(path).Substring(Norm(path).LastIndexOf('/') + 1);
			s_Assets.Add(new KeyValuePair<string, Object>(Norm(path), asset));
		}

		// The asset itself when it is of the type, else a component of that type on a GameObject asset.
		static Object As(Object asset, Type type)
		{
			if (asset == null) return null;
			if (type.IsInstanceOfType(asset)) return asset;
			GameObject go = asset as GameObject;
			if (go != null && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
			return null;
		}

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
		public static Object Load(string path, Type systemTypeInstance)
		{
			string p = Norm(path);
			foreach (KeyValuePair<string, Object> kv in s_Assets)
			{
				if (!string.Equals(kv.Key, p, StringComparison.OrdinalIgnoreCase)) continue;
				Object o = As(kv.Value, systemTypeInstance);
				if (o != null) return o;
			}
			return null;
		}

		public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }
		public static T[] LoadAll<T>(string path) where T : Object { return (T[])LoadAll(path, typeof(T)); }
		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			string p = Norm(path);
			List<Object> found = new List<Object>();
			foreach (KeyValuePair<string, Object> kv in s_Assets)
			{
				bool inFolder = p.Length == 0 || string.Equals(kv.Key, p, StringComparison.OrdinalIgnoreCase)
					|| kv.Key.StartsWith(p + "/", StringComparison.OrdinalIgnoreCase);
				Object o = inFolder ? As(kv.Value, systemTypeInstance) : null;
				if (o != null) found.Add(o);
			}
			Array arr = Array.CreateInstance(typeof(Object).IsAssignableFrom(systemTypeInstance) ? systemTypeInstance : typeof(Object), found.Count);
			for (int i = 0; i < found.Count; i++) arr.SetValue(found[i], i);
			return (Object[])arr;
		}

		// Every object of the type: inactive ones and prefabs included, then the registered assets.
		public static T[] FindObjectsOfTypeAll<T>() where T : Object { return (T[])FindObjectsOfTypeAll(typeof(T)); }
		public static Object[] FindObjectsOfTypeAll(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in GameObject.s_All.ToArray())
			{
				if (go.m_Destroyed) continue;
				if (type.IsInstanceOfType(go)) found.Add(go);
				foreach (Component c in go.m_Components)
					if (!c.m_Destroyed && type.IsInstanceOfType(c)) found.Add(c);
			}
			foreach (KeyValuePair<string, Object> kv in s_Assets)
				if (kv.Value != null && !(kv.Value is GameObject) && type.IsInstanceOfType(kv.Value) && !found.Contains(kv.Value)) found.Add(kv.Value);
			Array arr = Array.CreateInstance(typeof(Object).IsAssignableFrom(type) ? type : typeof(Object), found.Count);
			for (int i = 0; i < found.Count; i++) arr.SetValue(found[i], i);
			return (Object[])arr;
		}

		/// <summary>
		/// The body is empty, so the asset stays as it is, unlike Unity, which unloads the asset's
		/// data from memory.
		/// </summary>
		public static void UnloadAsset(Object assetToUnload) { }
		/// <summary>
		/// The operation is returned already done and nothing is freed, unlike Unity, which unloads
		/// the unused assets asynchronously.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true }; }
	}

	public class TextAsset : Object
	{
		readonly byte[] m_Bytes;

		public TextAsset() : this("") { }
		public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? ""); }
		/// <summary>Host hook: a binary asset.</summary>
		public TextAsset(byte[] bytes) { m_Bytes = bytes ?? new byte[0]; }
		public TextAsset(string name, string text) : this(text) { this.name = name; }

		public string text { get { return Encoding.UTF8.GetString(m_Bytes); } }
		public byte[] bytes { get { return m_Bytes; } }
		public override string ToString() { return text; }
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
			Serialization.ApplyDefaults(so, 0);
			MethodInfoCall(so, "Awake");
			MethodInfoCall(so, "OnEnable");
			return so;
		}
		public static ScriptableObject CreateInstance(string className)
		{
			foreach (System.Reflection.Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type t = a.GetType(className);
				if (t != null && typeof(ScriptableObject).IsAssignableFrom(t)) return CreateInstance(t);
			}
			return null;
		}

		static void MethodInfoCall(ScriptableObject so, string name)
		{
			System.Reflection.MethodInfo m = Messages.FindNoArg(so.GetType(), name);
			if (m != null) Messages.Invoke(m, so, null);
		}
	}
}
