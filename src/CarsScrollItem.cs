/*
 * One slot of the car list: a slot with a carId shows that car's preview and title and selects it
 * on click, while a slot without one offers to buy a new car. Only one slot is selected at a time
 * through the static selectedItem, and selecting a slot tells the Hangar which car is current.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using LitJson;

public class CarsScrollItem : MonoBehaviour, IPointerClickHandler
{
	public Text title;
	public GameObject backNone;
	public GameObject backIdle;
	public GameObject backSelected;
	
	public PreviewVehicle vehicle;
	private bool selected;
	[HideInInspector]
	public string carId;
	
	private static CarsScrollItem selectedItem;
	
	private bool inited;
		
	public bool Selected
	{
		get{ return selected;}
		set
		{
			bool isCarExist = !string.IsNullOrEmpty(carId);
			// An empty slot can never be selected; exactly one of the three backgrounds is active
			// afterwards.
			selected = isCarExist ? value : false;

			backSelected.SetActive(selected);
			backNone.SetActive(!selected && !isCarExist);
			backIdle.SetActive(!selected && isCarExist);

			if (selected)
			{
				// Setting the previous item to false does not recurse, because the selected branch
				// runs only for true.
				if (selectedItem && selectedItem != this)
					selectedItem.Selected = false;

				selectedItem = this;
				// Runs on every true assignment, including Init with selected=true and repeated
				// clicks on the current car.
				Hangar.SelectCar(carId);
			}
		}
	}
	
	public void Init(string id="", bool selected=false)
	{
		carId = id;
		Selected = selected;
		
		Refresh();
	}
	
	public void Refresh()
	{
		if (!string.IsNullOrEmpty(carId))
		{
		    try
		    {
		        // Cars without a stored flag keep whatever flagCode the preview already had.
		        vehicle.flagCode = Core.cars[carId]["purchases"]["flag"].ToString();
		    }
		    catch {}

            vehicle.Construct(Core.cars[carId]["car"]);
            title.text = Core.cars[carId]["title"].ToString();
		}
	}
	
	public void OnClick()
	{
		if (string.IsNullOrEmpty(carId))
		{
			Buy();
		}
		else
		{
			Selected = true;
		}
	}
	
	public void Buy()
	{
		if ((int)Core.user["gold"] < GameSettings.CarPriceGold || (int)Core.user["silver"] < GameSettings.CarPriceSilver)
		{
			// With 30 gold and a price of 50 this shows 20 gold; a currency the player has enough
			// of shows 0, which the panel hides.
			ConfirmPanel.Show(Localization.Get("no_currency"), null, Mathf.Max(GameSettings.CarPriceGold - (int)Core.user["gold"], 0), 
			                  Mathf.Max(GameSettings.CarPriceSilver - (int)Core.user["silver"], 0));
			return;
		}
		
		ConfirmPanel.Show(Localization.Get("buy_car_confirm"), BuyConfirm, GameSettings.CarPriceGold, GameSettings.CarPriceSilver);
	}
	
	public void BuyConfirm(bool confirmed)
	{
		if (confirmed)
		{
			// The request carries no data; the server chooses the new car.
			PHP.Request(PHPAction.BuyCar, null, BuyCallback, false);
		}
	}
	
	private void BuyCallback(JsonData response)
	{
		if (PHP.IsSuccess(response))
		{
			// The new car is stored under its own id, then the whole list is rebuilt from
			// Core.cars.
			Core.cars[response["car"]["id"].ToString()] = response["car"];
			Hangar.RefreshCarsList();
		}
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		OnClick();
	}
}
