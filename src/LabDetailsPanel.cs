/*
 * Shows the details of one DetailInfo. Show gathers the bundle keys for every level and loads
 * them. OnPreload then builds the parameter table, the icon and one of the upgrade/buy/sell or
 * research sections from the item's JSON data, and finally loads the detail's object so InitDriver
 * can set up driver phrases. The panel instance and the shown item are static, so the static Show,
 * Refresh and SavePhrases reach the scene through the instance stored by OnAwake, which must run
 * first. Update keeps the research countdown live, and the button handlers forward to the shown
 * item.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using UnityEngine.UI;

public class LabDetailsPanel : MonoBehaviour, IAwakeable
{
	public LabDetailsLine linePrefab;
	public Transform grid;
	public Image icon;
	public Color32 colorIdle;
	public Color32 colorCurrentLevel;

	[Header("Level")]
	public GameObject upgradePanel;
	public GameObject priceSilver;
	public GameObject priceGold;
	public GameObject upgradeBtn;
	public Text levelText;
	public Text silverText;
	public Text goldText;
	public Localization btnBuyText;

	[Header("Count")]
	public GameObject countPriceSilver;
	public GameObject countPriceGold;
	public GameObject countBtn;
	public GameObject sellPanel;
	public Text countText;
	public Text countSilverText;
	public Text countGoldText;
	public NumInput sellNum;

	[Header("Research")]
	public GameObject researchPanel;
	public GameObject researchPriceSilver;
	public GameObject researchPriceGold;
	public Text researchSilverText;
	public Text researchGoldText;
	public GameObject researchBtn;
	public Localization researchBtnText;
	public ProgressBar researchProgress;
	public Text researchTime;
	public Text researchAllTime;

	[Header("Phrases")]
	public LabDetailsPhraseCategory phrasePrefab;
	public GameObject phrasesPanel;
	public Transform phrasesGrid;

	/// <summary>
	/// Set in OnAwake; the static entry points use it to reach the scene instance and its
	/// callbacks.
	/// </summary>
	private static LabDetailsPanel self;
	/// <summary>
	/// Item currently shown, shared by all static methods; Hide clears it.
	/// </summary>
	private static DetailInfo item;

	/// <summary>
	/// Chosen phrase keys for the shown driver. InitDriver rebuilds it and SavePhrases writes it
	/// back to the car settings.
	/// </summary>
	public static List<string> phrases;
	/// <summary>
	/// Driver component of the last loaded detail object, or null when it had none; SavePhrases
	/// does nothing while it is null.
	/// </summary>
	private static Driver driver;

	public void OnAwake()
	{
		self = this;
	}

	public void OnStart()
	{
	}

	/// <summary>
	/// Does nothing when item tests false. Keys follow key, key_2 … key_maxLevel; for example key
	/// "x" with maxLevel 3 loads "x", "x_2" and "x_3". The loading overlay stays up until OnPreload
	/// runs.
	/// </summary>
	public static void Show(DetailInfo item)
	{
		if (item)
		{
			Gui.Loading(true, "loading");
			LabDetailsPanel.item = item;
			List<string> list = new List<string>();
			list.Add(item.key);
			if (item.maxLevel > 1)
			{
				for (int i = 2; i <= item.maxLevel; i++)
				{
					list.Add(item.key + "_" + i);
				}
			}
			BundlesManager.Load<Additional>(list, self.OnPreload);
		}
	}

	/// <summary>
	/// Redraws the shown item when called with no argument or with the same instance. A different
	/// instance is ignored and the panel keeps its item. With nothing shown, Show(null) does
	/// nothing.
	/// </summary>
	public static void Refresh(DetailInfo item = null)
	{
		if (!item || ReferenceEquals(LabDetailsPanel.item, item))
		{
			Show(LabDetailsPanel.item);
		}
	}

	private void Init()
	{
	}

	/// <summary>
	/// Bundle-load callback; it returns at once if the panel was destroyed while loading.
	/// </summary>
	private void OnPreload(Dictionary<string, Additional> details)
	{
		if (!this)
		{
			return;
		}
		Gui.Loading(false, "loading");
		gameObject.SetActive(true);
		// One parameter dictionary per level whose bundle loaded; missing or null levels are
		// skipped, so this list can be shorter than maxLevel.
		List<Dictionary<string, string>> levelParams = new List<Dictionary<string, string>>();
		for (int j = 1; j <= item.maxLevel; j++)
		{
			string key = item.key;
			if (j > 1)
			{
				key = item.key + "_" + j;
			}
			if (!details.ContainsKey(key) || !details[key])
			{
				continue;
			}
			// The icon comes from the current level or level 1. A flag item uses the car's chosen
			// flag texture instead of an icon bundle.
			if (j == item.level || j == 1)
			{
				LabItem labItem = Laboratory.GetItem(key);
				if (labItem && labItem.IsFlag)
				{
					SetIcon(Flag.Bundle.GetTexture(Hangar.currentCarPurchases["flag"].ToString()));
				}
				else
				{
					BundlesManager.Load<Sprite>("ic_" + item.detailName, SetIcon);
				}
			}
			levelParams.Add(details[key].GetListOfParams());
		}
		grid.RemoveChildren();
		string colorFormat = "<color={0}>{1}</color>";
		// Rows follow the first level's parameters. Each row joins the values of every level that
		// has that parameter with " / ", and colours the current level with colorCurrentLevel. For
		// example, at level 2 of 3 the values come out idle / current / idle.
		if (levelParams.Count > 0)
		{
			foreach (KeyValuePair<string, string> param in levelParams[0])
			{
				LabDetailsLine labDetailsLine = Utils.Instantiate<LabDetailsLine>(linePrefab, grid, false, true, false);
				string values = string.Format(colorFormat, (item.level == 1) ? colorCurrentLevel.ToHex() : colorIdle.ToHex(), param.Value);
				for (int j = 1; j < levelParams.Count; j++)
				{
					if (levelParams[j].ContainsKey(param.Key))
					{
						values = values + " / " + string.Format(colorFormat, (item.level == j + 1) ? colorCurrentLevel.ToHex() : colorIdle.ToHex(), levelParams[j][param.Key]);
					}
				}
				labDetailsLine.Init(param.Key, values);
			}
		}
		int gold = 0;
		int silver = 0;
		upgradePanel.SetActive(item.IsOpened);
		researchPanel.SetActive(!item.IsOpened);
		levelText.text = item.data["r"].ToString();
		if (item.IsOpened)
		{
			upgradeBtn.SetActive(item.level < item.maxLevel);
			// The upgrade price is entry level-1 of "l", the cost of the next level; at level 1 it
			// is l[0]. Because maxLevel is l.Count+1, the index is valid whenever level <
			// maxLevel.
			if (item.level < item.maxLevel)
			{
				gold = (int)item.data["l"][item.level - 1]["g"];
				silver = (int)item.data["l"][item.level - 1]["s"];
				priceGold.SetActive(gold != 0);
				priceSilver.SetActive(silver != 0);
				goldText.text = gold.ToString();
				silverText.text = silver.ToString();
			}
			else
			{
				priceGold.gameObject.SetActive(false);
				priceSilver.gameObject.SetActive(false);
			}
			// The price of one more copy comes from "bg"/"bs" and is the same at every level.
			gold = (int)item.data["bg"];
			silver = (int)item.data["bs"];
			countPriceGold.SetActive(gold != 0);
			countPriceSilver.SetActive(silver != 0);
			countGoldText.text = gold.ToString();
			countSilverText.text = silver.ToString();
			countText.text = item.count + "/" + item.maxCount;
			countBtn.SetActive(item.count < item.maxCount);
			btnBuyText.SetPhrase(item.count == 0 ? "buy" : "buy_enother");
			// The amount to sell ranges from 1 to the owned count.
			sellNum.min = 1;
			sellNum.max = item.count;
			// Selling is offered only when more copies are owned than "c" and the copy price is
			// non-zero.
			sellPanel.SetActive(item.count > (int)item.data["c"] && (silver != 0 || gold != 0));
		}
		else if (!item.researched)
		{
			gold = (int)item.data["g"];
			silver = (int)item.data["s"];
			researchProgress.gameObject.SetActive(false);
			researchPriceGold.SetActive(gold != 0);
			researchPriceSilver.SetActive(silver != 0);
			researchGoldText.text = gold.ToString();
			researchSilverText.text = silver.ToString();
			researchAllTime.gameObject.SetActive(true);
			researchAllTime.text = Utils.FormatTimeLeft((int)item.data["t"]);
			researchBtnText.SetPhrase("research");
		}
		else
		{
			researchAllTime.gameObject.SetActive(false);
			researchProgress.gameObject.SetActive(true);
			int timeStamp = Utils.GetTimeStamp();
			researchProgress.Min = 0f;
			researchProgress.Max = (int)item.data["t"];
			researchProgress.Value = researchProgress.Max - (Hangar.currentDetails[item.key].researchEndTime - timeStamp);
			researchTime.text = Utils.FormatTimeLeft(Hangar.currentDetails[item.key].researchEndTime - timeStamp);
			researchPriceGold.SetActive(true);
			researchPriceSilver.SetActive(false);
			researchGoldText.text = Utils.TimeToGold(Hangar.currentDetails[item.key].researchEndTime - timeStamp).ToString();
			researchBtnText.SetPhrase("finish");
		}
		// The loaded object decides whether the phrases panel is shown.
		BundlesManager.Load<GameObject>(item.detailName, InitDriver);
	}

	/// <summary>
	/// Builds the phrase selection only when the loaded object carries a Driver; otherwise it hides
	/// the phrases panel.
	/// </summary>
	private void InitDriver(GameObject go)
	{
		if (!this)
		{
			return;
		}
		if (!go)
		{
			return;
		}
		driver = go.GetComponent<Driver>();
		if (driver)
		{
			phrases = new List<string>();
			// Marks the phrases node as a JSON object before its keys are queried.
			Hangar.editedCar["settings"]["phrases"].SetJsonType(JsonType.Object);
			if (Hangar.editedCar["settings"]["phrases"].ContainsKey(item.key))
			{
				JsonData savedPhrases = Hangar.editedCar["settings"]["phrases"][item.key];
				// Only the first MaxDriverPhrases saved entries are read, and of those only keys
				// found in labPhrases are kept.
				for (int j = 0; j < savedPhrases.Count && j < GameSettings.MaxDriverPhrases; j++)
				{
					string phrase = savedPhrases[j].ToString();
					if (Laboratory.labPhrases.ContainsKey(phrase))
					{
						phrases.Add(phrase);
					}
				}
			}
			phrasesPanel.SetActive(true);
			phrasesGrid.RemoveChildren();
			// One category row per Driver.Emotion value; a row with no phrases destroys itself in
			// its own Init.
			foreach (Driver.Emotion value in System.Enum.GetValues(typeof(Driver.Emotion)))
			{
				Utils.Instantiate<LabDetailsPhraseCategory>(phrasePrefab, phrasesGrid, true, true, false).Init(driver, value);
			}
		}
		else
		{
			phrasesPanel.SetActive(false);
		}
	}

	/// <summary>
	/// Keeps the previous icon if the panel is gone or the sprite failed to load.
	/// </summary>
	private void SetIcon(Sprite image)
	{
		if (!this)
		{
			return;
		}
		if (image)
		{
			icon.sprite = image;
		}
	}

	/// <summary>
	/// Replaces the saved list for the shown item with the current phrases and marks the car as
	/// edited.
	/// </summary>
	public static void SavePhrases()
	{
		if (driver)
		{
			Hangar.editedCar["settings"]["phrases"][item.key] = new JsonData();
			foreach (string phrase in phrases)
			{
				Hangar.editedCar["settings"]["phrases"][item.key].Add(phrase);
			}
			Hangar.self.SetCarEdited(true);
		}
	}

	/// <summary>
	/// Advances the research countdown each frame while the end time lies in the future.
	/// </summary>
	private void Update()
	{
		if (item && Hangar.currentDetails.ContainsKey(item.key))
		{
			int timeStamp = Utils.GetTimeStamp();
			if (Hangar.currentDetails[item.key].researchEndTime > timeStamp)
			{
				researchProgress.Value = researchProgress.Max - (Hangar.currentDetails[item.key].researchEndTime - timeStamp);
				researchTime.text = Utils.FormatTimeLeft(Hangar.currentDetails[item.key].researchEndTime - timeStamp);
				researchGoldText.text = Utils.TimeToGold(Hangar.currentDetails[item.key].researchEndTime - timeStamp).ToString();
			}
		}
	}

	/// <summary>
	/// Clearing item also stops Update and makes a parameterless Refresh do nothing.
	/// </summary>
	public void Hide()
	{
		item = null;
		self.gameObject.SetActive(false);
	}

	public void Upgrade()
	{
		item.Upgrade();
	}

	public void Buy()
	{
		item.Buy();
	}

	public void Sell()
	{
		item.Sell(sellNum.Value);
	}

	/// <summary>
	/// Starts research when none has begun; while research runs, the same button finishes it early.
	/// </summary>
	public void Research()
	{
		if (!Hangar.currentDetails[item.key].researched)
		{
			item.Research();
			return;
		}
		int timeStamp = Utils.GetTimeStamp();
		if (Hangar.currentDetails[item.key].researchEndTime > timeStamp)
		{
			item.FinishResearch();
		}
		else
		{
			Init();
		}
	}
}
