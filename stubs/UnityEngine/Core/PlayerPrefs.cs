// Stand-in for UnityEngine's PlayerPrefs (engine not rebuilt; kept in persistentDataPath/PlayerPrefs.json, written on every change).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public class PlayerPrefs
	{
		sealed class Store
		{
			public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
			public Dictionary<string, float> Floats { get; set; } = new Dictionary<string, float>();
			public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
		}

		static readonly object s_Lock = new object();
		static Store s_Store;
		static readonly JsonSerializerOptions s_Json = new JsonSerializerOptions { WriteIndented = true, NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowNamedFloatingPointLiterals };

		internal static void Reset() { lock (s_Lock) s_Store = null; }

		static string FilePath { get { return Application.persistentDataPath + "/PlayerPrefs.json"; } }

		static Store Data
		{
			get
			{
				if (s_Store != null) return s_Store;
				try { s_Store = File.Exists(FilePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath), s_Json) : null; }
				catch (Exception e) { Console.WriteLine("[Warning] PlayerPrefs file unreadable: " + e.Message); }
				return s_Store ?? (s_Store = new Store());
			}
		}

		static void Remove(Store d, string key) { d.Ints.Remove(key); d.Floats.Remove(key); d.Strings.Remove(key); }

		/// <summary>
		/// Each setter, and DeleteKey and DeleteAll, writes the whole file to disk at once, unlike
		/// Unity, which keeps changes in memory until Save is called or the application quits.
		/// </summary>
		public static void SetInt(string key, int value) { lock (s_Lock) { Remove(Data, key); Data.Ints[key] = value; Save(); } }
		public static void SetFloat(string key, float value) { lock (s_Lock) { Remove(Data, key); Data.Floats[key] = value; Save(); } }
		public static void SetString(string key, string value) { lock (s_Lock) { Remove(Data, key); Data.Strings[key] = value ?? ""; Save(); } }

		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { lock (s_Lock) { int v; return Data.Ints.TryGetValue(key, out v) ? v : defaultValue; } }
		public static float GetFloat(string key) { return GetFloat(key, 0f); }
		public static float GetFloat(string key, float defaultValue) { lock (s_Lock) { float v; return Data.Floats.TryGetValue(key, out v) ? v : defaultValue; } }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { lock (s_Lock) { string v; return Data.Strings.TryGetValue(key, out v) ? v : defaultValue; } }

		public static bool HasKey(string key)
		{
			lock (s_Lock) return Data.Ints.ContainsKey(key) || Data.Floats.ContainsKey(key) || Data.Strings.ContainsKey(key);
		}

		public static void DeleteKey(string key) { lock (s_Lock) { Remove(Data, key); Save(); } }
		public static void DeleteAll() { lock (s_Lock) { s_Store = new Store(); Save(); } }

		public static void Save()
		{
			lock (s_Lock)
			{
				try { File.WriteAllText(FilePath, JsonSerializer.Serialize(Data, s_Json)); }
				catch (Exception e) { Console.WriteLine("[Warning] PlayerPrefs not saved: " + e.Message); }
			}
		}
	}
}
