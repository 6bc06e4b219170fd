// Stand-in for UnityEngine.EventSystems: the pointer interfaces and the data they receive, and a plain way to deliver
// a click or a drag to every handler of an object, as the event system does.
using System;

namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler { }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

	public class AbstractEventData
	{
		protected bool m_Used;
		public virtual bool used => m_Used;
	}
	public class BaseEventData : AbstractEventData { }

	public struct RaycastResult
	{
		public GameObject gameObject { get; set; }
	}

	public class PointerEventData : BaseEventData
	{
		public Vector2 delta { get; set; }
		public Vector2 position { get; set; }
		public RaycastResult pointerCurrentRaycast { get; set; }
		public GameObject rawPointerPress { get; set; }
		public GameObject pointerPress { get; set; }
	}

	public class UIBehaviour : MonoBehaviour { }

	public static class ExecuteEvents
	{
		/// <summary>Runs T's handler on each active component of the object that has one; true when one did.</summary>
		public static bool Execute<T>(GameObject target, Action<T> handler) where T : IEventSystemHandler
		{
			if (!target || !target.activeInHierarchy) return false;
			bool any = false;
			foreach (T h in target.GetComponents<T>())
			{
				if (h is Behaviour b && !b.enabled) continue;
				any = true;
				try { handler(h); } catch (Exception e) { Debug.LogException(e); }
			}
			return any;
		}
		public static bool Click(GameObject target) => Execute<IPointerClickHandler>(target, h => h.OnPointerClick(new PointerEventData { rawPointerPress = target, pointerPress = target }));
	}
}
