/*
 * Builds a laboratory category from the keys of Laboratory.labCategs that start with this
 * category's index and a dot. Each matching key gets a toggle in categsParent and a hidden
 * LabSubCategory tab in tabsParent, and the first toggle is switched on at the end to show the
 * first tab.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

public class LabCategory : MonoBehaviour
{
	public int index;
	public ToggleGroup categsParent;
	public TabsScroller tabsParent;
	public List<LabSubCategory> tabs;
	
	public void Init()
	{
		// Maps a key's position in labCategs to whether its value starts with "1"; the flag is
		// passed to the sub-category.
		Dictionary<int, bool> categs = new Dictionary<int, bool>();
		
		if (categsParent)
			categsParent.transform.RemoveChildren();

		Toggle firstToggle = null;
		int iter = 0;
		foreach (var tab in Laboratory.labCategs.Keys)
		{
			if (tab.StartsWith(index + "."))
			{
				
				if (categsParent)
				{
					LabToggle toggle = Utils.Instantiate<LabToggle>(Laboratory.self.togglePrefab, categsParent.transform);
					toggle.GetComponent<Toggle>().group = categsParent;
					if (!firstToggle)
						firstToggle = toggle.GetComponent<Toggle>();

					toggle.scroller = tabsParent;
					// The toggle gets a running number among this category's keys (0, 1, 2...) and
					// the key without the "index." prefix, so "2.wheels" becomes "wheels".
					toggle.Init(categs.Count, tab.Replace(index + ".", Core.emptyString));
				}
				
				categs.Add(iter, ((string)Laboratory.labCategs[tab]).StartsWith("1"));
			}
			// iter counts every key in labCategs, matching or not, so the keys in categs are
			// positions across the whole collection: the second match may get key 5.
			iter ++;
		}
		
		// Tabs are rebuilt in the order of categs, the same order in which the toggles were
		// created.
		if (tabsParent)
		{
			tabs.Clear();
			tabsParent.tabs.Clear();
			tabsParent.transform.RemoveChildren();
			foreach (var tab in categs.Keys)
			{
				LabSubCategory labSubCategory = Utils.Instantiate<LabSubCategory>(Laboratory.self.labTabPrefab, tabsParent.transform);
				tabs.Add(labSubCategory);
				labSubCategory.Init(this, tab, categs[tab]);
				labSubCategory.gameObject.SetActive(false);
				tabsParent.tabs.Add(labSubCategory.transform as RectTransform);
			}
		}
		
		// Switching the first toggle on after all tabs exist lets its handler find its tab.
		if (firstToggle)
			firstToggle.isOn = true;
	}
}
