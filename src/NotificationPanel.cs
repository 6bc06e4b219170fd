/*
 * Shows one notification at a time through the static Show, auto-closes it after visibleTime
 * seconds, and lets a drag dismiss it or a click dismiss it and run the stored callback.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.EventSystems;

public class NotificationPanel : MonoBehaviour, IEventSystemHandler, IDragHandler, IPointerClickHandler, IAwakeable
{
	public float visibleTime;
	
	public Text text;
	public Animator animator;

	private Action callback;

	private bool closing;

	private static NotificationPanel self;

	public void OnAwake()
	{
		self = this;
	}

	public void OnStart()
	{
		
	}

	public static void Show(string text, Action callback = null)
	{
		self.Open(text, callback);
	}

	public void Open(string text, Action callback = null)
	{
		// Cancelling before scheduling restarts the timer, so a new message gets its full
		// visibleTime even if the previous one was still showing.
		CancelInvoke("Close");
		Invoke("Close", visibleTime);
		closing = false;
		this.callback = callback;
		this.text.text = text;
		animator.SetTrigger("Open");
	}

	public void Close()
	{
		CancelInvoke("Close");
		closing = true;
		text.text = Core.emptyString;
		animator.SetTrigger("Close");
	}

	/// <summary>
	/// A drag closes the panel without running the callback; an auto-close does not run it either.
	/// </summary>
	public void OnDrag(PointerEventData eventData)
	{
		if (!closing)
		Close();
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		// The closing flag makes sure the callback runs at most once per opened message.
		if (!closing)
		{
			Close();
			if (callback != null)
				callback();
		}
	}
}
