/*
 * One hangar detail cell: Init with a key shows the detail's level, count and icon and keeps the
 * level text in step with language changes, while Init without a key makes an empty placeholder
 * cell. Clicks go to Hangar.SelectDetail, which selects this cell or clears the selection.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using LitJson;

public class HangarItem : MonoBehaviour, IPointerClickHandler
{
	public GameObject back;
	public GameObject over;
	public Image icon;
	public Color idle;
	public Color selected;
	public Text level;
	public Text count;
	
	public string key;
	public int currentCount;
	private bool isSelected;
	public bool IsSelected
	{
		get
		{
			return isSelected;
		}
		set
		{
			isSelected = value;
			// Selection is shown by tinting this object's own Image between the idle and selected
			// colours.
			GetComponent<Image>().color = isSelected ? selected : idle;
		}
	}

	public DetailInfo item;
	
	private void SetLevel()
	{
		if (level)
		{
			level.text = item.data["r"] + " " + Localization.Get("lvl");
		}
	}
	
	private void OnDestroy()
	{
		// The language event is static, so the handler is removed here to stop calls on a
		// destroyed cell.
		Localization.OnLangChangedEvent -= SetLevel;
	}

	public void Init(string key=null)
	{
		transform.localPosition = Vector3.zero;

		if (!string.IsNullOrEmpty(key))
		{
			this.key = key;
			item = Hangar.currentDetails[key];
			
			// Removing before adding keeps a single subscription when Init runs again through
			// Refresh.
			Localization.OnLangChangedEvent -= SetLevel;
			Localization.OnLangChangedEvent += SetLevel;
			
			level.text = item.data["r"] + " " + Localization.Get("lvl");

			currentCount = item.currentCount;
			count.text = "x"+currentCount;
			
			LabItem labItem = Laboratory.GetItem(key);
			
			// A flag detail shows the current car's flag and registers this cell as
			// Hangar.flagItem; other details load their icon "ic_" + detailName through SetIcon.
			if (labItem && labItem.IsFlag)
			{
				Hangar.flagItem = this;
				SetIcon(Flag.Bundle.GetTexture(Hangar.currentCarPurchases["flag"].ToString()));
			}
			else
			{
				BundlesManager.Load<Sprite>("ic_" + item.detailName, SetIcon);
			}
		}
		else
		{
			// Placeholder cells hide their background and hover graphics and keep no key.
			back.SetActive(false);
			over.SetActive(false);
		}
	}

	public void SetIcon(Sprite image)
	{
		// The icon load can finish after the cell was destroyed; a destroyed Unity object compares
		// as false here.
		if (!this)
			return;

		if (image && icon)
		{
			icon.sprite = image;
			icon.color = Color.white;
		}
	}
	
	public void Refresh()
	{
		Init(key);
	}
	
	public void Click()
	{
		
		if (!String.IsNullOrEmpty(key))
		{
			// Clicking a selected cell clears the selection; placeholder cells always clear it.
			if (!IsSelected)
			{
				Hangar.SelectDetail(this);
			}
			else
			{
				Hangar.SelectDetail(null);
			}
		}
		else
		{
			Hangar.SelectDetail(null);
		}
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		Click();
	}
}
