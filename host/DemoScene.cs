// The demo scene: `--scene Demo <Type> [<Type>...]` builds an empty scene with a camera and puts each named
// script of the game alone on its own GameObject (named after the type), as a saved demo scene would hold it: its
// references filled by SceneTools.Fill, plus the few inspector values below that it needs to act. An asset or plain
// class is made and its fields printed. `--scene Demo Library` calls the library classes nothing in the game calls.
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using IntegerFloat;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static partial class Scenes
{
	public const string Demo = "Demo";
	// Scripts of the game scene that read its managers: the demo builds that scene for them.
	static readonly string[] InGameScene = { "LineRendererPointer", "CloseFlareController", "TargetDummy" };

	static void BuildDemo()
	{
		// A sample GameConfig resource (Test reads it).
		Resources.Register("GameConfig", new TextAsset("TestBool=1\nTestFloat=2.5\nTestString=\"from asset\"\nHelpKey=F2"));
		string[] args = Environment.GetCommandLineArgs();
		int first = Array.IndexOf(args, Demo) + 1;
		// Scripts of the game scene that read its managers: it is built first (as a plain start: up to the login panel,
		// with its managers and the local pilot), and its cameras and InputManager's key bindings serve. Else a camera and
		// the game's default key bindings (InputManager sets them in the game).
		if (first > 0 && Array.Exists(args, a => Array.IndexOf(InGameScene, a) >= 0)) BuildGame();
		else
		{
			for (int i = 0; i < Bindings.GetLength(0); i++) cInput.SetKey(Bindings[i, 0], Bindings[i, 2]);
			GameObject cam = SceneTools.Obj("Main Camera", null, typeof(Camera));
			cam.tag = "MainCamera";
			cam.transform.position = new Vector3(0, 1, -10);
		}

		if (first == 0 || first == args.Length) Console.WriteLine("demo: name a script, e.g. --scene Demo Rotator, or Library");
		for (int i = first; i > 0 && i < args.Length; i++)
		{
			if (args[i] == "Library") { Library(); continue; }
			Type type = DemoType(args[i]);
			if (type == null) Console.WriteLine("demo: no type " + args[i] + " in the game (library classes: Demo Library)");
			else if (type.IsAbstract) Console.WriteLine("demo: " + type.Name + " is a static or abstract class: nothing to make");
			else if (typeof(Component).IsAssignableFrom(type)) Entry(DemoObject(new GameObject(type.Name), type).GetComponent(type));
			else Console.WriteLine("demo: " + type.Name + " (not a component)" + Fields(typeof(ScriptableObject).IsAssignableFrom(type) ? ScriptableObject.CreateInstance(type) : Activator.CreateInstance(type)));
		}
	}

	// A type of the game by full or short name (ProFlares.Zoom or Zoom).
	static Type DemoType(string name)
	{
		return typeof(Sys).Assembly.GetType(name) ?? Array.Find(typeof(Sys).Assembly.GetTypes(), t => t.Name == name && !t.IsNested);
	}

	// The script on go (a scene object or a prefab) in its place, with its values set, its other references filled.
	static GameObject DemoObject(GameObject go, Type type)
	{
		DemoPlace(go);
		Component script = go.AddComponent(type);
		object[] values = DemoValues(type.Name, go);
		for (int i = 0; i < values.Length; i++)
		{
			if (values[i] is Type) go.AddComponent((Type)values[i]);
			else if (values[i] is string) SceneTools.Set(script, (string)values[i], values[++i]);
		}
		SceneTools.Fill(go);
		return go;
	}

	// What each script needs to act, where a blank reference leaves it idle: a component the script reads with
	// GetComponent (a Type), or a field and its value; other entries are objects made for the scene.
	static object[] DemoValues(string type, GameObject go)
	{
		switch (type)
		{
			case "Rotator": return new object[] { "axis", Vector3.up, "spd", 90f };
			case "RotateAround": return new object[] { "Target", At("Target", new Vector3(-2, 0, 0)), "Speed", 90f };
			case "PulseScale": return new object[] { "pulseRange", new Vector2(0.5f, 1.5f) };
			case "PositionSetter": return new object[] { "posToSet", new Vector3(1, 2, 3) };
			case "RadiusChecker": return new object[] { "target", At("target", new Vector3(0, 0, 5)) };
			case "CollisionTest": return new object[] { "movingObject", At("movingObject", Vector3.zero), "desiredPositionGuide", At("desiredPositionGuide", new Vector3(0, 0, 10)), "hitColors", new[] { Color.red, Color.green }, At("Wall", new Vector3(0, 0, 5), typeof(BoxCollider)) };
			case "AddForceToTarget": return new object[] { typeof(Rigidbody), "target", At("target", new Vector3(0, 0, 10)), "force", 10f };
			case "CopyRotationValue": return new object[] { "target", At("target", Vector3.zero, typeof(RotateTransform)) };
			case "EnvironmentStabalizer": return new object[] { "piecesToStabilize", new[] { At("piece", new Vector3(0, 0, 5)).gameObject } };
			case "SmokePuff": return new object[] { "sizeCurve", AnimationCurve.Linear(0, 0, 1, 1), "driftDirection", Vector3.up, "maxSize", 2f, "duration", 3f };
			case "SmokeStack": return new object[] { "smokePrefab", DemoObject(GameObject.CreatePrefab("SmokePuff"), typeof(SmokePuff)), "frequency", 1f };
			case "ComboBoxManager": return new object[] { typeof(StyledComboBox), "items", new[] { "One", "Two", "Three" } };
			case "PixelBoy": return new object[] { "cam", go.AddComponent<Camera>() };
			case "ColorChanger": case "ColorChangerVertex": case "RecalculateNormals": return new object[] { Quad(go) };
			case "DrawPlane": return new object[] { At("Terrain", Vector3.zero, typeof(Terrain)) };
			case "SimpleMover": return new object[] { typeof(Rigidbody) };
			case "CameraBlitter": return new object[] { typeof(Camera) };
			case "VolumetricExplosion": return new object[] { typeof(MeshRenderer) };
			case "EffectTester": return new object[] { "triggerKey", "space" };
			case "PlaceholderWeapon": return new object[] { typeof(AudioSource) };
			case "LineRendererPointer": return new object[] { typeof(LineRenderer) };
			case "CloseFlareController": return new object[] { typeof(LensFlare), "distanceRange", new Vector2(10, 200), "brightnessRange", new Vector2(0, 1), "brightnessCurve", AnimationCurve.Linear(0, 0, 1, 1) };
			case "TargetDummy": return new object[] { typeof(NetSyncer) };
			case "TabNavigation": return new object[] { Form(go) };
			case "DamageIndicator": return new object[] { "scaleRange", new Vector2(1, 3), "durationRange", new Vector2(1, 3), "animCurve", new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.25f, 1), new Keyframe(1, 0)) };
			case "ErrorHandler": return new object[] { "showErrors", true };
			case "GrappleOld": return new object[] { At("Surface", new Vector3(0, 0, 50), typeof(BoxCollider)) };
			case "LaunchieGUI2": return new object[] { "llogic", UpdaterLogic(go) };
			case "ConsoleOpenAction": case "ConsoleCloseAction": return new object[] { "ConsoleGui", GameObject.Find("ConsoleGui") ?? SceneTools.Obj("ConsoleGui", null) };
			default: return new object[0];
		}
	}

	// Where a script's code expects to sit: LineRendererPointer on a child of the game scene's pilot (it reads its parent's
	// forward), CloseFlareController ahead of the pilot (it dims with the pilot's distance), GrappleOld on a child of a
	// pilot with a Rigidbody (it pulls that); the rest at the root, at the origin.
	static void DemoPlace(GameObject go)
	{
		switch (go.name)
		{
			case "LineRendererPointer": go.transform.SetParent(GameObject.Find("Player").transform, false); go.transform.localPosition = new Vector3(0, 2, 0); break;
			case "CloseFlareController": go.transform.position = new Vector3(0, 0, 100); break;
			case "GrappleOld": go.transform.SetParent(At("Pilot", Vector3.zero, typeof(Rigidbody)), false); go.GetComponentInParent<Rigidbody>().useGravity = false; break;
		}
	}

	// The one public entry nothing in the game calls, handed a sample once the scene has started, as its caller would:
	// HUDManager's Initialize message to a damage indicator, an exception to ErrorHandler.Add.
	static void Entry(Component script)
	{
		if (script is DamageIndicator || script is ErrorHandler) ((MonoBehaviour)script).StartCoroutine(Sample(script));
	}

	static IEnumerator Sample(Component script)
	{
		yield return null;
		if (script is DamageIndicator) script.SendMessage("Initialize", new PlayerManager.DamageIndicatorPackage(new Vector3(10, 0, 0), 0.5f));
		else ((ErrorHandler)script).Add(new InvalidOperationException("sample error"));
	}

	// Two InputFields, one above the other; the EventSystem (on go) selects the upper one first.
	static Transform[] Form(GameObject go)
	{
		Transform[] fields = { At("Field1", new Vector3(0, 50, 0), typeof(RectTransform), typeof(InputField)), At("Field2", new Vector3(0, -50, 0), typeof(RectTransform), typeof(InputField)) };
		go.AddComponent<EventSystem>().firstSelectedGameObject = fields[0].gameObject;
		return fields;
	}

	// The Launchie library's logic beside its window, with the Updater scene's address and game name.
	static LaunchieLogic UpdaterLogic(GameObject go)
	{
		LaunchieLogic logic = go.AddComponent<LaunchieLogic>();
		logic.url = UpdaterUrl;
		logic.game_name = "Client";
		return logic;
	}

	// A new root object at a position, with components.
	static Transform At(string name, Vector3 position, params Type[] parts)
	{
		Transform t = SceneTools.Obj(name, null, parts).transform;
		t.position = position;
		return t;
	}

	// A unit quad on go (MeshFilter and MeshRenderer), for the mesh tools.
	static MeshFilter Quad(GameObject go)
	{
		Mesh mesh = new Mesh();
		mesh.vertices = new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 1, 0), new Vector3(1, 1, 0) };
		mesh.triangles = new[] { 0, 2, 1, 1, 2, 3 };
		MeshFilter filter = go.AddComponent<MeshFilter>();
		filter.sharedMesh = mesh;
		go.AddComponent<MeshRenderer>();
		return filter;
	}

	// An object's public fields, name=value (arrays by length).
	static string Fields(object o)
	{
		string text = "";
		foreach (FieldInfo f in o.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
		{
			object v = f.GetValue(o);
			text += " " + f.Name + "=" + (v is Array ? "[" + ((Array)v).Length + "]" : v);
		}
		return text;
	}

	// The library classes nothing in the game calls, called once; the coroutine runners print each step.
	static void Library()
	{
		IFloat a = IFloat.Create(1.5f), b = IFloat.Create(2);
		Console.WriteLine("library: IFloat 1.5 + 2 = " + (a + b) + ", 1.5 * 2 = " + (a * b) + ", 1.5 / 2 = " + (a / b) + ", sqrt 2 = " + IFloat.Sqrt(b) + ", 0.1 stored as " + IFloat.Create(0.1f).Value);
		IVector3 v = IVector3.Create(1f, 2f, 2f);
		Console.WriteLine("library: IVector3 " + v + " magnitude " + v.Magnitude() + ", doubled " + v * 2 + "; IVector2 (3, 4) normalized " + IVector2.Create(3, 4).Normalize());

		Directory.CreateDirectory(Application.persistentDataPath);
		string path = Path.Combine(Application.persistentDataPath, "DemoLines.txt");
		TextFileLineReader.InitializeFile(path, new[] { "// a comment", "Alpha" });
		TextFileLineReader.InitializeFile(path, new[] { "Beta" });
		Console.WriteLine("library: TextFileLineReader " + path + " includes alpha " + TextFileLineReader.IncludesLine(path, "alpha") + ", Beta " + TextFileLineReader.IncludesLine(path, "Beta") + ", // a comment " + TextFileLineReader.IncludesLine(path, "// a comment"));

		typeof(Sys).Assembly.GetType("Boomlagoon.JSON.JSONLogger").GetMethod("Log").Invoke(null, new object[] { "library: JSONLogger.Log" });
		SceneTools.Obj("StaticCoroutine", null, typeof(StaticCoroutine));
		Coroutiner.StartCoroutine(Runners());
	}

	static IEnumerator Runners()
	{
		yield return Steps("Coroutiner", 2);
		StaticCoroutine.DoCoroutine(Steps("StaticCoroutine", 2), () => Console.WriteLine("library: StaticCoroutine onComplete at frame " + Time.frameCount));
	}

	static IEnumerator Steps(string runner, int count)
	{
		for (int i = 0; i < count; i++)
		{
			Console.WriteLine("library: " + runner + " step " + i + " at frame " + Time.frameCount);
			yield return null;
		}
	}
}
