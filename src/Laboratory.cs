/*
 * Owns the laboratory data and UI: the lab JSON is read once from a bundle and exposed by section,
 * lab items register themselves by key, and key lookups fall back from detail names to lab keys.
 * Init rebuilds the flag dropdown and every lab category for the car that Hangar has selected,
 * while OnUpdate drives the progress display of a single researching detail. A flag purchase goes
 * from the dropdown through a confirm panel and a BuyFlag request to Hangar.FlagChanged, and the
 * dropdown is reverted on cancel or failure.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using LitJson;

#pragma warning disable 0414

/// <summary>
/// Control all shit in laboratory
/// </summary>
public class Laboratory : MonoBehaviour, IAwakeable, IUpdateable
{
    /// <summary>
    /// Item prefab
    /// </summary>
    public LabItem itemPrefab;

    /// <summary>
    /// Sub categoryies togglers
    /// </summary>
    public LabToggle togglePrefab;

    /// <summary>
    /// Lab details tab
    /// </summary>
    public LabSubCategory labTabPrefab;

    public GameObject researchingDetailPanel;
    public Image researchingDetailIcon;
    public Image researchingDetailProgress;

    /// <summary>
    /// Lab categories toggles
    /// </summary>
    public Toggle[] toggles;

    /// <summary>
    /// Lab categories pages
    /// </summary>
    public LabCategory[] categories;

    public Dropdown flagsDropdown;

    /// <summary>
    /// Active lab tab
    /// </summary>
    [HideInInspector]
    public int activeTab;

#region Lab logics

    /// <summary>
    /// Is lab currently initializing
    /// </summary>
    public static bool initializing;
    public static Laboratory self;

    private static JsonData _lab = null;
    /// <summary>
    /// Parsed on first access and cached; every section accessor below reads from this object.
    /// </summary>
    public static JsonData lab { get { if (_lab == null) { _lab = JsonMapper.ToObject(BundlesManager.Get<TextAsset>("lab", true).text); } return _lab; } }

    public static JsonData labData { get { return lab["data"]; } }
    public static JsonData labHierarchy { get { return lab["lab"]; } }
    public static JsonData labCategs { get { return lab["cats"]; } }
    public static JsonData labPhrases { get { return lab["phrases"]; } }

    /// <summary>
    /// Registered lab items
    /// </summary>
    private static Dictionary<string, LabItem> items = new Dictionary<string, LabItem>();
    
    void IAwakeable.OnAwake()
    {
        self = this;
    }

    void IAwakeable.OnStart()
    {
    }

    /// <summary>
    /// Detail whose research is being tracked; null when none is.
    /// </summary>
    private DetailInfo researchingDetail;

    void IUpdateable.OnUpdate()
    {
        // Once the end time passes, the detail is refreshed with end time 0 and the panel hidden.
        // Until then fillAmount shows the remaining fraction of "t": end 1100, now 1000 and "t"
        // 400 give 0.25.
        if(researchingDetail)
        {
            int _time = Utils.GetTimeStamp();

            //end research
            if(researchingDetail.researchEndTime <= _time)
            {
                researchingDetail.Refresh (researchingDetail.count, researchingDetail.level, 0, true);
                researchingDetail = null;
                researchingDetailPanel.SetActive(false);
            }
            else
            {
                int _maxTime = (int)researchingDetail.data["t"];

                researchingDetailProgress.fillAmount = (float)(researchingDetail.researchEndTime - _time) / (float)(_maxTime);
            }
        }
    }
	#endregion

    void OnEnable()
    {
        Invoke("SyncTabs", 0);
    }

    void SyncTabs()
    {
        // Mirrors Hangar.SyncTabs in the other direction, so opening either view shows the tab
        // last chosen in the other one.
        if (Hangar.self.activeTab != self.activeTab)
        {
            toggles[Hangar.self.activeTab].isOn = true;
        }
    }

    public void SetActiveTab(int i)
    {
        //saving active tab
        this.activeTab = i;
    }

    #region Reserch process

    /// <summary>
    /// Passing null only clears the tracked detail. The panel is shown, and its icon loaded
    /// asynchronously as "ic_" plus the detail name, only for a non-null detail.
    /// </summary>
    public static void SetResearchingItem(DetailInfo info)
    {
        self.researchingDetail = info;

        if(info && self.researchingDetailPanel)
        {
            self.researchingDetailPanel.SetActive(true);
            BundlesManager.Load<Sprite>("ic_" + info.detailName, SetResearchingDetailIcon);
        }
    }

    static void SetResearchingDetailIcon(Sprite sprite)
    {
        if(self.researchingDetailIcon)
        {
            self.researchingDetailIcon.sprite = sprite;
        }
    }

    public void FinishCurrentResearch()
    {
        if (researchingDetail)
        {
            researchingDetail.FinishResearch();
        }
    }
	#endregion

    public static bool IsResearchInProgress()
    {
        // True only when a tracked detail is marked as researched and its end time is still ahead.
        return self.researchingDetail && self.researchingDetail.researched && self.researchingDetail.researchEndTime > Utils.GetTimeStamp();
    }

    #region Flags

    int selectedFlag;

    public static void SetFlagsDropdown(bool state)
    {
        self.flagsDropdown.gameObject.SetActive(state);
    }

    /// <summary>
    /// Index in the flag list of the localized name for the car's purchased flag code; -1 when that
    /// name is not listed.
    /// </summary>
    static int CurrentFlag { get { return Flag.Bundle.GetList().IndexOf(Localization.Get("f_" + Hangar.currentCarPurchases["flag"])); } }
    static LabItem flagItem { get { return items["flag"]; } }

    public static void Init()
    {
        initializing = true;

        // Listeners are removed before the options and value are reset, so rebuilding the dropdown
        // does not call OnFlagSelected and start a purchase.
        self.flagsDropdown.onValueChanged.RemoveAllListeners();
        self.flagsDropdown.options.Clear();

        foreach (string name in Flag.Bundle.GetList())
        {
            // options.Count before the Add equals this option's index, which is used to fetch its
            // texture.
            self.flagsDropdown.options.Add(new Dropdown.OptionData(name, Flag.Bundle.GetTexture(self.flagsDropdown.options.Count)));
        }
        self.flagsDropdown.value = CurrentFlag;
        
		self.flagsDropdown.onValueChanged.AddListener(OnFlagSelected);

        // initializing stays true while the categories initialise, so AddDetails leaves filling to
        // the single FillCategories call below.
        foreach (LabCategory cateogry in self.categories)
        {
            cateogry.Init();
        }

        Hangar.FillCategories();

		initializing = false;
    }

    static void OnFlagSelected(int index)
    {
        // Choosing the current flag is ignored; this also absorbs the value resets done on cancel
        // or failure, which fire the listener again.
        if (index != CurrentFlag)
        {
            self.selectedFlag = index;
            ConfirmPanel.Show(Localization.Get("flag_change_confirm"), OnFlagConfirmed, GameSettings.FlagPrice);
        }
    }
    static void OnFlagConfirmed(bool confirmed)
    {
        if (confirmed)
        {
            Gui.Loading(true, "loading");

			JsonData jsonData = new JsonData();
            jsonData["car"] = Hangar.SelectedCarID;
            // The index kept in selectedFlag is turned into a flag code for the request.
            jsonData["key"] = Flag.Bundle.GetCode(self.selectedFlag);

            PHP.Request(PHPAction.BuyFlag, jsonData, FlagBuyCallback, false);
        }
        else
        {
            self.flagsDropdown.value = CurrentFlag;
        }
    }

    static void FlagBuyCallback(JsonData responce)
    {
        Gui.Loading(false, "loading");

        if (PHP.IsSuccess(responce, true))
        {
            if(flagItem)
                flagItem.SetIcon( Flag.Bundle.GetTexture( self.selectedFlag ) );

            Hangar.FlagChanged(Flag.Bundle.GetCode(self.selectedFlag));
        }
        else
        {
            if(self.flagsDropdown)
            {
                self.flagsDropdown.value = CurrentFlag;
            }
        }
    }
    #endregion

    /// <summary>
    /// Starts from the car's existing "hangar" settings if TryGet finds them, sets the entry for
    /// subCateg and marks the car as edited so the change gets saved.
    /// </summary>
    public static void SetHangarHierarchy(string subCateg, string hierarchy)
    {
		JsonData categorySettings = new JsonData ();

		Hangar.editedCar["settings"].TryGet("hangar", ref categorySettings);
		categorySettings.SetJsonType (JsonType.Object);
		categorySettings [subCateg] = hierarchy;
        Hangar.editedCar["settings"]["hangar"] = categorySettings;
		Hangar.self.SetCarEdited (true);
    }

    /// <summary>
    /// Registering laboratory items
    /// </summary>
    public static void RegisterItem(LabItem item)
    {
        items[item.key] = item;
    }

    /// <summary>
    /// Getting hangar item
    /// </summary>
    public static LabItem GetItem(string key)
    {
        // Keys that are not registered directly are retried through GetLabItemKey; the result is
        // null when neither matches.
        if (!items.ContainsKey(key))
        {
			key = GetLabItemKey (key);
			
			if(key == null || !items.ContainsKey(key))
            	return null;
        }

        return items[key];
    }

	/// <summary>
	/// Get item's name by detailname
	/// </summary>
	public static string GetLabItemKey(string detailname)
	{
        // "0" is the value ReplaceDetail writes for an empty hold; it maps to null.
        if (detailname == "0") return null;

        string[] splited_name = detailname.Split('_');

        if(splited_name.Length > 1)
        {
            // Drops the last underscore part: for "a_b_c" it tries "a_b", then falls back to
            // "a_b_c" itself, and returns null if labData has neither.
            string result_name = detailname.Substring(0, detailname.Length - (splited_name[splited_name.Length - 1].Length + 1));

            if (labData.ContainsKey(result_name))
                return result_name;
        }
        
        return labData.ContainsKey(detailname) ? detailname : null;
	}

    public static List<string> GetChildrenOfDetail(string key)
    {
        List<string> result = new List<string>();

        // Depth-first: each child is followed by all of its own descendants; a key with no entry
        // gives an empty list.
        if (labHierarchy.ContainsKey(key) && labHierarchy[key].Count > 0)
        {
            for (int i = 0; i < labHierarchy[key].Count; i++)
            {
                result.Add((string)labHierarchy[key][i]);
                result.AddRange(GetChildrenOfDetail((string)labHierarchy[key][i]));
            }
        }
        return result;
    }
}
