/*
 * Keeps the hangar's static editing state for the selected car and connects the car list, the
 * hangar categories, the preview vehicle and the save requests. Setting SelectedCarID fills in
 * missing JSON sections of the Core.cars entry and rebuilds currentDetails from the laboratory
 * data. SelectCarAfterSave then copies the car into editedCar, reinitialises the categories
 * through Laboratory.Init and constructs the preview. Edits go to editedCar, are marked with
 * SetCarEdited, which mirrors them to PlayerPrefs, and are sent by Save. SaveCarCallback copies
 * the saved result back into Core.cars and completes any car switch that SelectCar left pending in
 * nextSelectedCar. Most members are static and reach scene objects through self, which OnAwake
 * sets.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using ExitGames.Client.Photon;

using LitJson;

#pragma warning disable 0414

/// <summary>
/// Hangar manager script
/// </summary>
public class Hangar : MonoBehaviour, IAwakeable
{
    /// <summary>
    /// Hangar item prefab
    /// </summary>
    public HangarItem itemPrefab;

    /// <summary>
    /// Toggles switching types of lab items
    /// </summary>
    public Toggle[] toggles;

    /// <summary>
    /// Categories pages
    /// </summary>
    public HangarCategory[] categories;


    /// <summary>
    /// Buttons buy and sell
    /// </summary>
    [Header("Details")]
    public GameObject btnInfo;
    public GameObject btnSell;

    [Header("Selected Car")]
    public Text carLevel;

    /// <summary>
    /// Car editor and title of editing car
    /// </summary>
    public PreviewVehicle editingVehicle;
    public InputField editingVehicleTitle;
    public Button removeDetailButton;

    [Header("Cars Preview")]
    public int previewCarsCount = 6;

    /// <summary>
    /// Scrollable list of cars
    /// </summary>
    public CarsScroll carsScroll;
    public CarsScrollItem carsScrollItemPrefab;

    /// <summary>
    /// Active lab tab
    /// </summary>
    [HideInInspector]
    public int activeTab;

    /// <summary>
    /// Hangar item that shows the flag icon; FlagChanged updates its icon only when it is set.
    /// </summary>
    public static HangarItem flagItem;

    #region Cars
    /// <summary>
    /// Current car details
    /// </summary>
    public static JsonData editedCar;

    //id of selected car
    static string m_SelectedCarID;
    /// <summary>
    /// True while editedCar holds unsaved changes; SelectCar saves before switching cars when it is
    /// set, and Save sends nothing while it is false.
    /// </summary>
    public static bool carEdited;

    #region Details
    public static Hangar self;

    public static HangarItem selectedDetail;

    //if car have flag
    public static bool isFlagPlacedOnCar { get { return currentDetails.ContainsKey("flag") ? currentDetails["flag"].count != 0 && currentDetails["flag"].currentCount == 0 : false; } }

    //current selected car data. Not editable
    public static JsonData currentCar { get { return Core.cars[SelectedCarID]; } }
    /// <summary>
    /// Each section accessor reads Core.cars live, so SelectedCarID must name an existing car; the
    /// SelectedCarID setter makes these sections JSON objects before they are used.
    /// </summary>
    public static JsonData currentCarDetails { get { return currentCar["details"]; } }
    public static JsonData currentCarSettings { get { return currentCar["settings"]; } }
    public static JsonData currentCarPurchases { get { return currentCar["purchases"]; } }

    /// <summary>
    /// Stores the id first, then, only for a non-empty id present in Core.cars, repairs that entry
    /// in place and rebuilds currentDetails; an unknown id is stored but leaves currentDetails as
    /// it was.
    /// </summary>
    public static string SelectedCarID
    {
        get { return m_SelectedCarID; }
        set
        {
            m_SelectedCarID = value;

            if (!string.IsNullOrEmpty(m_SelectedCarID) && Core.cars.ContainsKey(m_SelectedCarID))
            {
                if (currentCarDetails == null || currentCarDetails.GetJsonType() != JsonType.Object)
                {
                    currentCar["details"] = new JsonData();
                    currentCar["details"].SetJsonType(JsonType.Object);
                }

                if (currentCarSettings == null || currentCarSettings.GetJsonType() != JsonType.Object)
                {
                    currentCar["settings"] = new JsonData();
                    currentCar["settings"].SetJsonType(JsonType.Object);
                }

                if (!currentCarSettings.ContainsKey("hangar"))
                {
                    currentCarSettings["hangar"] = new JsonData();
                    currentCarSettings["hangar"].SetJsonType(JsonType.Object);

                }

                if (!currentCarSettings.ContainsKey("phrases"))
                {
                    currentCarSettings["phrases"] = new JsonData();
                    currentCarSettings["phrases"].SetJsonType(JsonType.Object);
                }

                if (currentCarPurchases == null || currentCarPurchases.GetJsonType() != JsonType.Object)
                {
                    currentCar["purchases"] = new JsonData();
                    currentCar["purchases"].SetJsonType(JsonType.Object);
                }

                if (!currentCarPurchases.ContainsKey("phrases"))
                {
                    currentCarPurchases["phrases"] = new JsonData();
                }


                if (!currentCarPurchases.ContainsKey("flag"))
                {
                    // A car with no flag purchase gets GameSettings.DefaultFlag.
                    currentCarPurchases["flag"] = GameSettings.DefaultFlag;
                }

                // The researching detail is cleared before the details are rebuilt for the newly
                // selected car.
                Laboratory.SetResearchingItem(null);

                currentDetails = new Dictionary<string, DetailInfo>();

                // Each lab item gets a DetailInfo in one of three ways: from the string stored on
                // the car, from a default count, or with count 0.
                foreach (string d_key in Laboratory.labData.Keys)
                {
                    if (currentCarDetails.Count > 0 && currentCarDetails.ContainsKey(d_key))
                    {
                        // Stored details have the form "count-level-endTime"; "3-2-" gives count
                        // 3, level 2 and end time 0, while "1-1-5000" gives an end time of 5000
                        // plus Core.timeDiff.
                        string[] det_params = currentCarDetails[d_key].ToString().Split('-');
                        int det_count = int.Parse(det_params[0]);
                        int det_level = int.Parse(det_params[1]);
                        int det_end_time = 0;

                        if (det_params.Length > 2 && det_params[2] != string.Empty)
                        {
                            det_end_time = int.Parse(det_params[2]) + Core.timeDiff;
                        }

                        currentDetails.Add(d_key, new DetailInfo(d_key));
                        currentDetails[d_key].Refresh(det_count, det_level, det_end_time, true);
                    }
                    //else if defualt with count
                    else if ((int)Laboratory.labData[d_key]["g"] == 0 && (int)Laboratory.labData[d_key]["s"] == 0)
                    {
                        // Items without a stored entry whose "g" and "s" values are both 0 get
                        // their "c" value as count, at level 1.
                        int def_count = (int)Laboratory.labData[d_key]["c"];

                        currentDetails.Add(d_key, new DetailInfo(d_key));
                        currentDetails[d_key].Refresh(def_count, 1, 0, true);
                    }
                    else
                    {
                        // Everything else is added at level 1 with count 0 and false as the last
                        // Refresh argument.
                        currentDetails.Add(d_key, new DetailInfo(d_key));
                        currentDetails[d_key].Refresh(0, 1, 0, false);
                    }
                }
            }
        }
    }


    /// <summary>
    /// Keyed by lab item key; replaced as a whole each time SelectedCarID is set to a known car.
    /// </summary>
    public static Dictionary<string, DetailInfo> currentDetails = new Dictionary<string, DetailInfo>();

    /// <summary>
    /// Saved state of current open additional config window
    /// </summary>
    public static Additional activeDetail;

    void IAwakeable.OnAwake()
    {
        // The static members reach the scene through self, so it has to be set before any of them
        // are called.
        self = this;
    }

    void IAwakeable.OnStart()
    {
        Init();
    }

    void OnEnable()
    {
        // Deferred with Invoke, so the tab check runs after OnEnable has returned rather than
        // inside it.
        Invoke("SyncTabs", 0);
    }

    public static void SetDetail(string key, int count, int level, int time)
    {
        // Writes the same "count-level-time" form that the SelectedCarID setter parses, directly
        // into the selected car's Core.cars entry.
        currentCarDetails[key] = count + "-" + level + "-" + time;
    }

    /// <summary>
    /// Unknown keys are not owned; phrases whose "g" and "s" are both 0 are owned by every car; any
    /// other key has to appear in this car's purchases.phrases.
    /// </summary>
    public static bool IsOwnedPhrase(string key)
    {
        if (!Laboratory.labPhrases.ContainsKey(key))
        {
            return false;
        }
        if ((int)Laboratory.labPhrases[key]["g"] == 0 && (int)Laboratory.labPhrases[key]["s"] == 0)
        {
            return true;
        }
        if (currentCarPurchases.ContainsKey("phrases") && currentCarPurchases["phrases"].Contains(key))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Records the new flag code in the selected car's purchases and refreshes the flag icon and
    /// the preview flag when those objects exist; Laboratory.FlagBuyCallback calls it after a
    /// successful purchase.
    /// </summary>
    public static void FlagChanged(string code)
    {
        if(flagItem)
            flagItem.SetIcon(Flag.Bundle.GetTexture(code));

        currentCarPurchases["flag"] = code;

        if (self.editingVehicle && self.editingVehicle.flag)
            self.editingVehicle.flag.LoadFlag();
    }

    #endregion
    #endregion

    /// <summary>
    /// Turning editing on stores a snapshot of editedCar for the selected car; turning it off
    /// deletes this user's whole edited_cars key, dropping the snapshots of every car, not only the
    /// selected one.
    /// </summary>
    public void SetCarEdited(bool state)
    {
        carEdited = state;

        if (state)
        {
            AddCarToPlayerPrefs(SelectedCarID);
        }
        else
        {
            PlayerPrefs.DeleteKey("edited_cars_" + Core.userID);
        }
    }

    /// <summary>
    /// Keeps one JSON object per user in PlayerPrefs, keyed by car id, holding the title, car and
    /// settings of editedCar, with the title taken from the input field first. A stored string that
    /// fails to parse is replaced by a fresh object, which discards earlier snapshots. Needs
    /// editedCar and self to be set.
    /// </summary>
    public static void AddCarToPlayerPrefs(string id)
    {
        editedCar["title"] = self.editingVehicleTitle.text;

        JsonData editedCars;
        try { editedCars = JsonMapper.ToObject(PlayerPrefs.GetString("edited_cars_" + Core.userID, "{}")); }
        catch { editedCars = new JsonData(); }

        JsonData editedCarDetails = new JsonData();
        editedCarDetails["title"] = editedCar["title"];
        editedCarDetails["car"] = editedCar["car"];
        editedCarDetails["settings"] = editedCar["settings"];
        editedCars[id] = editedCarDetails;

        PlayerPrefs.SetString("edited_cars_" + Core.userID, editedCars.ToJson());
        PlayerPrefs.Save();
    }

    void SyncTabs()
    {
        // Copies the laboratory's active tab to this view by switching on the matching toggle;
        // nothing happens when the two already agree.
        if (Laboratory.self.activeTab != self.activeTab)
        {
            toggles[Laboratory.self.activeTab].isOn = true;
        }
    }

    public void SetActiveTab(int i)
    {
        //saving active tab
        this.activeTab = i;
    }


    
    //<<<INITIALIZING HANGAR>>>
    public void Init()
    {
        // Without authorization the car list is not built.
        if (Core.isAuthorized)
        {
            RefreshCarsList();
        }
    }

    /// <summary>
    /// Rebuilds the scroll from Core.cars and pads it with empty slots; throws when Core.cars is
    /// not a JSON object.
    /// </summary>
    public static void RefreshCarsList()
    {
        if(!self.carsScroll)
        {
            return;
        }

        self.carsScroll.Clear();
        
        if (Core.cars != null && Core.cars.GetJsonType() == JsonType.Object)
        {
            // The flag passed to Add is true for the selected car, or for the first car when
            // nothing is selected yet, and false for all others; if SelectedCarID names no listed
            // car, no item gets true.
            bool isSelectedRemoved = string.IsNullOrEmpty(SelectedCarID);
            foreach (string key in Core.cars.Keys)
            {
                if(key == SelectedCarID)
                {
                    isSelectedRemoved = true;
                }

                self.carsScroll.Add(key, isSelectedRemoved);
                isSelectedRemoved = false;
            }

            int count = Core.cars.Keys.Count;
			// The do-while always adds at least one empty slot: with 4 cars and previewCarsCount 6
			// it adds 2, and with 6 or more cars it adds exactly 1.
			do
			{
				self.carsScroll.Add(string.Empty, false);
                ++count;
			}while(count < self.previewCarsCount);

            Profile.Refresh();
        }
        else
            throw new Exception("User have no cars " + Core.userID);
    }

    /// <summary>
    /// Remove detail from hangar and destroy it
    /// </summary>
    /// <param name="key"></param>
    public static void RemoveDetail(LabSubCategory subCateg, string key)
    {
        // Removes the item from the category at subCateg.category.index, then refills only that
        // category through FillCategories.
        self.categories[subCateg.category.index].Remove(key);

		FillCategories(subCateg.category.index);
    }

    /// <summary>
    /// Refresh detail or create new
    /// </summary>
    /// <param name="subCateg"></param>
    /// <param name="key"></param>
	public static void AddDetailOrRefresh(LabSubCategory subCateg, string key)
	{
		// Only opened details are added; a closed detail leaves the category untouched. The key
		// has to be in currentDetails, or the lookup throws.
		if (currentDetails[key].IsOpened)
		{
			self.categories [subCateg.category.index].Add (key);

			FillCategories(subCateg.category.index);
		}
	}

    /// <summary>
    /// Add details from lab node to hangar
    /// </summary>
    /// <param name="subCateg"></param>
    public static void AddDetails(LabSubCategory subCateg)
    {
		// With allInHangar, the main object and all of its descendants in the lab hierarchy are
		// added, main object first and only where opened; otherwise only hangarDetail is added,
		// with no opened check.
		if (subCateg.allInHangar)
		{
			if (!string.IsNullOrEmpty(subCateg.mainObject))
			{
                List<string> children = Laboratory.GetChildrenOfDetail(subCateg.mainObject);
                children.Insert(0, subCateg.mainObject);
				
                foreach(string d_key in children)
				{
					if (currentDetails[d_key].IsOpened)
					{
                        self.categories[subCateg.category.index].Add(d_key);
					}
				}
			}
		}
		else
		{
			if (!string.IsNullOrEmpty(subCateg.hangarDetail))
			{
                self.categories[subCateg.category.index].Add(subCateg.hangarDetail);
			}
		}

		// While Laboratory.Init runs, filling is skipped, because Init calls FillCategories for
		// all categories once at its end.
		if (!Laboratory.initializing)
		{
			FillCategories(subCateg.category.index);
		}
    }

	/// <summary>
	/// A negative index fills the first five categories; any index from 0 up fills just that one.
	/// </summary>
	public static void FillCategories (int cat = -1)
	{
		if (cat > -1)
		{
			self.categories [cat].FillWithEmpties ();
		}
		else
		{
			for (int i = 0; i < 5; i++)
			{
				self.categories [i].FillWithEmpties ();
			}
		}
	}

	public static void RefreshDetails ()
	{
		if (self.categories != null)
		{
			foreach (HangarCategory cateogry in self.categories)
			{
				// Null entries in categories are skipped.
				if (cateogry)
				{
                    cateogry.Refresh();
				}
			}
		}
	}

    /// <summary>
    /// Car waiting to be selected once any pending save finishes; SelectCarAfterSave consumes it
    /// and sets it back to empty.
    /// </summary>
    static string nextSelectedCar;

    public static void SelectCar(string carId)
    {
        // Coming back from a test, the current car is reselected whatever carId is, and
        // SelectCarAfterSave keeps editedCar instead of reloading it from Core.cars.
        if(MatchController.testMode)
        {
            nextSelectedCar = SelectedCarID;
            SelectCarAfterSave();

            return;
        }

            nextSelectedCar = carId;

            //we selecting another car. Should save current
            if(carEdited && carId != SelectedCarID)
            {
                Save();
            }
            else
            {
                SelectCarAfterSave();
            }
    }

    private static void SelectCarAfterSave()
    {
        // An empty nextSelectedCar makes the method do nothing, so the call at the end of
        // SaveCarCallback has no effect when no switch is pending.
        if (!string.IsNullOrEmpty(nextSelectedCar))
        {
            SelectedCarID = nextSelectedCar;

            nextSelectedCar = string.Empty;

            if(!MatchController.testMode)
            { 

                editedCar = new JsonData();
                editedCar["title"] = currentCar["title"];
                editedCar["car"] = currentCar["car"];
                editedCar["settings"] = currentCarSettings;
            }

            // The change handler is detached while the title is set, so loading a car does not
            // fire it, and is restored afterwards.
            InputField.OnChangeEvent _titleEvent = self.editingVehicleTitle.onValueChanged;
            self.editingVehicleTitle.onValueChanged = null;

            self.editingVehicleTitle.text = editedCar["title"].ToString();

            self.editingVehicleTitle.onValueChanged = _titleEvent;

            // Categories are cleared before Laboratory.Init reinitialises the lab categories for
            // the new car.
            foreach (HangarCategory categ in self.categories)
            {
                categ.Clear(false);
            }

            Laboratory.Init();

            self.editingVehicle.Construct(editedCar["car"], false);
            
            // Publishes the selected car id as the Photon player's "car" custom property.
            ExitGames.Client.Photon.Hashtable properties = new ExitGames.Client.Photon.Hashtable();
            properties["car"] = SelectedCarID;
            PhotonNetwork.player.SetCustomProperties(properties, null, false);

            // A car that is still marked as edited has its snapshot written again for the current
            // selection.
            if(carEdited)
            {
                self.SetCarEdited(carEdited);
            }

            // Test mode is cleared after the reselect, so later calls take the normal path.
            MatchController.testMode = false;
		}
    }

    /// <summary>
    /// Always clears the preview highlight, hides the remove button and deselects any previous item
    /// before handling item, so passing null is a plain deselect. While in a Photon room the new
    /// item is refused with a message, but the previous selection has already been cleared.
    /// </summary>
    public static void SelectDetail(HangarItem item)
    {
        self.editingVehicle.HightlightDetail(null);
        self.removeDetailButton.gameObject.SetActive(false);

        //delesect
        if (selectedDetail)
        {
            selectedDetail.IsSelected = false;
            selectedDetail = null;

            self.btnSell.SetActive(false);
            self.btnInfo.SetActive(false);
        }

        //select button
        if (item)
        {
            if(PhotonNetwork.room != null)
            {
                ConfirmPanel.Show(Localization.Get("editing_while_bid"));
                return;
            }

            selectedDetail = item;
            selectedDetail.IsSelected = true;

            // The preview highlights only details whose current count is above zero.
            if (item.currentCount > 0)
            {
                self.editingVehicle.HightlightDetail(item.key);
            }

            self.btnInfo.SetActive(true);

            // Sell appears only when CanSell reports more than zero, while Info is shown for any
            // selected item.
            if (currentDetails[selectedDetail.key].CanSell() > 0)
            {
                self.btnSell.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Hangar sell button
    /// </summary>
    public void SellSelectedDetail()
    {
        // Sells one unit; nothing happens without a selection or without a currentDetails entry
        // for it.
        if (selectedDetail && currentDetails.ContainsKey(selectedDetail.key))
        {
            currentDetails[selectedDetail.key].Sell(1);
        }
    }

    /// <summary>
    /// Hangar info button
    /// </summary>
    public void InfoSelectedDetail()
    {
		if (selectedDetail && currentDetails.ContainsKey(selectedDetail.key))
		{
			LabDetailsPanel.Show(currentDetails[selectedDetail.key]);
		}
    }

    /// <summary>
    /// Sets every currentCount back to count; ReplaceDetail lowers currentCount as it places
    /// details into holds.
    /// </summary>
    public static void ResetDetailCounts()
    {
        foreach (string d_key in currentDetails.Keys)
        {
            currentDetails[d_key].currentCount = currentDetails[d_key].count;
        }
    }

    public static void ReplaceDetail(string oldDetail, string newDetail)
    {
        // newDetail is mapped to its lab key by Laboratory.GetLabItemKey; unknown names and "0"
        // end the method here.
        string det_key = Laboratory.GetLabItemKey(newDetail);

        if (string.IsNullOrEmpty(det_key))
        {
            return;
        }

		bool changed = false;

        // If the body "b" starts with oldDetail, only the body is replaced and the holds are not
        // checked.
        if (editedCar["car"]["b"].ToString().StartsWith(oldDetail))
        {
            editedCar["car"]["b"] = currentDetails[det_key].detailName;
            changed = true;
        }
        else
        {
            // The keys are copied to a list first because hold values are reassigned inside the
            // loop.
            List<string> holds = new List<string>(editedCar["car"]["h"].Keys);
            foreach (string holdKey in holds)
            {
                if (editedCar["car"]["h"][holdKey].ToString().StartsWith(oldDetail))
                {
                    // Each matching hold takes the new detail while currentCount lasts, then "0":
                    // with currentCount 1 and two matching holds, the first in key order gets
                    // detailName, the second gets "0", and currentCount ends at 0.
                    editedCar["car"]["h"][holdKey] = currentDetails[det_key].currentCount > 0 ? currentDetails[det_key].detailName : "0";

                    if(currentDetails[det_key].currentCount > 0)
                    {
                        currentDetails[det_key].currentCount--;
                    }
                    
                    changed = true;
                }
            }
        }

        // The preview is rebuilt and the car marked as edited only if something matched.
        if(changed && self.editingVehicle)
        {
            self.editingVehicle.Construct(editedCar["car"], false);
            self.SetCarEdited(true);
        }
    }

	/// <summary>
	/// Refused with a message while in a Photon room. Otherwise the old detail is unhighlighted,
	/// the new one highlighted, and the remove button shown for any detail that is not a BodyBase;
	/// null just clears.
	/// </summary>
	public static void SetActiveDetail(Additional additional)
	{
        if (PhotonNetwork.room != null)
        {
            ConfirmPanel.Show(Localization.Get("editing_while_bid"));
            return;
        }

		if (activeDetail)
		{
			activeDetail.HightLight(false);
			self.removeDetailButton.gameObject.SetActive(false);
		}
		
		activeDetail = additional;

        if (activeDetail)
		{
			activeDetail.HightLight(true);
			self.removeDetailButton.gameObject.SetActive(!(activeDetail is BodyBase));
		}
	}

    public void RemoveActiveDetail()
    {
        if (activeDetail)
        {
            activeDetail.RemoveFromCar();

            // After removal the preview is serialized back into editedCar and rebuilt from it, so
            // the stored car and the preview stay in line.
            editedCar["car"] = editingVehicle.Serialize();

            editingVehicle.Construct(editedCar["car"], false);

            activeDetail = null;
            removeDetailButton.gameObject.SetActive(false);

            SetCarEdited(true);
        }
    }

    /// <summary>
    /// Hangar save button
    /// </summary>
    public void SaveCar()
    {
        Save();
    }

    /// <summary>
    /// Sends nothing unless the car is edited and no SaveCar request is pending; the title is read
    /// from the input field at send time.
    /// </summary>
    public static void Save()
    {
        if (carEdited && !PHP.Contains(PHPAction.SaveCar))
        {
            Gui.Loading(true, "loading");

            editedCar["title"] = self.editingVehicleTitle.text;

            JsonData requestParams = new JsonData();

            requestParams["id"] = SelectedCarID;
            requestParams["title"] = editedCar["title"];
            requestParams["car"] = editedCar["car"];
            requestParams["settings"] = editedCar["settings"];
            PHP.Request(PHPAction.SaveCar, requestParams, SaveCarCallback, false);
        }
    }

	/// <summary>
	/// A successful save for the still-selected car copies the title, car, settings and the
	/// server's rating into Core.cars. A "details_error" for the selected car drops the edits and
	/// reloads the car from Core.cars through SelectCar.
	/// </summary>
	static void SaveCarCallback(JsonData response)
	{
		if (PHP.IsSuccess(response, true))
		{
			string carID = response ["id"].ToString ();
            if (carID == SelectedCarID)
            {
                editedCar["rating"] = response["rating"];

                Core.cars[carID]["title"] = editedCar["title"];
                Core.cars[carID]["car"] = editedCar["car"];
                Core.cars[carID]["settings"] = editedCar["settings"];
                Core.cars[carID]["rating"] = editedCar["rating"];

                Profile.Refresh();

                if (self.carsScroll)
                    self.carsScroll.Refresh(carID);
            }
		}
        else if (response["id"].ToString() == SelectedCarID && response["r"].ToString() == "details_error")
        {
            if (!self.transform)
                return;

            self.SetCarEdited(false);

            SelectCar(SelectedCarID);
        }

        // The remaining steps run for every response, success or not: loading is hidden, the
        // edited flag is cleared and any switch pending in nextSelectedCar is completed.
        if (!self.transform)
            return;

        Gui.Loading(false, "loading");

        self.SetCarEdited(false);
        SelectCarAfterSave();
	}
}
