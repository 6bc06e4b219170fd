/*
 * One laboratory tab. Init rebuilds its saved branch from the car's "hangar" setting, a comma list
 * keyed by the tab index, and makes sure the branch starts with the tab's main object from
 * labHierarchy. The tab tracks which detail is placed in the hangar and passes replacements on to
 * Hangar. Enabling the flags tab shows the flags dropdown.
 */
using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using UnityEngine.UI;

public class LabSubCategory : MonoBehaviour
{
	public int index;
	public string key;
	public Transform grid;
	public LabCategory category;
	public bool allInHangar;
	public string hangarDetail;
	public string mainObject;

	void OnEnable()
	{
		if (index == GameSettings.FlagsCategoryIndex)
		{
			Laboratory.SetFlagsDropdown(true);
		}
		else
		{
			Laboratory.SetFlagsDropdown(false);
		}
	}

	void OnDisable()
	{
		if (index == GameSettings.FlagsCategoryIndex)
		{
			Laboratory.SetFlagsDropdown(false);
		}
	}

	public void Init(LabCategory category, int index, bool allInHangar)
	{
		this.index = index;
		this.allInHangar = allInHangar;
		this.category = category;
		key = index.ToString();
		List<string> list = new List<string>();
		JsonData result = new JsonData();
		if (Hangar.currentCarSettings.TryGet("hangar", out result) && result.ContainsKey(key))
		{
			list = new List<string>(result[key].ToString().Split(','));
		}
		if (Laboratory.labHierarchy.ContainsKey(key))
		{
			mainObject = (string)Laboratory.labHierarchy[key];
			// For example, saved "B,C" with main object A becomes A,B,C; a list that already
			// starts with A is kept as is.
			if (list.Count == 0 || list[0] != mainObject)
			{
				list.Insert(0, mainObject);
			}
		}
		if (list.Count > 0)
		{
			LabItem items = Utils.Instantiate<LabItem>(Laboratory.self.itemPrefab, grid, true, true, false);
			items.Init(list, this);
		}
	}

	/// <summary>
	/// Deselects the previously placed detail. Unless allInHangar is set, Hangar removes it and
	/// replaces it with the new one. Hangar.AddDetails runs during laboratory initialization or
	/// when allInHangar is off.
	/// </summary>
	public void SetHangarDetail(string detail)
	{
		if (!string.IsNullOrEmpty(hangarDetail))
		{
			LabItem item = Laboratory.GetItem(hangarDetail);
			if ((bool)item)
			{
				item.selected = false;
				item.SetToHangarButton();
			}
			if (!allInHangar)
			{
				Hangar.RemoveDetail(this, hangarDetail);
				Hangar.ReplaceDetail(hangarDetail, detail);
			}
		}
		hangarDetail = detail;
		if (Laboratory.initializing || !allInHangar)
		{
			Hangar.AddDetails(this);
		}
	}

	public void AddToHangar(string detail)
	{
		Hangar.AddDetailOrRefresh(this, detail);
	}
}
