// Stand-in for Unity's script message dispatch: methods found by name (any access, inherited), cached per type.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Messages
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Dictionary<Type, Dictionary<string, MethodInfo[]>> s_Cache = new Dictionary<Type, Dictionary<string, MethodInfo[]>>();

		// Methods of that name with 0 or 1 parameters, most derived first (an override hides its base).
		internal static MethodInfo[] Find(Type type, string name)
		{
			lock (s_Cache)
			{
				Dictionary<string, MethodInfo[]> byName;
				if (!s_Cache.TryGetValue(type, out byName)) s_Cache[type] = byName = new Dictionary<string, MethodInfo[]>();
				MethodInfo[] found;
				if (byName.TryGetValue(name, out found)) return found;
				List<MethodInfo> list = new List<MethodInfo>();
				HashSet<MethodInfo> seenBases = new HashSet<MethodInfo>();
				for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
				{
					foreach (MethodInfo m in t.GetMethods(Flags))
					{
						if (m.Name != name || m.IsGenericMethodDefinition || m.GetParameters().Length > 1) continue;
						if (m.IsAssembly && m.DeclaringType.Assembly == typeof(Object).Assembly) continue;
						if (!seenBases.Add(m.GetBaseDefinition())) continue;
						list.Add(m);
					}
				}
				found = list.ToArray();
				byName[name] = found;
				return found;
			}
		}

		internal static MethodInfo FindNoArg(Type type, string name)
		{
			foreach (MethodInfo m in Find(type, name))
				if (m.GetParameters().Length == 0) return m;
			return null;
		}

		// Calls m on target; an exception is logged. A returned IEnumerator on a MonoBehaviour runs as a coroutine.
		internal static object Invoke(MethodInfo m, object target, object[] args)
		{
			object result;
			try { result = m.Invoke(target, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, target as Object); return null; }
			catch (Exception e) { Debug.LogException(e, target as Object); return null; }
			IEnumerator routine = result as IEnumerator;
			MonoBehaviour mb = target as MonoBehaviour;
			if (routine != null && mb != null && m.ReturnType == typeof(IEnumerator)) Coroutines.Start(mb, routine, m.Name);
			return result;
		}

		internal static bool CallNoArg(Object target, string name)
		{
			MethodInfo m = FindNoArg(target.GetType(), name);
			if (m == null) return false;
			Invoke(m, target, null);
			return true;
		}

		// Picks the method a message with (or without) an argument reaches; err explains a mismatch.
		static MethodInfo Pick(Type type, string name, object value, bool hasArg, out string err)
		{
			err = null;
			MethodInfo noArg = null, oneArg = null;
			foreach (MethodInfo m in Find(type, name))
			{
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length == 0) { if (noArg == null) noArg = m; continue; }
				if (oneArg != null) continue;
				Type pt = ps[0].ParameterType;
				if (!hasArg || (value == null ? !pt.IsValueType || Nullable.GetUnderlyingType(pt) != null : pt.IsInstanceOfType(value))) oneArg = m;
				else if (err == null) err = "Failed to call function " + name + " of class " + type.Name + "\nCalling function " + name + " with wrong parameter type";
			}
			if (hasArg && oneArg != null) return oneArg;
			if (noArg != null) { err = null; return noArg; }
			if (!hasArg && oneArg != null)
				err = "Failed to call function " + name + " of class " + type.Name + "\nCalling function " + name + " with no parameters but the function requires 1.";
			return null;
		}

		// SendMessage to every MonoBehaviour of an active object; true when some script has the method.
		internal static bool SendToObject(GameObject go, string name, object value, bool hasArg)
		{
			if (go == null || !go.IsLive) return false;
			bool got = false;
			foreach (Component c in go.m_Components.ToArray())
			{
				if (c.m_Destroyed || !(c is MonoBehaviour)) continue;
				string err;
				MethodInfo m = Pick(c.GetType(), name, value, hasArg, out err);
				if (err != null) { Debug.LogError(err); got = true; continue; }
				if (m == null) continue;
				got = true;
				Invoke(m, c, m.GetParameters().Length == 1 ? new object[] { value } : null);
			}
			return got;
		}

		// For StartCoroutine(string[, value]).
		internal static IEnumerator CallForRoutine(MonoBehaviour mb, string name, object value, bool hasArg)
		{
			string err;
			MethodInfo m = Pick(mb.GetType(), name, value, hasArg, out err);
			if (m == null || m.ReturnType != typeof(IEnumerator)) return null;
			try { return (IEnumerator)m.Invoke(mb, m.GetParameters().Length == 1 ? new object[] { value } : null); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, mb); return null; }
		}

		// A lifecycle or loop message (no argument unless given).
		internal static void Call(Component c, string name)
		{
			MethodInfo m = FindNoArg(c.GetType(), name);
			if (m != null) Invoke(m, c, null);
		}

		internal static void Call(Component c, string name, object value)
		{
			string err;
			MethodInfo m = Pick(c.GetType(), name, value, true, out err);
			if (m != null) Invoke(m, c, m.GetParameters().Length == 1 ? new object[] { value } : null);
		}
	}
}
