// Stand-in for Unity's coroutine scheduler and yield instructions (engine not rebuilt; the waiting rules are real).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public sealed class WaitForFixedUpdate : YieldInstruction { }
	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}

	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		float m_Until = -1f;
		public float waitTime { get; set; }
		public WaitForSecondsRealtime(float time) { waitTime = time; }
		public override bool keepWaiting
		{
			get
			{
				if (m_Until < 0f) m_Until = Time.realtimeSinceStartup + waitTime;
				return Time.realtimeSinceStartup < m_Until;
			}
		}
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> m_Predicate;
		public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
		public override bool keepWaiting { get { return !m_Predicate(); } }
	}

	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> m_Predicate;
		public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
		public override bool keepWaiting { get { return m_Predicate(); } }
	}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
		/// <summary>
		/// In this stub progress is only ever 0 or 1, unlike Unity, which reports values in between
		/// while loading. The priority and allowSceneActivation values are stored but never read,
		/// whereas Unity uses them to order loads and to hold a scene before activating it.
		/// </summary>
		public float progress { get { return isDone ? 1f : 0f; } }
		public int priority { get; set; }
		public bool allowSceneActivation { get; set; } = true;
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal enum Wait { Frame, Seconds, Fixed, EndOfFrame, Child, Custom }
		internal MonoBehaviour m_Owner;
		internal IEnumerator m_Routine;
		internal string m_MethodName;
		internal bool m_Done;
		internal Wait m_Wait;
		internal int m_Frame;
		internal float m_Until;
		internal object m_WaitOn;
		internal List<Coroutine> m_Waiters;
	}

	internal static class Coroutines
	{
		static readonly List<Coroutine> s_All = new List<Coroutine>();

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null) return null;
			if (owner == null || owner.gameObject == null || !owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + (owner != null ? owner.name : "") + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine { m_Owner = owner, m_Routine = routine, m_MethodName = methodName };
			s_All.Add(c);
			Step(c);
			return c;
		}

		internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> match)
		{
			foreach (Coroutine c in s_All)
				if (c.m_Owner == (object)owner && match(c)) c.m_Done = true;
		}

		// Runs the routine up to its next yield and records what it waits for.
		static void Step(Coroutine c)
		{
			if (c.m_Done) return;
			if (c.m_Owner.m_Destroyed) { c.m_Done = true; return; }
			object cur;
			try
			{
				if (!c.m_Routine.MoveNext()) { Finish(c); return; }
				cur = c.m_Routine.Current;
			}
			catch (Exception e)
			{
				c.m_Done = true;
				Debug.LogException(e, c.m_Owner);
				return;
			}
			if (c.m_Done) return; // stopped from inside
			c.m_Frame = Time.frameCount;
			c.m_WaitOn = cur;
			c.m_Wait = Coroutine.Wait.Frame;
			if (cur is WaitForSeconds) { c.m_Wait = Coroutine.Wait.Seconds; c.m_Until = Time.time + ((WaitForSeconds)cur).m_Seconds; }
			else if (cur is WaitForFixedUpdate) c.m_Wait = Coroutine.Wait.Fixed;
			else if (cur is WaitForEndOfFrame) c.m_Wait = Coroutine.Wait.EndOfFrame;
			else if (cur is CustomYieldInstruction || cur is AsyncOperation) c.m_Wait = Coroutine.Wait.Custom;
			else if (cur is IEnumerator) WaitFor(c, Start(c.m_Owner, (IEnumerator)cur, null));
			else if (cur is Coroutine) WaitFor(c, (Coroutine)cur);
		}

		static void WaitFor(Coroutine c, Coroutine child)
		{
			if (child == null || child.m_Done) return; // resumes next frame
			c.m_Wait = Coroutine.Wait.Child;
			c.m_WaitOn = child;
			if (child.m_Waiters == null) child.m_Waiters = new List<Coroutine>();
			child.m_Waiters.Add(c);
		}

		static void Finish(Coroutine c)
		{
			c.m_Done = true;
			if (c.m_Waiters == null) return;
			foreach (Coroutine w in c.m_Waiters)
				if (!w.m_Done && w.m_Wait == Coroutine.Wait.Child && w.m_WaitOn == (object)c) Step(w);
		}

		static bool Ready(Coroutine c, Coroutine.Wait phase)
		{
			switch (c.m_Wait)
			{
				case Coroutine.Wait.Fixed: return phase == Coroutine.Wait.Fixed;
				case Coroutine.Wait.EndOfFrame: return phase == Coroutine.Wait.EndOfFrame;
				case Coroutine.Wait.Child: return false;
			}
			if (phase != Coroutine.Wait.Frame || c.m_Frame >= Time.frameCount) return false;
			switch (c.m_Wait)
			{
				case Coroutine.Wait.Seconds: return Time.time >= c.m_Until;
				case Coroutine.Wait.Custom:
					AsyncOperation op = c.m_WaitOn as AsyncOperation;
					if (op != null) return op.isDone;
					try { return !((CustomYieldInstruction)c.m_WaitOn).keepWaiting; }
					catch (Exception e) { Debug.LogException(e); c.m_Done = true; return false; }
			}
			return true;
		}

		// One scheduler pass: Frame (after Update), Fixed (in each fixed step) or EndOfFrame.
		internal static void Run(Coroutine.Wait phase)
		{
			foreach (Coroutine c in s_All.ToArray())
			{
				if (c.m_Done) continue;
				if (c.m_Owner.m_Destroyed) { c.m_Done = true; continue; }
				if (Ready(c, phase)) Step(c);
			}
			s_All.RemoveAll(c => c.m_Done);
		}
	}
}
