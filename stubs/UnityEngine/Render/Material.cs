// Stand-in for UnityEngine's Material, Shader and MaterialPropertyBlock (plain: properties kept in dictionaries, nothing drawn).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object
	{
		static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
		static readonly Dictionary<string, object> globals = new Dictionary<string, object>();
		static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

		public Shader() { }
		public Shader(string shaderName) { name = shaderName; }

		/// <summary>
		/// Always true here; Unity gives false when the device cannot run the shader.
		/// </summary>
		public bool isSupported { get { return true; } }
		public int maximumLOD = -1;

		// Every name is "found": the shaders are not rebuilt, the name is what the code checks.
		public static Shader Find(string name)
		{
			Shader s;
			// Unity returns null for a name it has no shader for; here any unknown name makes a
			// new Shader and caches it, so the same name always gives the same instance.
			if (!found.TryGetValue(name, out s)) { s = new Shader(name); found[name] = s; }
			return s;
		}
	}

	public class Material : Object
	{
		readonly Dictionary<string, object> props = new Dictionary<string, object>();
		readonly HashSet<string> keywords = new HashSet<string>();
		public Shader shader;
		public int renderQueue = 2000;

		public Material(Shader shader)
		{
			this.shader = shader;
			name = shader != null ? shader.name : "";
		}

		public Material(Material source)
		{
			if (source == null) return;
			shader = source.shader;
			renderQueue = source.renderQueue;
			name = source.name;
			CopyPropertiesFromMaterial(source);
		}

		public void CopyPropertiesFromMaterial(Material source)
		{
			foreach (KeyValuePair<string, object> p in source.props) props[p.Key] = p.Value;
			foreach (string k in source.keywords) keywords.Add(k);
		}

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
		public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }

		public void SetColor(string name, Color value) { props[name] = value; }
		public Color GetColor(string name)
		{
			object o;
			if (props.TryGetValue(name, out o) && o is Color) return (Color)o;
			return name == "_Color" ? Color.white : new Color(0, 0, 0, 0);
		}

		public void SetFloat(string name, float value) { props[name] = value; }
		public float GetFloat(string name) { object o; return props.TryGetValue(name, out o) && o is float ? (float)o : 0f; }
		public void SetInt(string name, int value) { props[name] = (float)value; }
		public int GetInt(string name) { return (int)GetFloat(name); }

		public void SetVector(string name, Vector4 value) { props[name] = value; }
		public Vector4 GetVector(string name) { object o; return props.TryGetValue(name, out o) && o is Vector4 ? (Vector4)o : Vector4.zero; }

		public void SetTexture(string name, Texture value) { props[name] = value; }
		public Texture GetTexture(string name) { object o; return props.TryGetValue(name, out o) ? o as Texture : null; }

		public void SetTextureOffset(string name, Vector2 value) { props[name + "_ST.offset"] = value; }
		public Vector2 GetTextureOffset(string name) { object o; return props.TryGetValue(name + "_ST.offset", out o) ? (Vector2)o : Vector2.zero; }
		public void SetTextureScale(string name, Vector2 value) { props[name + "_ST.scale"] = value; }
		public Vector2 GetTextureScale(string name) { object o; return props.TryGetValue(name + "_ST.scale", out o) ? (Vector2)o : Vector2.one; }

		public string[] shaderKeywords
		{
			get { string[] a = new string[keywords.Count]; keywords.CopyTo(a); return a; }
			set { keywords.Clear(); if (value != null) foreach (string k in value) keywords.Add(k); }
		}
	}

	public sealed class MaterialPropertyBlock
	{
		readonly Dictionary<string, object> props = new Dictionary<string, object>();
		public void SetColor(string name, Color value) { props[name] = value; }
		public void SetFloat(string name, float value) { props[name] = value; }
		public void SetVector(string name, Vector4 value) { props[name] = value; }
		public void SetTexture(string name, Texture value) { props[name] = value; }
		public Color GetColor(string name) { object o; return props.TryGetValue(name, out o) && o is Color ? (Color)o : new Color(0, 0, 0, 0); }
		public float GetFloat(string name) { object o; return props.TryGetValue(name, out o) && o is float ? (float)o : 0f; }
		public void Clear() { props.Clear(); }
		public bool isEmpty { get { return props.Count == 0; } }
	}
}
