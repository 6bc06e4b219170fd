// Stand-in for the Unity player loop: one static Step() runs a frame (Start, FixedUpdate, Update, invokes,
// coroutines, LateUpdate, then destroys and scene loads at the end of the frame) and advances every clock by a fixed step.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Runs every scene object's messages, invokes, coroutines and delayed destroys one frame per
	/// Step call. Time moves by the fixed FrameTime on each call, not by the real clock as in
	/// Unity.
	/// </summary>
	public static class EngineLoop
	{
		public const float FrameTime = 0.02f;
		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<(MonoBehaviour mb, string name, float at, float repeat)> invokes = new List<(MonoBehaviour, string, float, float)>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<(Object obj, float at)> destroys = new List<(Object, float)>();
		static readonly List<Action> endOfFrame = new List<Action>();
		public static int frameCount;

		/// <summary>Actions to run at the end of the current frame (PUN callbacks, scene loads).</summary>
		public static void AtEndOfFrame(Action a) { lock (endOfFrame) endOfFrame.Add(a); }

		internal static void Register(GameObject go) { objects.Add(go); }
		internal static void RegisterTree(Transform t)
		{
			foreach (Transform c in Cloner.Walk(t))
			{
				if (c.gameObject.inScene) continue;
				c.gameObject.inScene = true;
				Register(c.gameObject);
			}
			if (t.gameObject.activeInHierarchy) ActivationChanged(t.gameObject, true);
		}
		internal static IEnumerable<GameObject> SceneObjects() => objects.Where(o => !o.destroyed).ToArray();

		internal static void Awaken(Component c)
		{
			if (!(c is MonoBehaviour mb) || mb.awoken) return;
			mb.awoken = true;
			Messages.Call(mb, "Awake");
			if (mb.enabled && mb.gameObject.activeInHierarchy && !mb.destroyed) Messages.Call(mb, "OnEnable");
		}

		internal static void ActivationChanged(GameObject go, bool active)
		{
			foreach (Transform t in Cloner.Walk(go.transform))
			{
				if (!t.gameObject.activeSelf && t != go.transform) continue;
				if (active && !t.gameObject.activeInHierarchy) continue;
				foreach (Component c in t.gameObject.components.ToArray())
				{
					if (!(c is MonoBehaviour mb) || mb.destroyed) continue;
					if (active)
					{
						if (!mb.awoken) Awaken(mb);
						else if (mb.enabled) Messages.Call(mb, "OnEnable");
					}
					else if (mb.awoken && mb.enabled) Messages.Call(mb, "OnDisable");
				}
			}
			if (!active) foreach (Coroutine co in coroutines.ToArray()) if (co.owner && co.owner.gameObject.transform.IsChildOf(go.transform)) co.done = true;
		}

		static IEnumerable<MonoBehaviour> LiveBehaviours()
		{
			foreach (GameObject go in objects.ToArray())
			{
				if (go.destroyed || !go.activeInHierarchy) continue;
				foreach (Component c in go.components.ToArray())
					if (c is MonoBehaviour mb && !mb.destroyed && mb.enabled && mb.awoken) yield return mb;
			}
		}

		/// <summary>Runs one frame.</summary>
		public static void Step()
		{
			Time.Advance(FrameTime);
			frameCount++;
			foreach (MonoBehaviour mb in LiveBehaviours().ToArray())
			{
				if (mb.started || mb.destroyed) continue;
				mb.started = true;
				Messages.Call(mb, "Start");
			}
			// FixedUpdate runs exactly once per Step here, just before Update, whereas Unity runs
			// it zero or more times per frame as fixedDeltaTime of time builds up.
			RunMessage("FixedUpdate");
			RunMessage("Update");
			RunInvokes();
			RunCoroutines();
			RunMessage("LateUpdate");
			EndFrame();
		}

		static void RunMessage(string name)
		{
			foreach (MonoBehaviour mb in LiveBehaviours().ToArray())
				if (mb.started && mb && mb.enabled && mb.gameObject.activeInHierarchy) Messages.Call(mb, name);
		}

		static void EndFrame()
		{
			Action[] actions;
			lock (endOfFrame) { actions = endOfFrame.ToArray(); endOfFrame.Clear(); }
			foreach (Action a in actions)
			{
				try { a(); } catch (Exception e) { Debug.LogException(e); }
			}
			foreach (var d in destroys.ToArray())
				if (d.at <= Time.time) { destroys.Remove(d); DestroyNow(d.obj); }
			objects.RemoveAll(o => o.destroyed);
		}

		internal static void ScheduleDestroy(Object obj, float t)
		{
			if (!obj) return;
			destroys.Add((obj, Time.time + t));
		}

		internal static void DestroyNow(Object obj)
		{
			if (!obj) return;
			// Unity refuses to destroy a Transform and logs an error, while this method treats a
			// Transform as its whole GameObject and destroys that.
			if (obj is GameObject go)
			{
				foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
				foreach (Component c in go.components.ToArray()) DestroyComponent(c, go.activeInHierarchy);
				go.destroyed = true;
				go.transform.parentT?.children.Remove(go.transform);
				go.transform.parentT = null;
			}
			else if (obj is Transform t) DestroyNow(t.gameObject);
			else if (obj is Component c)
			{
				DestroyComponent(c, c.gameObject.activeInHierarchy);
				c.gameObject.components.Remove(c);
			}
			else obj.destroyed = true;
		}

		static void DestroyComponent(Component c, bool active)
		{
			if (c.destroyed) return;
			if (c is MonoBehaviour mb && mb.awoken && c.gameObject.inScene)
			{
				if (active && mb.enabled) Messages.Call(mb, "OnDisable");
				Messages.Call(mb, "OnDestroy");
			}
			c.destroyed = true;
			invokes.RemoveAll(i => i.mb == c);
			foreach (Coroutine co in coroutines) if (co.owner == c) co.done = true;
		}

		// Invoke, InvokeRepeating
		internal static void AddInvoke(MonoBehaviour mb, string name, float time, float repeat) => invokes.Add((mb, name, Time.time + time, repeat));
		internal static void CancelInvoke(MonoBehaviour mb, string name) => invokes.RemoveAll(i => i.mb == mb && (name == null || i.name == name));
		internal static bool IsInvoking(MonoBehaviour mb, string name) => invokes.Any(i => i.mb == mb && i.name == name);
		static void RunInvokes()
		{
			foreach (var inv in invokes.ToArray())
			{
				if (inv.at > Time.time + 1e-4f || !invokes.Contains(inv)) continue;
				invokes.Remove(inv);
				if (!inv.mb) continue;
				if (inv.repeat >= 0) invokes.Add((inv.mb, inv.name, inv.at + Math.Max(inv.repeat, FrameTime), inv.repeat));
				if (inv.mb.gameObject.activeInHierarchy || inv.repeat < 0) Messages.Call(inv.mb, inv.name);
			}
		}

		// Coroutines
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			var co = new Coroutine { owner = owner };
			co.stack.Push(routine);
			coroutines.Add(co);
			Advance(co);
			return co;
		}
		static void RunCoroutines()
		{
			foreach (Coroutine co in coroutines.ToArray())
			{
				if (co.done) { coroutines.Remove(co); continue; }
				if (!co.owner) { co.done = true; continue; }
				if (co.Waiting() || co.frame == frameCount) continue;
				Advance(co);
			}
			coroutines.RemoveAll(c => c.done);
		}
		static void Advance(Coroutine co)
		{
			while (!co.done)
			{
				if (co.stack.Count == 0) { co.done = true; return; }
				IEnumerator e = co.stack.Peek();
				bool moved;
				try { moved = e.MoveNext(); }
				catch (Exception ex)
				{
					Debug.LogException(ex);
					co.done = true;
					return;
				}
				if (!moved) { co.stack.Pop(); continue; }
				object y = e.Current;
				if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
				co.waitFor = y;
				co.frame = frameCount;
				if (y is WaitForSeconds w) w.until = Time.time + w.seconds;
				return;
			}
		}

		/// <summary>Destroys every scene object: used between runs in one process.</summary>
		public static void Reset()
		{
			foreach (GameObject go in objects.ToArray()) if (go && go.transform.parent == null) DestroyNow(go);
			objects.Clear(); invokes.Clear(); coroutines.Clear(); destroys.Clear();
			lock (endOfFrame) endOfFrame.Clear();
			SceneManagement.SceneManager.Reset();
			Time.Reset();
		}

		/// <summary>Destroys the root objects not kept with DontDestroyOnLoad (a scene change).</summary>
		internal static void UnloadScene()
		{
			foreach (GameObject go in objects.ToArray())
				if (go && go.transform.parent == null && !go.dontDestroyOnLoad) DestroyNow(go);
			objects.RemoveAll(o => o.destroyed);
		}
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object waitFor;
		internal bool done;
		internal int frame;
		internal bool Waiting()
		{
			switch (waitFor)
			{
				case WaitForSeconds w: return Time.time + 1e-4f < w.until;
				case Coroutine c: return !c.done;
				case AsyncOperation op: return !op.isDone;
				case CustomYieldInstruction cy: return cy.keepWaiting;
				default: return false;
			}
		}
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds, until;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}


	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public void Reset() { }
	}

	public class AsyncOperation : YieldInstruction
	{
		internal Func<bool> check = () => true;
		public bool isDone => check();
	}

	public class Time
	{
		public static float time { get; private set; }
		public static float deltaTime { get; private set; } = EngineLoop.FrameTime;
		/// <summary>
		/// The loop never reads this value, so setting it changes nothing here, unlike Unity, where
		/// it sets the FixedUpdate interval.
		/// </summary>
		public static float fixedDeltaTime { get; set; } = EngineLoop.FrameTime;
		/// <summary>
		/// Advances only by the fixed step in Advance, not by the wall clock as in Unity, so it
		/// stays equal to time.
		/// </summary>
		public static float realtimeSinceStartup { get; private set; }
		public static float timeSinceLevelLoad => time - levelLoadTime;
		static float levelLoadTime;
		internal static void Advance(float dt) { deltaTime = dt; time += dt; realtimeSinceStartup += dt; }
		internal static void LevelLoaded() => levelLoadTime = time;
		internal static void Reset() { levelLoadTime = time; }
	}
}
