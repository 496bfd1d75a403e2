// The demo scene (U1-U4): `--scene Demo <Type> [<Type>...]` builds an empty scene with a camera and puts each named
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

public static partial class Scenes
{
	public const string Demo = "Demo";

	static void BuildDemo()
	{
		// A sample GameConfig resource (Test reads it) and the game's default key bindings (InputManager sets them in the game).
		Resources.Register("GameConfig", new TextAsset("TestBool=1\nTestFloat=2.5\nTestString=\"from asset\"\nHelpKey=F2"));
		for (int i = 0; i < Bindings.GetLength(0); i++) cInput.SetKey(Bindings[i, 0], Bindings[i, 2]);
		GameObject cam = SceneTools.Obj("Main Camera", null, typeof(Camera));
		cam.tag = "MainCamera";
		cam.transform.position = new Vector3(0, 1, -10);

		string[] args = Environment.GetCommandLineArgs();
		int first = Array.IndexOf(args, Demo) + 1;
		if (first == 0 || first == args.Length) Console.WriteLine("demo: name a script, e.g. --scene Demo Rotator, or Library");
		for (int i = first; i > 0 && i < args.Length; i++)
		{
			if (args[i] == "Library") { Library(); continue; }
			Type type = DemoType(args[i]);
			if (type == null) Console.WriteLine("demo: no type " + args[i] + " in the game (library classes: Demo Library)");
			else if (type.IsAbstract) Console.WriteLine("demo: " + type.Name + " is a static or abstract class: nothing to make");
			else if (typeof(Component).IsAssignableFrom(type)) DemoObject(new GameObject(type.Name), type);
			else Console.WriteLine("demo: " + type.Name + " (not a component)" + Fields(typeof(ScriptableObject).IsAssignableFrom(type) ? ScriptableObject.CreateInstance(type) : Activator.CreateInstance(type)));
		}
	}

	// A type of the game by full or short name (ProFlares.Zoom or Zoom).
	static Type DemoType(string name)
	{
		return typeof(Sys).Assembly.GetType(name) ?? Array.Find(typeof(Sys).Assembly.GetTypes(), t => t.Name == name && !t.IsNested);
	}

	// The script on go (a scene object or a prefab) with its values set, its other references filled.
	static GameObject DemoObject(GameObject go, Type type)
	{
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
			case "CollisionTest": return new object[] { "movingObject", At("movingObject", Vector3.zero), "desiredPositionGuide", At("desiredPositionGuide", new Vector3(0, 0, 10)) };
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
			case "CloseFlareController": return new object[] { typeof(LensFlare) };
			case "TargetDummy": return new object[] { typeof(NetSyncer) };
			case "TabNavigation": return new object[] { typeof(EventSystem) };
			default: return new object[0];
		}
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

	// U2/U3: the library classes nothing in the game calls, called once; the coroutine runners print each step.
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
