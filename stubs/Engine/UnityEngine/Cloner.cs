// Stand-in for Unity's Instantiate: clones a whole hierarchy, copying serialized fields (public or [SerializeField],
// not [NonSerialized] nor static) deep, and pointing references to objects inside the original at their clones.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Clones GameObject trees and ScriptableObjects by copying their fields through reflection,
	/// and points references into the copied tree at the clones.
	/// </summary>
	internal static class Cloner
	{
		internal static IEnumerable<Transform> Walk(Transform t)
		{
			yield return t;
			foreach (Transform c in t.children.ToArray())
				foreach (Transform d in Walk(c)) yield return d;
		}

		internal static Object Clone(Object original, Transform parent, bool worldPositionStays = false)
		{
			if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
			if (original is ScriptableObject so)
			{
				var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
				var m = new Dictionary<object, object>();
				CopyFields(so, copy, m, true);
				copy.name = so.name + "(Clone)";
				return copy;
			}
			// Any other Object type comes back as the same instance here, whereas Unity's
			// Instantiate returns a new copy of it.
			if (!(original is GameObject) && !(original is Component)) return original;
			GameObject srcRoot = original as GameObject ?? ((Component)original).gameObject;
			var map = new Dictionary<object, object>();
			GameObject root = CloneTree(srcRoot.transform, null, map);
			root.name = srcRoot.name + "(Clone)";
			foreach (var pair in map.ToArray())
				if (pair.Key is Component src && !(src is Transform)) CopyFields(src, pair.Value, map, src.GetType().Assembly == typeof(Object).Assembly);
			foreach (var pair in map.ToArray())
				if (pair.Key is Transform st) CopyFields(st, pair.Value, map, true);
			Transform rt = root.transform;
			rt.parentT = null;
			if (parent != null)
			{
				if (worldPositionStays) { rt.parentT = null; rt.SetParent(parent, true); }
				else { rt.parentT = parent; parent.children.Add(rt); }
			}
			if (parent == null || parent.gameObject.inScene) EngineLoop.RegisterTree(rt);
			return map[original] as Object;
		}

		static GameObject CloneTree(Transform src, Transform parent, Dictionary<object, object> map)
		{
			GameObject s = src.gameObject;
			var go = new GameObject(s.name, false) { activeFlag = s.activeFlag, layer = s.layer, tag = s.tag };
			map[s] = go;
			if (src is RectTransform) go.AddComponent(typeof(RectTransform));
			map[src] = go.transform;
			if (parent != null) { go.transform.parentT = parent; parent.children.Add(go.transform); }
			foreach (Component c in s.components)
			{
				if (c is Transform || !c) continue;
				var nc = (Component)Activator.CreateInstance(c.GetType(), true);
				nc.gameObject = go;
				go.components.Add(nc);
				map[c] = nc;
			}
			foreach (Transform child in src.children) CloneTree(child, go.transform, map);
			return go;
		}

		static bool Serialized(FieldInfo f, bool engineType)
		{
			if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
			if (typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
			if (f.Name == "owner" || f.Name == "parentT" || f.Name == "children" || f.Name == "awoken" || f.Name == "started") return false;
			if (engineType) return true;
			return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
		}

		internal static IEnumerable<FieldInfo> Fields(Type t, bool engineType)
		{
			for (; t != null && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (Serialized(f, engineType || t.Assembly == typeof(Object).Assembly)) yield return f;
		}

		/// <summary>A new instance as Unity's serializer makes it: by the parameterless constructor, else without one.</summary>
		internal static object New(Type t) =>
			t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(t, true)
				: System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);

		/// <summary>As Unity's serializer does for a new script: null strings, arrays, lists and serializable classes become empty ones.</summary>
		internal static void InitSerialized(object o)
		{
			if (o.GetType().Assembly == typeof(Object).Assembly) return;
			foreach (FieldInfo f in Fields(o.GetType(), false))
			{
				if (f.GetValue(o) != null || f.DeclaringType.Assembly == typeof(Object).Assembly) continue;
				Type t = f.FieldType;
				if (t == typeof(string)) f.SetValue(o, "");
				else if (t.IsArray) f.SetValue(o, Array.CreateInstance(t.GetElementType(), 0));
				else if (typeof(Object).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract) continue;
				else if ((typeof(IList).IsAssignableFrom(t) && t.IsGenericType) || t.IsDefined(typeof(SerializableAttribute), false))
					f.SetValue(o, New(t));
			}
		}

		internal static void CopyFields(object src, object dst, Dictionary<object, object> map, bool engineType)
		{
			if (src is ISerializationCallbackReceiver r) r.OnBeforeSerialize();
			foreach (FieldInfo f in Fields(src.GetType(), engineType))
				f.SetValue(dst, CopyValue(f.GetValue(src), map));
			if (dst is ISerializationCallbackReceiver d) d.OnAfterDeserialize();
		}

		static object CopyValue(object v, Dictionary<object, object> map)
		{
			if (v == null || v is string) return v;
			Type t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || t.IsValueType) return v;
			if (v is Object o) return map.TryGetValue(o, out var c) ? c : o;
			if (v is Events.UnityEventBase ev)
			{
				var copy = (Events.UnityEventBase)Activator.CreateInstance(t);
				foreach (var call in ev.m_PersistentCalls)
					copy.m_PersistentCalls.Add(new Events.PersistentCall { target = (Object)CopyValue(call.target, map), method = call.method, argument = call.argument });
				return copy;
			}
			if (v is Array a)
			{
				Array na = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map), i);
				return na;
			}
			if (v is IList list && t.IsGenericType)
			{
				var nl = (IList)Activator.CreateInstance(t);
				foreach (object e in list) nl.Add(CopyValue(e, map));
				return nl;
			}
			if (t.IsDefined(typeof(SerializableAttribute), false) || t.Assembly == typeof(Object).Assembly)
			{
				object n = New(t);
				CopyFields(v, n, map, t.Assembly == typeof(Object).Assembly);
				return n;
			}
			return null;
		}
	}
}
