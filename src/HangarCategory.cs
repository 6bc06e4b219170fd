/*
 * Fills one hangar grid category with detail items keyed by detail name, and pads it with
 * placeholder items so the grid shows full rows. Real items replace all placeholders on the next
 * Add, so FillWithEmpties must run again after a batch of Adds.
 */
using UnityEngine;
using System.Collections.Generic;

public class HangarCategory : MonoBehaviour
{
	public int maxCount = 8;
	public int countInRow = 2;
	private Dictionary<string, HangarItem> items = new Dictionary<string, HangarItem>();
	
	/// <summary>
	/// Placeholder items made by FillWithEmpties; they are not in items and are destroyed by the
	/// next Add of a new key.
	/// </summary>
	private List<HangarItem> dummyItems = new List<HangarItem>();

	public void Clear(bool reinit=false)
	{
		transform.RemoveChildren();
		items.Clear();
		dummyItems.Clear();
	}
	
	public void Add(string key)
	{
		if (!items.ContainsKey(key))
		{
			if (dummyItems.Count > 0)
			{
				foreach (var item in dummyItems)
				{
					if (item)
						Destroy(item.gameObject);
				}
				dummyItems.Clear();
			}
			
			// Details with a count of zero get no item, so the key stays absent from items.
			if (Hangar.currentDetails[key].count > 0)
			{
				HangarItem item = Utils.Instantiate<HangarItem>(Hangar.self.itemPrefab, transform, false, true);
				item.Init(key);
				items.Add(key, item);
			}
		}
		else
		{
			// An existing key is refreshed in place instead of being created again.
			items[key].Refresh();
		}
	}
	
	public void Remove(string key)
	{
		if (items.ContainsKey(key))
		{
			Destroy(items[key].gameObject);
			items.Remove(key);
		}
	}
	
	public void FillWithEmpties()
	{
		int currentCount = dummyItems.Count + items.Count;
		
		// Above maxCount only the last row is padded: 10 items with rows of 3 gives 3 - 10 % 3 = 2
		// placeholders; at or below maxCount it fills up to maxCount, so 3 items with maxCount 8
		// adds 5.
		if (items.Count > maxCount)
		{
			for (int i = 0; i < (countInRow - currentCount % countInRow) % countInRow; i++)
			{
				HangarItem current =
					Utils.Instantiate<HangarItem>(Hangar.self.itemPrefab, transform, false, true);
				current.Init();
				dummyItems.Add(current);
			}
		}
		else
		{
			for (int i = currentCount; i < maxCount; i++)
			{
				HangarItem current =
					Utils.Instantiate<HangarItem>(Hangar.self.itemPrefab, transform, false, true);
				current.Init();
				dummyItems.Add(current);
			}
		}
	}
	
	public void Refresh()
	{
		foreach (var item in items.Values)
		{
			item.Refresh();
		}
	}
}
