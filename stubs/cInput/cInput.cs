// Replaces the cInput asset: named actions bound to a primary and a secondary key, read through UnityEngine.Input.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class cInput
{
	class Binding
	{
		public string primary = "None";
		public string secondary = "None";
	}

	static readonly Dictionary<string, Binding> bindings = new Dictionary<string, Binding>();
	static readonly HashSet<string> warned = new HashSet<string>();

	// Creates the persistent "cObject" that callers look for to know the keys are registered.
	public static void Init()
	{
		if (GameObject.Find("cObject") == null)
		{
			GameObject go = new GameObject("cObject");
			UnityEngine.Object.DontDestroyOnLoad(go);
		}
	}

	// Defines (or redefines) an action.
	public static void SetKey(string action, string primary, string secondary = "None")
	{
		Init();
		Binding b = new Binding();
		b.primary = string.IsNullOrEmpty(primary) ? "None" : primary;
		b.secondary = string.IsNullOrEmpty(secondary) ? "None" : secondary;
		bindings[action] = b;
	}

	public static void ChangeKey(string action, string primary)
	{
		Binding b;
		if (!bindings.TryGetValue(action, out b))
		{
			SetKey(action, primary);
			return;
		}
		b.primary = string.IsNullOrEmpty(primary) ? "None" : primary;
	}

	public static void ChangeKey(string action, string primary, string secondary)
	{
		ChangeKey(action, primary);
		bindings[action].secondary = string.IsNullOrEmpty(secondary) ? "None" : secondary;
	}

	// input 1 = primary, 2 = secondary.
	public static string GetText(string action, int input = 1)
	{
		Binding b;
		if (!bindings.TryGetValue(action, out b))
			return string.Empty;
		return input == 2 ? b.secondary : b.primary;
	}

	// 0 = held, 1 = went down this frame, 2 = went up this frame.
	static bool Test(string keyName, int mode)
	{
		if (string.IsNullOrEmpty(keyName) || keyName == "None")
			return false;
		if (keyName == "Mouse Wheel Up" || keyName == "Mouse Wheel Down")
		{
			if (mode == 2)
				return false;
			float wheel = Input.GetAxis("Mouse ScrollWheel");
			return keyName == "Mouse Wheel Up" ? wheel > 0f : wheel < 0f;
		}
		KeyCode key;
		string name = keyName.Replace(" ", "");
		if (name.Length == 1 && char.IsDigit(name[0]))
			name = "Alpha" + name;
		if (!Enum.TryParse(name, true, out key) || !Enum.IsDefined(typeof(KeyCode), key))
		{
			if (warned.Add(keyName))
				Debug.LogWarning("cInput: unknown key name " + keyName);
			return false;
		}
		if (mode == 1) return Input.GetKeyDown(key);
		if (mode == 2) return Input.GetKeyUp(key);
		return Input.GetKey(key);
	}

	static bool Check(string action, int mode)
	{
		Binding b;
		if (!bindings.TryGetValue(action, out b))
		{
			if (warned.Add("action:" + action))
				Debug.LogWarning("cInput: no key is set for " + action);
			return false;
		}
		return Test(b.primary, mode) || Test(b.secondary, mode);
	}

	public static bool GetKey(string action) { return Check(action, 0); }
	public static bool GetKeyDown(string action) { return Check(action, 1); }
	public static bool GetKeyUp(string action) { return Check(action, 2); }
	public static bool GetButton(string action) { return Check(action, 0); }
	public static bool GetButtonDown(string action) { return Check(action, 1); }
	public static bool GetButtonUp(string action) { return Check(action, 2); }
}
