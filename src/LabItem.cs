/*
 * A node in a laboratory branch. It mirrors a detail's state from Hangar.currentDetails (count,
 * level, opened, research timer) onto its buttons and texts. Parent and single child links chain
 * nodes into the path stored as the hangar hierarchy. Init walks a key list recursively and
 * creates one item per key. The last item is placed in the hangar or lists its possible successors
 * as temporary items through InitChildrenPanel. Picking a temporary item with AddToHangar turns it
 * into the real child and saves the path.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LabItem : MonoBehaviour, IPointerClickHandler, IEventSystemHandler
{
	/// <summary>
	/// Entry in Laboratory.labData. Keys read here: "l" upgrade levels, "m" max count, "c" count
	/// that must be exceeded to sell, "g"/"s" research price, "t" research seconds, "r" shown
	/// level.
	/// </summary>
	public JsonData data;
	public string key;
	public string detailName;
	public int level;
	public int maxLevel;
	public int count;
	public int maxCount;
	/// <summary>
	/// The setter also shows or hides activeImage.
	/// </summary>
	public bool IsOpened
	{
		get {
			return isOpened;
		}
		set {
			isOpened = value;
			activeImage.SetActive(value);
		}
	}
	/// <summary>
	/// Read fresh on each access; null when the hangar has no entry for key.
	/// </summary>
	public DetailInfo info 
	{ 
		get 
		{
			if (Hangar.currentDetails.ContainsKey(key))
			{
				return Hangar.currentDetails[key];
			}
			return null;
		}
	}
	/// <summary>
	/// True only under the flags subcategory; false when there is no subcategory.
	/// </summary>
	public bool IsFlag
	{
		get {
			return (subCategory) ? (subCategory.index == GameSettings.FlagsCategoryIndex) : false;
		}
	}
	bool isOpened;
	public LabItem parentItem;
	public LabItem childItem;
	/// <summary>
	/// Set by InitTemp for a candidate shown in the parent's childsGrid, not yet part of the saved
	/// chain.
	/// </summary>
	public bool temp;
	/// <summary>
	/// Marks the item currently placed in the hangar for its subcategory; SetToHangarButton hides
	/// the button for it.
	/// </summary>
	public bool selected;

	[Header("System")]
	public ProgressBar progress;
	public Text researchTime;
	public Transform childsGrid;
	public Scrollbar scrollbar;
	public GameObject rightLine;
	public GameObject activeImage;
	public GameObject btnUpgrade;
	public GameObject btnInfo;
	public GameObject btnBuy;
	public GameObject btnSell;
	public Image iconImage;
	public Image goldImage;
	public Image silverImage;
	public Button btnToHangar;
	public Button btnResearch;
	public Button btnFinish;
	public Localization toHangarText;
	public Text levelText;
	public Text countText;
	public Text priceText;
	public Text finishPriceText;

	[HideInInspector]
	public LabSubCategory subCategory;
	int sell_count;

	/// <summary>
	/// Loads the icon only when the sprite is not already ic_detailName; flag items keep the
	/// texture that Refresh sets.
	/// </summary>
	void OnEnable()
	{
		if (!string.IsNullOrEmpty(detailName))
		{
			if (!iconImage.sprite || iconImage.sprite.name != "ic_" + detailName)
			{
				if (IsFlag)
				{
					return;
				}
				BundlesManager.Load<Sprite>("ic_" + detailName, SetIcon);
			}
		}
	}

	/// <summary>
	/// Turns the item into a placeholder that shows only the to-hangar button, labelled
	/// in_development.
	/// </summary>
	public void InitInDevelop()
	{
		levelText.gameObject.SetActive(false);
		countText.gameObject.SetActive(false);
		btnSell.gameObject.SetActive(false);
		btnUpgrade.gameObject.SetActive(false);
		btnBuy.gameObject.SetActive(false);
		btnInfo.gameObject.SetActive(false);
		btnToHangar.gameObject.SetActive(true);
		toHangarText.SetPhrase("in_development");
		btnResearch.gameObject.SetActive(false);
		rightLine.SetActive(false);
		iconImage.gameObject.SetActive(false);
	}

	/// <summary>
	/// The hierarchy list is consumed: the first key is removed before the rest goes to the child,
	/// so the caller's list changes. maxLevel is one more than the number of "l" entries, so two
	/// entries give levels 1 to 3.
	/// </summary>
	public void Init(List<string> hierarchy, LabSubCategory subCategory)
	{
		this.subCategory = subCategory;
		key = hierarchy[0];
		if (Laboratory.labData.ContainsKey(key))
		{
			Laboratory.RegisterItem(this);
			data = Laboratory.labData[key];
			maxLevel = 1;
			if (data.ContainsKey("l"))
			{
				maxLevel = data["l"].Count + 1;
			}
			maxCount = (int)data["m"];

			Refresh();

			// An opened item at the end of the chain goes into the hangar without saving the
			// hierarchy again.
			if (IsOpened && hierarchy.Count == 1)
			{
				AddToHangar(dontSave: true);
			}

			if (hierarchy.Count > 1)
			{
				hierarchy.RemoveAt(0);
				AddChild(hierarchy);
			}
			else
			{
				// An unopened last item lists its successors here; an opened one already got them
				// through AddToHangar.
				selected = IsOpened;
				if (!IsOpened)
				{
					InitChildrenPanel();
				}
			}
		}
		else
		{
			Debug.LogWarningFormat("LabItem with key '{0}' doesn't exists in Laboratory", key);
		}
	}

	public void SetToHangarButton()
	{
		if (IsOpened)
		{
			btnToHangar.gameObject.SetActive(!selected);
			toHangarText.SetPhrase("open_branch");
		}
		else
		{
			btnToHangar.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Candidate setup: unlike Init, it reads labData[key] without checking it, builds no children
	/// and hides the connecting line.
	/// </summary>
	public void InitTemp(string key, LabSubCategory subCategory)
	{
		temp = true;
		this.key = key;
		this.subCategory = subCategory;

		Laboratory.RegisterItem(this);
		data = Laboratory.labData[key];
		maxLevel = 1;
		if (data.ContainsKey("l"))
		{
			maxLevel = data["l"].Count + 1;
		}
		maxCount = (int)data["m"];

		Refresh();

		rightLine.SetActive(false);
	}

	void SetLevel()
	{
		if (levelText)
			levelText.text = string.Format("{0} {1}", data["r"], Localization.Get("lvl", Localization.CaseVariant.Normal));
	}

	/// <summary>
	/// Pulls state from info. Without an entry the item shows as closed, at level 1 with count 0.
	/// </summary>
	public void Refresh()
	{
		if (info)
		{
			count = info.count;
			level = info.level;
			IsOpened = info.IsOpened;
			if (!IsOpened && info.researched)
			{
				int timeStamp = Utils.GetTimeStamp();
				progress.gameObject.SetActive(true);
				progress.Min = 0;
				progress.Max = (int)data["t"];
				progress.Value = progress.Max - (info.researchEndTime - timeStamp);
				researchTime.text = Utils.FormatTimeLeft(info.researchEndTime - timeStamp);
				int price = Utils.TimeToGold(Hangar.currentDetails[key].researchEndTime - timeStamp);
				finishPriceText.text = price.ToString();
				btnFinish.gameObject.SetActive(true);
			}
			else
			{
				// In allInHangar subcategories, each refresh of an opened or idle item adds or
				// refreshes the detail in the hangar.
				if (subCategory.allInHangar)
				{
					subCategory.AddToHangar(key);
				}
				progress.gameObject.SetActive(false);
				btnFinish.gameObject.SetActive(false);
			}
		}
		else
		{
			IsOpened = false;
			progress.gameObject.SetActive(false);
			btnFinish.gameObject.SetActive(false);
			count = 0;
			level = 1;
		}

		countText.text = count.ToString();
		if (data != null)
		{
			levelText.gameObject.SetActive(true);
			levelText.text = string.Format("{0} {1}", data["r"], Localization.Get("lvl", Localization.CaseVariant.Normal));
		}
		countText.gameObject.SetActive(isOpened);
		// Sell needs more copies than "c", upgrade needs a level below maxLevel, and buy needs
		// fewer copies than maxCount.
		btnSell.gameObject.SetActive(isOpened && count > (int)data["c"]);
		btnUpgrade.gameObject.SetActive(isOpened && level < maxLevel);
		btnBuy.gameObject.SetActive(isOpened && count < maxCount);

		// Unsubscribing first keeps a single handler across repeated refreshes.
		Localization.OnLangChangedEvent -= SetLevel;
		Localization.OnLangChangedEvent += SetLevel;

		// Level 1 uses the key itself and level 3 uses key_3; icons load as "ic_" plus this name.
		detailName = key + ((level > 1) ? ("_" + level) : string.Empty);

		if (enabled)
		{
			if (IsFlag)
			{
				SetIcon(Flag.Bundle.GetTexture(Hangar.currentCarPurchases["flag"].ToString()));
			}
			else
			{
				BundlesManager.Load<Sprite>("ic_" + detailName, SetIcon);
			}
		}

		InitPrice();

		SetToHangarButton();
		// Lets an open details panel redraw if it shows this same detail.
		LabDetailsPanel.Refresh(info);
	}

	void OnDestroy()
	{
		Localization.OnLangChangedEvent -= SetLevel;
	}

	public void SetIcon(Sprite image)
	{
		if (!this)
		{
			return;
		}
		if (image && iconImage)
		{
			iconImage.sprite = image;
		}
	}

	/// <summary>
	/// Hidden once info reports researched. Otherwise it shows the gold price when "g" is non-zero,
	/// else the silver price.
	/// </summary>
	void InitPrice()
	{
		if ((bool)info && info.researched)
		{
			btnResearch.gameObject.SetActive(false);
		}
		else
		{
			btnResearch.gameObject.SetActive(true);
			priceText.text = ((int)data["g"] != 0) ? data["g"].ToString() : data["s"].ToString();
			if ((int)data["g"] != 0)
			{
				goldImage.gameObject.SetActive(true);
				silverImage.gameObject.SetActive(false);
			}
			else
			{
				goldImage.gameObject.SetActive(false);
				silverImage.gameObject.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Updates the countdown and finish price each frame for a closed item whose research is still
	/// running.
	/// </summary>
	void Update()
	{
		if (info != null)
		{
			if (!IsOpened)
			{
				int timeStamp = Utils.GetTimeStamp();
				if (info.researchEndTime > timeStamp)
				{
					progress.Value = progress.Max - (info.researchEndTime - timeStamp);
					researchTime.text = Utils.FormatTimeLeft(info.researchEndTime - timeStamp);
					int price = Utils.TimeToGold(Hangar.currentDetails[key].researchEndTime - timeStamp);
					finishPriceText.text = price.ToString();
				}
			}
		}
	}

	/// <summary>
	/// Joins keys with commas from the root's child down to this item, leaving out the root. For
	/// root A → B → C, C gives "B,C" and B gives "B"; an item with no grandparent returns just its
	/// key.
	/// </summary>
	public string GetHierarchy()
	{
		if (parentItem && parentItem.parentItem)
		{
			return parentItem.GetHierarchy() + "," + key;
		}
		return key;
	}

	/// <summary>
	/// Only opened items go to the hangar. A candidate asks its parent to build a real child for
	/// its key, and that child's Init places itself in the hangar; the path saved here matches
	/// because both share the same parent.
	/// </summary>
	public void AddToHangar(bool dontSave = false)
	{
		if (IsOpened)
		{
			if (temp)
			{
				var keys = new List<string>() { key };
				parentItem.AddChild(keys);
				Laboratory.SetHangarHierarchy(subCategory.key, GetHierarchy());
			}
			else
			{
				selected = true;
				subCategory.SetHangarDetail(key);
				SetToHangarButton();
				if (!dontSave)
				{
					Laboratory.SetHangarHierarchy(subCategory.key, GetHierarchy());
				}
				InitChildrenPanel();
			}
		}
	}

	/// <summary>
	/// Clears the candidates and any existing child chain first. A key missing from labData leaves
	/// no child. The new child is created as a sibling under transform.parent.
	/// </summary>
	public void AddChild(List<string> hierarchy)
	{
		childsGrid.RemoveChildren();
		if (childItem)
		{
			childItem.Remove();
		}
		if (hierarchy.Count > 0 && Laboratory.labData.ContainsKey(hierarchy[0]))
		{
			childItem = Utils.Instantiate<LabItem>(Laboratory.self.itemPrefab, transform.parent, true, true, false);
			childItem.parentItem = this;
			childItem.Init(hierarchy, subCategory);
		}
	}

	/// <summary>
	/// Destroys this item and its whole child chain.
	/// </summary>
	public void Remove()
	{
		if (childItem)
			childItem.Remove();
		Destroy(gameObject);
	}

	/// <summary>
	/// Lists successors from labHierarchy as temporary items. Flag subcategories, and keys without
	/// successors, get a single in_development placeholder instead.
	/// </summary>
	public void InitChildrenPanel()
	{
		childsGrid.RemoveChildren();
		if (childItem)
		{
			childItem.Remove();
		}
		if (subCategory.index != GameSettings.FlagsCategoryIndex && Laboratory.labHierarchy.ContainsKey(key))
		{
			for (int i = 0; i < Laboratory.labHierarchy[key].Count; i++)
			{
				LabItem item = Utils.Instantiate<LabItem>(Laboratory.self.itemPrefab, childsGrid, true, true, false);
				item.parentItem = this;
				item.InitTemp(Laboratory.labHierarchy[key][i].ToString(), subCategory);
			}
		}
		else
		{
			var item = Utils.Instantiate<LabItem>(Laboratory.self.itemPrefab, childsGrid, true, true, false);
			item.parentItem = this;
			item.InitInDevelop();
		}
	}

	public void ShowInfo()
	{
		LabDetailsPanel.Show(info);
	}

	public void FinishResearch()
	{
		if (info)
		{
			info.FinishResearch();
		}
	}

	public void Research()
	{
		if (info)
		{
			info.Research();
		}
	}

	public void Buy()
	{
		if (info)
		{
			info.Buy();
		}
	}

	public void Upgrade()
	{
		if (info)
		{
			info.Upgrade();
		}
	}

	public void Sell(int count = 1)
	{
		if (info)
		{
			info.Sell(count);
		}
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		if (!eventData.used && eventData.rawPointerPress == iconImage.gameObject)
		{
		}
	}
}
