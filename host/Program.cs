// The host: does Unity's part for the game's scripts. Builds the named scene, runs the player loop
// and feeds a user's input verbs, one per line on standard input, between frames.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class HostProgram
{
	static readonly ConcurrentQueue<string> verbs = new ConcurrentQueue<string>();
	static float waitUntil;

	public static int Main(string[] args)
	{
		string scene = Scenes.Game;
		for (int i = 0; i < args.Length - 1; i++)
		{
			if (args[i] == "--scene")
			{
				scene = args[i + 1];
			}
		}
		EngineLoop.SceneBuilder = Scenes.Build;
		Application.LoadLevel(scene);

		Thread reader = new Thread(() =>
		{
			string line;
			while ((line = Console.In.ReadLine()) != null)
			{
				verbs.Enqueue(line);
			}
		});
		reader.IsBackground = true;
		reader.Start();

		while (!EngineLoop.QuitRequested)
		{
			string line;
			while (Time.realtimeSinceStartup >= waitUntil && verbs.TryDequeue(out line))
			{
				RunVerb(line.Trim());
			}
			EngineLoop.Frame();
		}
		EngineLoop.Shutdown();
		return 0;
	}

	/// <summary>Runs one input verb (see README). Unknown verbs are reported and skipped.</summary>
	public static void RunVerb(string line)
	{
		if (line.Length == 0 || line.StartsWith("#"))
		{
			return;
		}
		string[] parts = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
		string verb = parts[0];
		try
		{
			switch (verb)
			{
				case "wait":
					waitUntil = Time.realtimeSinceStartup + Single.Parse(parts[1], CultureInfo.InvariantCulture);
					break;
				case "key":
					KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), parts[1], true);
					Input.HostPressKey(key, parts.Length > 2 ? Single.Parse(parts[2], CultureInfo.InvariantCulture) : 0f);
					break;
				case "axis":
					// The value is the last word; the name may hold spaces ("Mouse X").
					int cut = line.LastIndexOf(' ');
					Input.HostSetAxis(line.Substring(5, cut - 5).Trim(), Single.Parse(line.Substring(cut + 1), CultureInfo.InvariantCulture));
					break;
				case "type":
					Find(parts[1], true).GetComponent<InputField>().text = parts.Length > 2 ? parts[2] : "";
					break;
				case "click":
					string[] click = line.Split(new[] { ' ' }, 4, StringSplitOptions.RemoveEmptyEntries);
					Click(Find(click[1], true), click[2], click.Length > 3 ? click[3] : null);
					break;
				case "gui":
					// Bare `gui`: the first button drawn without text (an image button).
					GUI.HostClick(line.Length > 3 ? line.Substring(4).Trim() : "");
					break;
				case "show":
					Console.WriteLine(Show(Find(line.Substring(5).Trim())));
					break;
				case "quit":
					Application.Quit();
					break;
				default:
					Console.WriteLine("host: unknown verb " + verb);
					break;
			}
		}
		catch (Exception e)
		{
			Console.WriteLine("host: " + line + ": " + (e.InnerException ?? e).Message);
		}
	}

	/// <summary>
	/// Finds an object by name or path (a/b: b under a); name#n is the n-th match in hierarchy order. What a user
	/// acts on (click, type) is found among the objects active in the hierarchy; show reads inactive ones too.
	/// </summary>
	public static GameObject Find(string name, bool activeOnly = false)
	{
		int hash = name.LastIndexOf('#'), n;
		if (hash <= 0 || !int.TryParse(name.Substring(hash + 1), out n)) n = 1;
		else name = name.Substring(0, hash);
		List<GameObject> found = new List<GameObject>();
		foreach (GameObject go in Resources.FindObjectsOfTypeAll<GameObject>())
		{
			if (go.transform.parent == null && !go.isPrefab) Collect(go.transform, name, activeOnly, found);
		}
		if (n < 1 || n > found.Count)
		{
			throw new ArgumentException((activeOnly ? "refused: no shown object " : "no object ") + name + (n > 1 ? " #" + n : ""));
		}
		return found[n - 1];
	}

	static void Collect(Transform t, string name, bool activeOnly, List<GameObject> found)
	{
		if (Matches(t, name) && (!activeOnly || t.gameObject.activeInHierarchy)) found.Add(t.gameObject);
		foreach (Transform child in t) Collect(child, name, activeOnly, found);
	}

	// Whether t ends the path (its name, its parent's before a '/', ...; a leading '/' starts at a root).
	static bool Matches(Transform t, string path)
	{
		string[] names = path.TrimStart('/').Split('/');
		for (int i = names.Length - 1; i >= 0; i--, t = t.parent)
		{
			if (t == null || t.gameObject.name != names[i]) return false;
		}
		return !path.StartsWith("/") || t == null;
	}

	/// <summary>
	/// What a user presses: a public method of a component on a shown object. A MenuManager handler only while a
	/// shown panel holds a button that calls it (Scenes.PanelButtons); anything else is refused and nothing changes.
	/// </summary>
	static void Click(GameObject target, string method, string arg)
	{
		foreach (MonoBehaviour behaviour in target.GetComponents<MonoBehaviour>())
		{
			foreach (MethodInfo m in behaviour.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public))
			{
				ParameterInfo[] ps = m.GetParameters();
				if (m.Name != method || ps.Length > 1 || (arg == null) != (ps.Length == 0))
				{
					continue;
				}
				if (behaviour is MenuManager && !Scenes.OnShownPanel((MenuManager)behaviour, method))
				{
					Console.WriteLine("host: click " + target.name + " " + method + ": refused: no shown panel has a button for it");
					return;
				}
				object[] values = ps.Length == 0 ? new object[0] : new[] { Convert(arg, ps[0].ParameterType) };
				m.Invoke(behaviour, values);
				return;
			}
		}
		throw new ArgumentException("refused: no public method " + method + " on " + target.name);
	}

	static object Convert(string arg, Type type)
	{
		if (type == typeof(GameObject))
		{
			return Find(arg, true);
		}
		if (typeof(Component).IsAssignableFrom(type))
		{
			return Find(arg, true).GetComponent(type);
		}
		if (type.IsEnum)
		{
			return Enum.Parse(type, arg, true);
		}
		return System.Convert.ChangeType(arg, type, CultureInfo.InvariantCulture);
	}

	/// <summary>Active state, position, rotation, scale, mesh and UI values of an object.</summary>
	public static string Show(GameObject go)
	{
		string text = go.name + " active=" + go.activeInHierarchy + " position=" + go.transform.position + " rotation=" + go.transform.eulerAngles + " scale=" + go.transform.localScale;
		Mesh mesh = go.GetComponent<MeshFilter>() != null ? go.GetComponent<MeshFilter>().sharedMesh : null;
		if (mesh != null && mesh.vertexCount > 0) text += " vertices=" + mesh.vertexCount + " last=" + mesh.vertices[mesh.vertexCount - 1] + (mesh.colors.Length > 0 ? " colour=" + mesh.colors[0] : "");
		Text label = go.GetComponent<Text>();
		if (label != null) text += " text=\"" + label.text + "\"";
		InputField field = go.GetComponent<InputField>();
		if (field != null) text += " input=\"" + field.text + "\"";
		Toggle toggle = go.GetComponent<Toggle>();
		if (toggle != null) text += " isOn=" + toggle.isOn;
		Slider slider = go.GetComponent<Slider>();
		if (slider != null) text += " value=" + slider.value;
		Image image = go.GetComponent<Image>();
		if (image != null) text += " fill=" + image.fillAmount + " color=" + image.color;
		// The stand-in LineRenderer has no GetPosition; its positions are read where it keeps them.
		LineRenderer line = go.GetComponent<LineRenderer>();
		if (line != null) text += " line=" + string.Join(" ", (Vector3[])typeof(LineRenderer).GetField("m_Positions", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(line));
		LensFlare flare = go.GetComponent<LensFlare>();
		if (flare != null) text += " brightness=" + flare.brightness;
		NetSyncer syncer = go.GetComponent<NetSyncer>();
		if (syncer != null) text += " netSyncer id=" + syncer.id + " owner=" + syncer.owner + (NetworkTrafficManager.netSyncers != null && NetworkTrafficManager.netSyncers.Contains(syncer) ? " registered" : "");
		EventSystem events = go.GetComponent<EventSystem>();
		if (events != null) text += " selected=" + (events.currentSelectedGameObject != null ? events.currentSelectedGameObject.name : "none");
		foreach (StyledComboBox box in go.GetComponentsInChildren<StyledComboBox>(true))
		{
			text += (box.gameObject != go ? "\n  " + box.name + ":" : "") + " items=[" + string.Join(", ", box.items) + "] selected=" + (box.SelectedItem ?? "none");
		}
		foreach (Text child in go.GetComponentsInChildren<Text>())
		{
			if (child != label) text += "\n  " + child.name + ": \"" + child.text + "\"";
		}
		return text;
	}
}
