/*
 * Preview tile for one owned car, filled from Core.cars by id. Init builds the vehicle model and
 * labels and subscribes SetLevel to language changes so the level and rating captions are
 * re-localized; OnDestroy removes that handler.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProfileCar : MonoBehaviour
{
    public PreviewVehicle vehicle;
    public Text title;
    public Text level;
    public Text rating;

    string id;

    void SetLevel()
    {
        if (id != null && Core.cars != null && Core.cars.ContainsKey(id))
        {
            if (level)
            {
                level.text = Localization.Get("lvl") + " " + Core.cars[id]["rating"];
            }
            if (rating)
            {
                rating.text = Localization.Get("rating") + " " + Core.cars[id]["mmr"];
            }
        }
    }

    public void Init(string id)
    {
        if (id != null && Core.cars != null && Core.cars.ContainsKey(id))
        {
            this.id = id;
            vehicle.flagCode = Core.cars[id].ContainsKey("flag") ? Core.cars[id]["flag"].ToString() : string.Empty;
            vehicle.Construct(Core.cars[id]["car"], true);
            title.text = Core.cars[id]["title"].ToString();
            // Removing before adding keeps a single subscription when Init runs again.
            Localization.OnLangChangedEvent -= SetLevel;
            Localization.OnLangChangedEvent += SetLevel;
            // The level caption shows the car's rating field and the rating caption shows its mmr
            // field.
            level.text = Localization.Get("lvl") + " " + Core.cars[id]["rating"];
            rating.text = Localization.Get("rating") + " " + Core.cars[id]["mmr"];
        }
    }

    private void OnDestroy()
    {
        Localization.OnLangChangedEvent -= SetLevel;
    }
}
