/*
 * Fills one car card in the profile list from a JSON entry by building the preview vehicle and its
 * labels; a missing "flag" key gives an empty flag code.
 */
using UnityEngine;
using UnityEngine.UI;
using LitJson;

public class ChatProfileCar : MonoBehaviour
{
    public PreviewVehicle vehicle;
    public Text title;
    public Text rating;
    public Text level;

    public void Init(JsonData data)
    {
        vehicle.flagCode = data.ContainsKey("flag") ? data["flag"].ToString() : string.Empty;
        vehicle.Construct(data["car"], true);
        vehicle.OnConstruct += SetLayerOnConstruct;
        title.text = data["title"].ToString();
        // The level label shows the "rating" field, while the rating label shows "mmr".
        level.text = Localization.Get("lvl") + " " + data["rating"].ToString();
        rating.text = Localization.Get("rating") + " " + data["mmr"].ToString();
    }

    private void SetLayerOnConstruct(VehicleBase veh)
    {
        vehicle.SetSortingLayerName("After Car");
    }
}
