// Replaces Boomlagoon.JSON's JSONObject (called members only): parsing and reading hand on to System.Text.Json.
using System;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Boomlagoon.JSON
{
	public class JSONObject
	{
		readonly JsonObject node;

		public JSONObject()
		{
			node = new JsonObject();
		}

		JSONObject(JsonObject n)
		{
			node = n;
		}

		// Returns null (and logs an error) when the text is not a JSON object.
		public static JSONObject Parse(string jsonString)
		{
			if (string.IsNullOrEmpty(jsonString))
				return null;
			try
			{
				JsonObject o = JsonNode.Parse(jsonString) as JsonObject;
				if (o != null)
					return new JSONObject(o);
				UnityEngine.Debug.LogError("JSONObject.Parse: not a JSON object");
			}
			catch (JsonException e)
			{
				UnityEngine.Debug.LogError("JSONObject.Parse: " + e.Message);
			}
			return null;
		}

		public bool ContainsKey(string key)
		{
			return node.ContainsKey(key);
		}

		JsonValueKind Kind(string key, out JsonNode value)
		{
			if (!node.TryGetPropertyValue(key, out value) || value == null)
				return JsonValueKind.Null;
			return value.GetValueKind();
		}

		// A missing key or null gives null; numbers, booleans, objects and arrays give their JSON text.
		public string GetString(string key)
		{
			JsonNode v;
			JsonValueKind k = Kind(key, out v);
			if (k == JsonValueKind.Null)
				return null;
			if (k == JsonValueKind.String)
				return v.GetValue<string>();
			return v.ToJsonString();
		}

		public bool GetBoolean(string key)
		{
			JsonNode v;
			JsonValueKind k = Kind(key, out v);
			return k == JsonValueKind.True;
		}

		public void Add(string key, string value) { node[key] = value; }
		public void Add(string key, double value) { node[key] = value; }
		public void Add(string key, bool value) { node[key] = value; }

		public override string ToString()
		{
			return node.ToJsonString();
		}
	}
}
