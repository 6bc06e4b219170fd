/*
 * Shows one custom ad as a panel that slides in from the right and out to the left, one panel
 * width at a time, at speed units per second. Init fills in the image and the localized title, and
 * a click opens the ad's url when one is set.
 */
using UnityEngine;
using UnityEngine.UI;

public class CustomAdPanel : MonoBehaviour
{
	public float speed;
	public Image image;
	public Localization text;

	float size
	{
		get
		{
			return (transform as RectTransform).sizeDelta.x;
		}
	}

	CustomAd adInfo;

	public void Init(CustomAd adInfo)
	{
		this.adInfo = adInfo;
		image.sprite = adInfo.sprite;
		// When there is no sprite, the image is fully transparent instead of showing a blank white
		// box.
		image.color = adInfo.sprite ? Color.white : new Color(0f, 0f, 0f, 0f);

		text.SetPhrase(adInfo.title);
		text.text.color = adInfo.textColor;

		// The panel starts one width to the right, off its resting place at zero.
		transform.localPosition = new Vector3(size, 0f, 0f);
	}

	public void OnButtonClick()
	{
		if (adInfo != null)
		{
			try
			{
				if (!string.IsNullOrEmpty(adInfo.url))
				{
					Application.OpenURL(adInfo.url);
				}
			}
			catch{}
		}
	}

	bool show;
	bool hide;
	public void Show()
	{
		transform.localPosition = new Vector3(size, 0f, 0f);
		hide = false;
		show = true;
	}
	public void Hide()
	{
		hide = true;
		show = false;
	}
	void Update()
	{
		if (show)
		{
			// MoveTowards lands exactly on its target, so the equality check below ends the slide;
			// show takes priority over hide.
			transform.localPosition = Vector3.MoveTowards(transform.localPosition, Vector3.zero, speed * Time.deltaTime);
			if (transform.localPosition == Vector3.zero)
			{
				show = false;
			}
		}
		else if (hide)
		{
			transform.localPosition = Vector3.MoveTowards(transform.localPosition, new Vector3(-size, 0f, 0f), speed * Time.deltaTime);
			if (transform.localPosition == new Vector3(-size, 0f, 0f))
			{
				hide = false;
			}
		}
	}
}

[System.Serializable]
public class CustomAd
{
	public string title;
	public Color textColor;
	public string url;
	public Sprite sprite;
}
