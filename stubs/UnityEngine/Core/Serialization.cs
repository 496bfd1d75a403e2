// Stand-in for Unity's field serialization: the defaults a loaded component gets and the field copy Instantiate makes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Serialization
	{
		const int MaxDepth = 7;
		static readonly Assembly s_Stubs = typeof(Object).Assembly;
		static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

		static bool IsCoreBase(Type t)
		{
			return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
				|| t == typeof(Transform) || t == typeof(ScriptableObject);
		}

		// Serialized fields: public or [SerializeField] ones of the game's classes; every field of a
		// stand-in class (their state plays the engine's native data). Engine base classes excluded.
		internal static FieldInfo[] Fields(Type type)
		{
			lock (s_Fields)
			{
				FieldInfo[] found;
				if (s_Fields.TryGetValue(type, out found)) return found;
				List<FieldInfo> list = new List<FieldInfo>();
				for (Type t = type; t != null && t != typeof(object) && !IsCoreBase(t); t = t.BaseType)
				{
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
						if (t.Assembly == s_Stubs || f.IsPublic || f.IsDefined(typeof(SerializeField), true)) list.Add(f);
					}
				}
				found = list.ToArray();
				s_Fields[type] = found;
				return found;
			}
		}

		static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

		static bool IsUnityEvent(Type t)
		{
			for (; t != null; t = t.BaseType)
				if (t.FullName == "UnityEngine.Events.UnityEventBase") return true;
			return false;
		}

		static bool IsSystem(Type t)
		{
			return t.Assembly == typeof(object).Assembly || (t.Namespace ?? "").StartsWith("System");
		}

		// A class Unity serializes by value ([Serializable] game class, or an engine class such as AnimationCurve).
		static bool IsValueClass(Type t)
		{
			if (!t.IsClass || t.IsAbstract || t.IsGenericType || typeof(Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t) || IsSystem(t))
				return false;
			if (t.IsDefined(typeof(SerializableAttribute), false)) return true;
			return t.Assembly == s_Stubs && (t.Namespace ?? "").StartsWith("UnityEngine");
		}

		static bool IsUserStruct(Type t)
		{
			return t.IsValueType && !t.IsPrimitive && !t.IsEnum && !IsSystem(t) && t.Assembly != s_Stubs && t.IsDefined(typeof(SerializableAttribute), false);
		}

		static bool IsSerializable(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType) return true;
			if (typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && !IsList(t.GetElementType()) && IsSerializable(t.GetElementType());
			if (IsList(t))
			{
				Type e = t.GetGenericArguments()[0];
				return !e.IsArray && !IsList(e) && IsSerializable(e);
			}
			return IsValueClass(t);
		}

		static object Create(Type t)
		{
			try { return Activator.CreateInstance(t, true); }
			catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(t); }
		}

		/// Gives null serialized fields of the game's classes what Unity's loader gives them.
		internal static void ApplyDefaults(object obj, int depth)
		{
			if (depth > MaxDepth) return;
			foreach (FieldInfo f in Fields(obj.GetType()))
			{
				if (f.DeclaringType.Assembly == s_Stubs) continue;
				Type ft = f.FieldType;
				if (!IsSerializable(ft) || typeof(Object).IsAssignableFrom(ft)) continue;
				object v = f.GetValue(obj);
				if (v == null)
				{
					if (ft == typeof(string)) v = "";
					else if (ft.IsArray) v = Array.CreateInstance(ft.GetElementType(), 0);
					else if (IsList(ft)) v = Activator.CreateInstance(ft);
					else if (IsValueClass(ft) && (ft.IsDefined(typeof(SerializableAttribute), false) || ft.GetConstructor(Type.EmptyTypes) != null)) v = Create(ft);
					else continue;
					f.SetValue(obj, v);
				}
				// An unmarked user struct gets no defaults here, but TryCopy still copies it as a
				// whole boxed value on Instantiate. Unity does not serialize a custom struct
				// without [Serializable], so it would not copy that field at all.
				if (ft.IsClass && IsValueClass(ft) && ft.Assembly != s_Stubs) ApplyDefaults(v, depth + 1);
				else if (IsUserStruct(ft)) { ApplyDefaults(v, depth + 1); f.SetValue(obj, v); }
			}
		}

		/// Copies the serialized fields of src into dst; references to objects in map become their copies.
		internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
		{
			foreach (FieldInfo f in Fields(src.GetType()))
			{
				object r;
				if (TryCopy(f.FieldType, f.GetValue(src), map, depth, out r)) f.SetValue(dst, r);
			}
		}

		static bool TryCopy(Type ft, object v, Dictionary<Object, Object> map, int depth, out object r)
		{
			r = v;
			if (!IsSerializable(ft)) return false;
			if (v == null) return true;
			Object o = v as Object;
			if (o != null || v is Object)
			{
				Object m;
				if (map.TryGetValue((Object)v, out m)) r = m;
				return true;
			}
			Type vt = v.GetType();
			if (vt.IsValueType)
			{
				if (IsUserStruct(vt)) CopyFields(v, v, map, depth + 1); // v is a boxed copy already
				return true;
			}
			if (v is string) return true;
			if (vt.IsArray)
			{
				Array a = (Array)v;
				Type et = vt.GetElementType();
				Array b = Array.CreateInstance(et, a.Length);
				for (int i = 0; i < a.Length; i++)
				{
					object e;
					if (TryCopy(et, a.GetValue(i), map, depth, out e)) b.SetValue(e, i);
				}
				r = b;
				return true;
			}
			if (IsList(vt))
			{
				Type et = vt.GetGenericArguments()[0];
				IList a = (IList)v, b = (IList)Activator.CreateInstance(vt);
				foreach (object item in a)
				{
					object e;
					b.Add(TryCopy(et, item, map, depth, out e) ? e : null);
				}
				r = b;
				return true;
			}
			if (IsUnityEvent(vt) || depth >= MaxDepth) return false; // listeners added at run time are not copied
			object inst = Create(vt);
			CopyFields(v, inst, map, depth + 1);
			r = inst;
			return true;
		}
	}
}
