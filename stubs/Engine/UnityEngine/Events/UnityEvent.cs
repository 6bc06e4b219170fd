// Stand-in for UnityEngine.Events: events with the scene's listeners, and runtime listeners where the game adds them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
	public delegate void UnityAction<T0>(T0 arg0);

	/// <summary>A listener set in the scene (the Inspector's): a method, by name, of an object, with the event's
	/// argument or, when one is set, a fixed argument (as text, read as the method's parameter type).</summary>
	[Serializable]
	public class PersistentCall
	{
		public Object target;
		public string method;
		public string argument;
	}

	public abstract class UnityEventBase
	{
		[SerializeField] internal List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
		/// <summary>Runs the scene's listeners with their fixed argument, or the event's when their method takes one.</summary>
		protected void InvokePersistent(object[] args)
		{
			foreach (PersistentCall call in m_PersistentCalls.ToArray())
			{
				if (!call.target) continue;
				int count = call.argument != null ? 1 : args.Length;
				var m = call.target.GetType().GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)
					.Where(x => x.Name == call.method).OrderByDescending(x => x.GetParameters().Length == count).FirstOrDefault();
				if (m == null) continue;
				var ps = m.GetParameters();
				Messages.Invoke(call.target, m, ps.Length != count ? ps.Select(p => p.HasDefaultValue ? p.DefaultValue : null).ToArray()
					: call.argument != null ? new[] { Convert.ChangeType(call.argument, ps[0].ParameterType) } : args);
			}
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void Invoke() => InvokePersistent(new object[0]);
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
		public void AddListener(UnityAction<T0> call) => calls.Add(call);
		public void RemoveListener(UnityAction<T0> call) => calls.Remove(call);
		public void RemoveAllListeners() => calls.Clear();
		public void Invoke(T0 arg0)
		{
			InvokePersistent(new object[] { arg0 });
			foreach (var c in calls.ToArray())
			{
				try { c(arg0); } catch (Exception e) { Debug.LogException(e); }
			}
		}
	}
}
