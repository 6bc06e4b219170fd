/*
 * Labels a tab toggle with a localized name. Whenever its ToggleBackgroundSwitcher fires onActive,
 * whatever the state, it asks the scroller to show its tab.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class LabToggle : MonoBehaviour
{
	public Text labelOn;
	public Text labelOff;
	public TabsScroller scroller;
	public int tab;

	public void Init(int tab, string name)
	{
		transform.localPosition = Vector3.zero;
		this.tab = tab;
		labelOff.GetComponent<Localization>().SetPhrase(name);
		labelOn.GetComponent<Localization>().SetPhrase(name);
		GetComponent<ToggleBackgroundSwitcher>().onActive.AddListener(onActive);
	}

	void onActive(bool state)
	{
		scroller.ShowTab(tab);
	}
}
