// Stand-in for Unity's player loop (engine not rebuilt): frames in real time, messages, fixed steps, coroutines, Destroy and scene loads.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace UnityEngine
{
	public static class EngineLoop
	{
		/// <summary>Host hook: builds the named scene (called by LoadScene and Application.LoadLevel).</summary>
		public static Action<string> SceneBuilder;
		/// <summary>Set by Application.Quit.</summary>
		public static bool QuitRequested;
		/// <summary>When above 0 each frame advances game time by this much and does not wait (tests).</summary>
		public static float SimulatedDeltaTime;
		/// <summary>The build's scene list, for Application.LoadLevel(int) and loadedLevel.</summary>
		public static readonly List<string> SceneNames = new List<string>();

		internal static int s_MainThreadId;
		internal static int s_LoadDepth;
		internal static readonly List<Component> s_Components = new List<Component>();
		internal static readonly List<Component> s_PendingStart = new List<Component>();
		internal static readonly List<KeyValuePair<Object, float>> s_PendingDestroy = new List<KeyValuePair<Object, float>>();
		internal static string s_PendingLevel;
		internal static AsyncOperation s_PendingLevelOp;
		static readonly Stopwatch s_Clock = Stopwatch.StartNew();
		static double s_LastFrame = -1;
		static bool s_LoadedOnce;

		static void MarkMainThread()
		{
			if (s_MainThreadId == 0) s_MainThreadId = Thread.CurrentThread.ManagedThreadId;
		}

		/// <summary>Runs one frame: time, input, Start, fixed steps (FixedUpdate, physics,
		/// WaitForFixedUpdate), Update, coroutines, Invoke, LateUpdate, image effects, OnGUI, end of frame, Destroy, level load.</summary>
		public static void Frame()
		{
			MarkMainThread();
			float dt;
			if (SimulatedDeltaTime > 0f) dt = SimulatedDeltaTime;
			else
			{
				double interval = 1.0 / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60);
				if (s_LastFrame >= 0)
				{
					double wait = s_LastFrame + interval - s_Clock.Elapsed.TotalSeconds;
					if (wait > 0.001) Thread.Sleep((int)(wait * 1000));
				}
				double now = s_Clock.Elapsed.TotalSeconds;
				dt = s_LastFrame < 0 ? (float)interval : (float)(now - s_LastFrame);
				s_LastFrame = now;
			}
			Time.Advance(dt);
			Guard(Input.BeginFrame);
			RunStarts();

			float fdt = Time.fixedDeltaTime;
			int steps = 0;
			while (Time.s_FixedTime + fdt <= Time.s_Time + 1e-5f)
			{
				if (++steps > 50) { Time.s_FixedTime = Time.s_Time; break; }
				Time.s_FixedTime += fdt;
				Time.s_InFixed = true;
				try
				{
					CallAll("FixedUpdate");
					float step = fdt;
					Guard(() => Physics.Step(step));
					Coroutines.Run(Coroutine.Wait.Fixed);
				}
				finally { Time.s_InFixed = false; }
				fdt = Time.fixedDeltaTime;
			}

			RunStarts();
			CallAll("Update");
			Coroutines.Run(Coroutine.Wait.Frame);
			MonoBehaviour.RunInvokes();
			CallAll("LateUpdate");
			Guard(RenderImageEffects);
			CallAll("OnGUI");
			Coroutines.Run(Coroutine.Wait.EndOfFrame);
			ProcessDestroys();
			if (s_PendingLevel != null)
			{
				string level = s_PendingLevel;
				AsyncOperation op = s_PendingLevelOp;
				s_PendingLevel = null;
				s_PendingLevelOp = null;
				LoadScene(level);
				if (op != null) op.isDone = true;
			}
			s_Components.RemoveAll(c => c.m_Destroyed);
			Guard(Input.EndFrame);
		}

		/// <summary>Destroys every scene object not marked DontDestroyOnLoad (prefabs stay), then builds the
		/// scene through SceneBuilder inside BeginLoad/EndLoad. Application.LoadLevel ends up here at the end of a frame.</summary>
		public static void LoadScene(string name)
		{
			MarkMainThread();
			foreach (GameObject go in GameObject.s_All.ToArray())
				if (!go.m_Destroyed && go.m_Transform.m_Parent == null && !go.m_DontDestroy && !go.m_IsPrefab) DestroyNow(go);
			Application.loadedLevelName = name;
			Application.loadedLevel = Math.Max(0, SceneNames.IndexOf(name));
			Time.s_LevelLoadTime = Time.s_Time;
			BeginLoad();
			try
			{
				if (SceneBuilder != null) SceneBuilder(name);
				else Debug.LogError("No scene builder: cannot load " + name);
			}
			catch (Exception e) { Debug.LogException(e); }
			finally { EndLoad(); }
			if (s_LoadedOnce) SendToAll("OnLevelWasLoaded", Application.loadedLevel);
			s_LoadedOnce = true;
		}

		/// <summary>Host hook: while loading, new objects get no Awake/OnEnable, so inspector fields can be set
		/// first. EndLoad then wakes every active object, as Unity does after loading a scene. Nestable.</summary>
		public static void BeginLoad() { MarkMainThread(); s_LoadDepth++; }

		public static void EndLoad()
		{
			if (s_LoadDepth > 0) s_LoadDepth--;
			if (s_LoadDepth > 0) return;
			foreach (GameObject go in GameObject.s_All.ToArray())
				foreach (Component c in go.m_Components.ToArray()) Refresh(c);
		}

		/// <summary>Sends a message (e.g. "OnApplicationFocus", false) to every script on an active object.</summary>
		public static void SendToAll(string message) { SendToAll(message, null, false); }
		public static void SendToAll(string message, object arg) { SendToAll(message, arg, true); }

		static void SendToAll(string message, object arg, bool hasArg)
		{
			foreach (Component c in s_Components.ToArray())
			{
				if (c.m_Destroyed || !c.m_Awoken || !(c is MonoBehaviour) || !c.m_GameObject.IsLive) continue;
				if (hasArg) Messages.Call(c, message, arg);
				else Messages.Call(c, message);
			}
		}

		/// <summary>Ends the run as Unity does on quit: OnApplicationQuit to all, then every object destroyed.</summary>
		public static void Shutdown()
		{
			SendToAll("OnApplicationQuit");
			foreach (GameObject go in GameObject.s_All.ToArray())
				if (!go.m_Destroyed && go.m_Transform.m_Parent == null) DestroyNow(go);
		}

		/// <summary>Test hook: Shutdown, then clears what the engine keeps between runs (pending lists, invokes,
		/// Resources registry, cached PlayerPrefs, input, GUI clicks, quit flag, time scale), as at a fresh start.</summary>
		public static void Reset()
		{
			Shutdown();
			s_Components.Clear();
			s_PendingStart.Clear();
			s_PendingDestroy.Clear();
			s_PendingLevel = null;
			s_PendingLevelOp = null;
			s_LoadDepth = 0;
			s_LoadedOnce = false;
			QuitRequested = false;
			MonoBehaviour.s_Invokes.Clear();
			Resources.Reset();
			PlayerPrefs.Reset();
			Input.Reset();
			GUI.BeginFrame();
			GUI.EndFrame();
			Time.timeScale = 1f;
			Time.fixedDeltaTime = 0.02f;
			Time.s_FixedTime = Time.s_Time;
			Time.s_InFixed = false;
		}

		static void Guard(Action a)
		{
			try { a(); }
			catch (Exception e) { Debug.LogException(e); }
		}

		static void RunStarts()
		{
			for (int guard = 0; guard < 100 && s_PendingStart.Count > 0; guard++)
			{
				Component[] batch = s_PendingStart.ToArray();
				s_PendingStart.Clear();
				foreach (Component c in batch)
				{
					if (c.m_Destroyed || !c.m_Live || c.m_Started) continue;
					c.m_Started = true;
					Messages.Call(c, "Start");
				}
			}
		}

		// Cameras draw nothing, but the image effects on a live camera get OnRenderImage(source, destination) after
		// LateUpdate as in Unity: chained through temporary textures, the last one writing the camera's target (null = screen).
		static void RenderImageEffects()
		{
			foreach (Camera cam in Camera.allCameras)
			{
				List<KeyValuePair<Component, System.Reflection.MethodInfo>> effects = new List<KeyValuePair<Component, System.Reflection.MethodInfo>>();
				foreach (Component c in cam.gameObject.m_Components.ToArray())
				{
					if (!(c is MonoBehaviour) || !c.m_Live || !c.m_Started || c.m_Destroyed) continue;
					for (System.Type t = c.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
					{
						System.Reflection.MethodInfo m = t.GetMethod("OnRenderImage", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public
							| System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly, null, new[] { typeof(RenderTexture), typeof(RenderTexture) }, null);
						if (m != null) { effects.Add(new KeyValuePair<Component, System.Reflection.MethodInfo>(c, m)); break; }
					}
				}
				if (effects.Count == 0) continue;
				RenderTexture src = RenderTexture.GetTemporary(cam.pixelWidth, cam.pixelHeight, 24);
				for (int i = 0; i < effects.Count; i++)
				{
					RenderTexture dest = i == effects.Count - 1 ? cam.targetTexture : RenderTexture.GetTemporary(cam.pixelWidth, cam.pixelHeight, 24);
					Messages.Invoke(effects[i].Value, effects[i].Key, new object[] { src, dest });
					RenderTexture.ReleaseTemporary(src);
					src = dest;
				}
			}
		}

		static void CallAll(string message)
		{
			foreach (Component c in s_Components.ToArray())
			{
				if (!c.m_Live || !c.m_Started || c.m_Destroyed) continue;
				System.Reflection.MethodInfo m = Messages.FindNoArg(c.GetType(), message);
				if (m != null) Messages.Invoke(m, c, null);
			}
		}

		// Brings one component in line with its object's state: Awake once the object is active,
		// OnEnable/OnDisable as it becomes live or not; an inactive object's coroutines stop.
		internal static void Refresh(Component c)
		{
			if (s_LoadDepth > 0 || c.m_Destroyed || c.m_GameObject == null) return;
			GameObject go = c.m_GameObject;
			if (!c.m_Awoken && go.IsLive)
			{
				c.m_Awoken = true;
				Messages.Call(c, "Awake");
				if (c.m_Destroyed) return;
			}
			bool live = c.m_Awoken && go.IsLive && c.IsEnabledFlag;
			if (live && !c.m_Live)
			{
				c.m_Live = true;
				if (!c.m_Started) s_PendingStart.Add(c);
				Messages.Call(c, "OnEnable");
			}
			else if (!live && c.m_Live)
			{
				c.m_Live = false;
				Messages.Call(c, "OnDisable");
			}
			if (!go.activeInHierarchy && c is MonoBehaviour) Coroutines.Stop((MonoBehaviour)c, x => true);
		}

		static void ProcessDestroys()
		{
			for (int guard = 0; guard < 20 && s_PendingDestroy.Count > 0; guard++)
			{
				List<Object> due = new List<Object>();
				s_PendingDestroy.RemoveAll(kv =>
				{
					if (kv.Value > Time.s_Time + 1e-5f) return false;
					due.Add(kv.Key);
					return true;
				});
				if (due.Count == 0) break;
				foreach (Object o in due) DestroyNow(o);
			}
		}

		// Destroys at once: OnDisable, then OnDestroy (for woken components), then the object is gone.
		internal static void DestroyNow(Object obj)
		{
			if (obj == null) return;
			GameObject go = obj as GameObject;
			Component comp = obj as Component;
			if (go == null && comp == null)
			{
				if (obj is ScriptableObject) { Messages.CallNoArg(obj, "OnDisable"); Messages.CallNoArg(obj, "OnDestroy"); }
				obj.m_Destroyed = true;
				return;
			}
			if (comp is Transform)
			{
				Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
				return;
			}
			List<Component> comps = new List<Component>();
			List<GameObject> objs = new List<GameObject>();
			if (go != null) CollectTree(go, objs, comps);
			else comps.Add(comp);

			foreach (Component c in comps)
				if (c.m_Live && !c.m_Destroyed) { c.m_Live = false; Messages.Call(c, "OnDisable"); }
			foreach (Component c in comps)
			{
				if (c is MonoBehaviour) Coroutines.Stop((MonoBehaviour)c, x => true);
				if (c.m_Awoken && !c.m_Destroyed) Messages.Call(c, "OnDestroy");
			}
			foreach (Component c in comps) c.m_Destroyed = true;
			if (go == null)
			{
				comp.m_GameObject.m_Components.Remove(comp);
				return;
			}
			foreach (GameObject g in objs) g.m_Destroyed = true;
			Transform t = go.m_Transform;
			if (t.m_Parent != null) t.m_Parent.m_Children.Remove(t);
			GameObject.s_All.RemoveAll(g => g.m_Destroyed);
		}

		static void CollectTree(GameObject go, List<GameObject> objs, List<Component> comps)
		{
			objs.Add(go);
			comps.AddRange(go.m_Components);
			foreach (Transform c in go.m_Transform.m_Children.ToArray()) CollectTree(c.gameObject, objs, comps);
		}
	}
}
