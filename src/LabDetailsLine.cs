/*
 * Shows one stat line: the localized name followed by a colon as the label, and the given value as
 * plain text.
 */
using UnityEngine;
using UnityEngine.UI;

public class LabDetailsLine : MonoBehaviour
{
	public Text text;
	public Text value;
	public Color32 nameColor;
	public Color32 valueColor;
	
	public void Init(string name, string val)
	{
		// Rich text is switched on for the label only; the value text keeps its own setting.
		text.supportRichText = true;
		text.text = Localization.Get(name) + ":";
		value.text = val;
	}
}
