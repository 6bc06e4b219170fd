/*
 * Keeps a sliding window of visibleCount car items visible out of the whole list; Up and Down move
 * the window by one item by hiding one end and showing the other.
 */
using UnityEngine;
using System.Collections.Generic;

public class CarsScroll : MonoBehaviour
{
	private List<CarsScrollItem> items = new List<CarsScrollItem>();
	public RectTransform grid;

	/// <summary>
	/// Index of the first visible item; the visible range is visibleIndex to visibleIndex +
	/// visibleCount - 1.
	/// </summary>
	private int visibleIndex;
	public int visibleCount = 4;

	public void Add(string id="", bool selected=false)
	{
		CarsScrollItem item = Utils.Instantiate<CarsScrollItem>(Hangar.self.carsScrollItemPrefab, grid, true, true, false);
		item.Init(id, selected);
		items.Add(item);

		// Items past the first window start hidden; Up reveals them one by one.
		if (items.Count > visibleCount)
			item.gameObject.SetActive(false);
	}

	public void Clear()
	{
		visibleIndex = 0;
		items.Clear();
		grid.RemoveChildren();
	}

	public void Up()
	{
		// Example with 6 items and a window of 4: Up moves the view from 0–3 to 1–4, then to 2–5,
		// then stops because 2 + 4 is not below 6.
		if (visibleIndex + visibleCount < items.Count)
		{
			items[visibleIndex].gameObject.SetActive(false);
			items[visibleIndex + visibleCount].gameObject.SetActive(true);
			visibleIndex ++;
		}
	}

	public void Down()
	{
		if (visibleIndex > 0)
		{
			visibleIndex --;
			items[visibleIndex].gameObject.SetActive(true);

			// The bound check keeps the hidden index inside the list.
			if (visibleIndex + visibleCount < items.Count)
			{
				items[visibleIndex + visibleCount].gameObject.SetActive(false);
			}
		}
	}

    /// <summary>
    /// Empty purchase slots have an empty carId and only match an empty id.
    /// </summary>
    public void Refresh(string id)
    {
        foreach (var item in items)
        {
            if (item.carId == id)
            {
                item.Refresh();
            }
        }
    }
}
