// Stand-in for UnityEngine.Object, GameObject, Component, Transform and Behaviour: a scene of objects with Unity's
// null semantics for destroyed objects, activation, component lookup, messages by name and Instantiate cloning.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		string objName;
		internal bool destroyed;
		internal bool dontDestroyOnLoad;
		public virtual string name { get => objName; set => objName = value; }

		public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
		public static bool operator ==(Object a, Object b)
		{
			bool an = !a, bn = !b;
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) => !(a == b);
		public override bool Equals(object o) => o is Object other ? this == other : (o == null && !this);
		public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
		public override string ToString() => name + " (" + GetType().Name + ")";

		public static void Destroy(Object obj, float t = 0) => EngineLoop.ScheduleDestroy(obj, t);
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			// Any object is accepted and its root is the one marked, whereas Unity applies
			// DontDestroyOnLoad only to root objects or components on them and just logs a warning
			// for a child.
			if (go) go.transform.root.gameObject.dontDestroyOnLoad = true;
		}
		public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null);
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Cloner.Clone(original, parent, worldPositionStays);
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			var list = new List<T>();
			foreach (GameObject go in EngineLoop.SceneObjects())
			{
				if (!go.activeInHierarchy) continue;
				if (go is T g) list.Add(g);
				foreach (Component c in go.components) if (c is T tc && c) list.Add(tc);
			}
			return list.ToArray();
		}
	}

	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }
	public enum Space { World = 0, Self = 1 }

	public class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		internal bool activeFlag = true;
		internal bool inScene;
		public int layer;
		public string tag = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, true) { }
		internal GameObject(string name, bool inScene)
		{
			this.name = name;
			this.inScene = inScene;
			components.Add(new Transform { gameObject = this });
			if (inScene) EngineLoop.Register(this);
		}

		public Transform transform => (Transform)components[0];
		public GameObject gameObject => this;
		public bool activeSelf => activeFlag;
		public bool activeInHierarchy => activeFlag && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
		public bool isLive => inScene && !destroyed;

		public void SetActive(bool value)
		{
			if (activeFlag == value) return;
			bool was = activeInHierarchy;
			activeFlag = value;
			bool now = activeInHierarchy;
			if (was != now && inScene) EngineLoop.ActivationChanged(this, now);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type)
		{
			if (type == typeof(Transform)) return transform;
			Component c;
			if (typeof(RectTransform).IsAssignableFrom(type))
			{
				if (transform is RectTransform rt) return rt;
				c = (Component)Activator.CreateInstance(type, true);
				((Transform)c).TakeOver(transform);
				components[0] = c;
				c.gameObject = this;
				return c;
			}
			if (typeof(EventSystems.UIBehaviour).IsAssignableFrom(type) && !(transform is RectTransform)) AddComponent(typeof(RectTransform));
			c = (Component)Activator.CreateInstance(type, true);
			c.gameObject = this;
			Cloner.InitSerialized(c);
			components.Add(c);
			if (isLive && activeInHierarchy) EngineLoop.Awaken(c);
			return c;
		}

		public T GetComponent<T>() => transform.GetComponent<T>();
		public Component GetComponent(Type type) => transform.GetComponent(type);
		public T[] GetComponents<T>() => transform.GetComponents<T>();

		/// <summary>
		/// The options argument is ignored, so no receiver gives no error; in Unity,
		/// RequireReceiver logs an error when no component has the method.
		/// </summary>
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			foreach (Component c in components.ToArray())
				if (c is MonoBehaviour mb) Messages.Call(mb, methodName, value);
		}
		public void SendMessageUpwards(string methodName, SendMessageOptions options) => SendMessageUpwards(methodName, null, options);
		public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			for (Transform t = transform; t != null; t = t.parent)
				t.gameObject.SendMessage(methodName, value, options);
		}
	}

	public class Component : Object
	{
		internal GameObject owner;
		public GameObject gameObject { get => owner; internal set => owner = value; }
		public Transform transform => owner?.transform;
		public override string name { get => owner?.name; set { if (owner != null) owner.name = value; } }
		public string tag { get => owner.tag; set => owner.tag = value; }

		public T GetComponent<T>()
		{
			foreach (Component c in owner.components) if (c is T t && c) return t;
			return default;
		}
		public Component GetComponent(Type type) => owner.components.FirstOrDefault(c => type.IsInstanceOfType(c) && c);
		public T[] GetComponents<T>() => owner.components.Where(c => c is T && c).Cast<T>().ToArray();
		public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var list = new List<T>();
			Collect(transform, includeInactive, list);
			return list.ToArray();
		}
		static void Collect<T>(Transform t, bool includeInactive, List<T> list)
		{
			if (!includeInactive && !t.gameObject.activeInHierarchy) return;
			foreach (Component c in t.gameObject.components) if (c is T tc && c) list.Add(tc);
			foreach (Transform child in t.children.ToArray()) Collect(child, includeInactive, list);
		}
		public T GetComponentInParent<T>()
		{
			for (Transform t = transform; t != null; t = t.parent)
			{
				T c = t.GetComponent<T>();
				if (c != null) return c;
			}
			return default;
		}
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => owner.SendMessage(methodName, value, options);
	}

	public class Behaviour : Component
	{
		[SerializeField] bool m_Enabled = true;
		public bool enabled
		{
			get => m_Enabled;
			set
			{
				if (m_Enabled == value) return;
				m_Enabled = value;
				if (this is MonoBehaviour mb && owner != null && owner.isLive && owner.activeInHierarchy && mb.awoken)
					Messages.Call(mb, value ? "OnEnable" : "OnDisable");
			}
		}
		public bool isActiveAndEnabled => m_Enabled && owner != null && owner.activeInHierarchy;
	}

	public class Transform : Component
	{
		internal Transform parentT;
		internal List<Transform> children = new List<Transform>();
		[SerializeField] Vector3 m_LocalPosition;
		[SerializeField] Quaternion m_LocalRotation = Quaternion.identity;
		[SerializeField] Vector3 m_LocalScale = Vector3.one;

		internal void TakeOver(Transform old)
		{
			parentT = old.parentT;
			children = old.children;
			foreach (Transform c in children) c.parentT = this;
			if (parentT != null) parentT.children[parentT.children.IndexOf(old)] = this;
			m_LocalPosition = old.m_LocalPosition;
			m_LocalRotation = old.m_LocalRotation;
			m_LocalScale = old.m_LocalScale;
		}

		public Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
		public Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = value; }
		public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }
		public Vector3 lossyScale => parentT == null ? m_LocalScale : Vector3.Scale(parentT.lossyScale, m_LocalScale);
		public Vector3 position
		{
			get => parentT == null ? m_LocalPosition : parentT.TransformPoint(m_LocalPosition);
			set => m_LocalPosition = parentT == null ? value : parentT.InverseTransformPoint(value);
		}
		public Quaternion rotation
		{
			get => parentT == null ? m_LocalRotation : parentT.rotation * m_LocalRotation;
			set => m_LocalRotation = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value;
		}
		public Vector3 right => rotation * Vector3.right;
		public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 s = lossyScale;
			Vector3 local = Quaternion.Inverse(rotation) * (p - position);
			return new Vector3(s.x == 0 ? 0 : local.x / s.x, s.y == 0 ? 0 : local.y / s.y, s.z == 0 ? 0 : local.z / s.z);
		}

		public Transform parent { get => parentT; set => SetParent(value); }
		public Transform root { get { Transform t = this; while (t.parentT != null) t = t.parentT; return t; } }
		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];
		/// <summary>
		/// A root object is left in place here, whereas in Unity a root can be reordered among the
		/// scene's root objects.
		/// </summary>
		public void SetSiblingIndex(int index)
		{
			if (parentT == null) return;
			parentT.children.Remove(this);
			parentT.children.Insert(Mathf.Clamp(index, 0, parentT.children.Count), this);
		}
		public void SetParent(Transform p) => SetParent(p, true);
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == parentT) return;
			bool wasActive = gameObject.activeInHierarchy;
			Vector3 pos = position; Quaternion rot = rotation; Vector3 scale = lossyScale;
			parentT?.children.Remove(this);
			parentT = p;
			p?.children.Add(this);
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
				Vector3 ps = p == null ? Vector3.one : p.lossyScale;
				m_LocalScale = new Vector3(ps.x == 0 ? 0 : scale.x / ps.x, ps.y == 0 ? 0 : scale.y / ps.y, ps.z == 0 ? 0 : scale.z / ps.z);
			}
			if (p != null && p.gameObject.inScene && !gameObject.inScene) EngineLoop.RegisterTree(this);
			bool nowActive = gameObject.activeInHierarchy;
			if (wasActive != nowActive && gameObject.inScene) EngineLoop.ActivationChanged(gameObject, nowActive);
		}
		public Transform Find(string n)
		{
			string[] parts = n.Split('/');
			Transform t = this;
			foreach (string part in parts)
			{
				t = t.children.FirstOrDefault(c => c.name == part);
				if (t == null) return null;
			}
			return t;
		}
		public bool IsChildOf(Transform p) { for (Transform t = this; t != null; t = t.parentT) if (t == p) return true; return false; }
		public void Rotate(Vector3 eulers) => m_LocalRotation = m_LocalRotation * Quaternion.Euler(eulers);
		public void Translate(Vector3 translation, Space relativeTo = Space.Self)
		{
			position += relativeTo == Space.Self ? rotation * translation : translation;
		}
	}

	public class RectTransform : Transform
	{
		public Vector2 sizeDelta;
		/// <summary>
		/// Anchors are not modelled, so this is just the local x and y; in Unity, anchoredPosition
		/// is measured from the anchor reference point.
		/// </summary>
		public Vector2 anchoredPosition { get => localPosition; set => localPosition = new Vector3(value.x, value.y, localPosition.z); }
		public Vector2 pivot = new Vector2(0.5f, 0.5f);
		/// <summary>
		/// Built from sizeDelta and pivot alone; in Unity the rect also depends on the anchors and
		/// the parent's size, and equals sizeDelta only when the anchors meet at one point.
		/// </summary>
		public Rect rect => new Rect(-sizeDelta.x * pivot.x, -sizeDelta.y * pivot.y, sizeDelta.x, sizeDelta.y);
	}

	public class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal bool awoken, started;

		public Coroutine StartCoroutine(System.Collections.IEnumerator routine) => EngineLoop.StartCoroutine(this, routine);
		public void Invoke(string methodName, float time) => EngineLoop.AddInvoke(this, methodName, time, -1);
		public void InvokeRepeating(string methodName, float time, float repeatRate) => EngineLoop.AddInvoke(this, methodName, time, repeatRate);
		public void CancelInvoke(string methodName) => EngineLoop.CancelInvoke(this, methodName);
		public bool IsInvoking(string methodName) => EngineLoop.IsInvoking(this, methodName);
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
		public static ScriptableObject CreateInstance(Type t)
		{
			// The instance is named after its type here, whereas Unity leaves a new
			// ScriptableObject's name empty.
			var so = (ScriptableObject)Activator.CreateInstance(t, true);
			so.name = t.Name;
			return so;
		}
	}

	/// <summary>Finds and calls the engine's messages (Awake, Update, OnTriggerEnter2D, ...) by name, private ones too.</summary>
	public static class Messages
	{
		static readonly Dictionary<(Type, string), MethodInfo[]> cache = new Dictionary<(Type, string), MethodInfo[]>();

		static MethodInfo[] Find(Type type, string name)
		{
			lock (cache)
			{
				if (cache.TryGetValue((type, name), out var m)) return m;
				var list = new List<MethodInfo>();
				for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				{
					foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (mi.Name == name && !list.Any(x => x.GetBaseDefinition() == mi.GetBaseDefinition() && x.GetParameters().Length == mi.GetParameters().Length))
							list.Add(mi);
				}
				m = list.ToArray();
				cache[(type, name)] = m;
				return m;
			}
		}


		/// <summary>Calls the method named on the behaviour with the argument when it takes one; exceptions are logged, as Unity does.</summary>
		public static bool Call(MonoBehaviour mb, string name, object arg = null, bool hasArg = false)
		{
			MethodInfo[] methods = Find(mb.GetType(), name);
			if (methods.Length == 0) return false;
			MethodInfo m = methods.FirstOrDefault(x => x.GetParameters().Length == ((arg != null || hasArg) ? 1 : 0)) ?? methods[0];
			var ps = m.GetParameters();
			object[] args = ps.Length == 0 ? null : new object[] { arg };
			if (ps.Length > 1) args = ps.Select((p, i) => i == 0 ? arg : (p.HasDefaultValue ? p.DefaultValue : null)).ToArray();
			Invoke(mb, m, args);
			return true;
		}

		public static object Invoke(object target, MethodInfo m, object[] args)
		{
			try
			{
				object r = m.Invoke(target, args);
				if (r is System.Collections.IEnumerator e && target is MonoBehaviour mb) EngineLoop.StartCoroutine(mb, e);
				return r;
			}
			catch (TargetInvocationException ex)
			{
				Debug.LogException(ex.InnerException ?? ex);
				return null;
			}
		}
	}
}
