/*
 * Opens the configured URL in the system handler when the element is clicked; an empty url does
 * nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ClickLink : MonoBehaviour, IPointerClickHandler
{
	public string url;

	public void OnPointerClick(PointerEventData eventData)
	{
		if (!string.IsNullOrEmpty(url))
			Application.OpenURL(url);
	}
}
