/*
 * A single shared pop-up with two modes: an info box with one OK button, or a confirm box with
 * Confirm and Cancel and optional gold and silver amounts. Each Show clears the other mode's
 * callback, so Ok invokes only the callback of the latest Show. A second Show before the player
 * answers replaces the pending callback, and the earlier one never fires.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class ConfirmPanel : MonoBehaviour, IAwakeable
{
	public Text text;
	public GameObject btnOK;
	public GameObject btnConfirm;
	public GameObject btnCancel;
	public GameObject gold;
	public GameObject silver;
	public Text goldText;
	public Text silverText;
	
	private Action<bool> callback;
	private Action voidCallback;
	
	private static ConfirmPanel self;

	public void OnAwake()
	{
		self = this;
	}

	public void OnStart()
	{
		
	}

	/// <summary>
	/// Info mode: only the OK button is shown, no prices, and Ok runs Callback with no result.
	/// </summary>
	public static void Show(string text, Action Callback)
	{
		if (!self) return;
		
		if (!self.gameObject) return;
		
		self.callback = null;
		self.voidCallback = Callback;
		self.gameObject.SetActive(true);
		self.text.text = text;
		
		self.btnOK.SetActive(true);
		
		self.gold.SetActive(false);
		self.silver.SetActive(false);
		self.btnConfirm.SetActive(false);
		self.btnCancel.SetActive(false);
	}
	
	/// <summary>
	/// A null Callback gives an info box that still shows prices; calling it as Show(text, null) is
	/// ambiguous with the other overload, so callers cast the null to Action&lt;bool&gt;.
	/// </summary>
	public static void Show(string text, Action<bool> Callback=null, int gold=0, int silver=0)
	{
		if (!self) return;
		
		if (!self.gameObject) return;
		
		self.voidCallback = null;
		self.callback = Callback;
		self.gameObject.SetActive(true);
		self.text.text = text;
		
		// Zero amounts hide their icon, so passing only a shortfall shows just the currency that
		// is missing.
		self.gold.SetActive(gold != 0);
		self.silver.SetActive(silver != 0);
		self.goldText.text = gold.ToString();
		self.silverText.text = silver.ToString();
		
		self.btnOK.SetActive(Callback == null);
		self.btnConfirm.SetActive(Callback != null);
		self.btnCancel.SetActive(Callback != null);
	}
	
	public void Ok()
	{
		if (callback != null)
			callback(true);
		
		if (voidCallback != null)
			voidCallback();
		
		gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Cancel reports false to the confirm callback; an info-mode callback is not run here.
	/// </summary>
	public void Cancel()
	{
		if (callback != null)
			callback(false);

		gameObject.SetActive(false);
	}
}
