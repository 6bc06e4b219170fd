/*
 * Nameplate and health bar of a vehicle in battle. Awake subscribes to construction and damage,
 * and calls OnConstruct itself when the vehicle is already built. OnConstruct writes the name,
 * level and flag and schedules SetHealth two seconds later, which sets the bar's range, while
 * OnDamage only updates its value.
 */
using LitJson;

using UnityEngine;
using UnityEngine.UI;

public class UIHealth : MonoBehaviour
{
    public Text playerName;
    public ProgressBar progress;

    public PlayerVehicle vehicle;
    public Image flag;

    void Awake()
    {
        vehicle.OnConstruct += OnConstruct;
        vehicle.OnDamage += OnDamage;

        if (vehicle.constructed)
        {
            OnConstruct(vehicle);
        }
    }

    private void OnConstruct(VehicleBase vehicle)
    {
        vehicle.CalcLevel();
        if (vehicle.vPlayer.player != null)
        {
            // The cast makes both branches JsonData, using LitJson's conversion from string.
            playerName.text = (vehicle.vPlayer.player.IsLocal ? 
                Core.user["name"] : (JsonData)vehicle.vPlayer.player.NickName) + " " + vehicle.level + " " + Localization.Get("lvl");
        }
        else if (MatchController.matchWithBot)
        {
            // Bot matches show a fixed name string when simulating an enemy, and otherwise show
            // Bot.
            if (MatchController.simulateEnemy)
            {
                playerName.text = "Случайное имя " + vehicle.level + " " + Localization.Get("lvl");
            }
            else
            {
                playerName.text = "Bot " + vehicle.level + " " + Localization.Get("lvl");
            }
        }
        else
        {
            playerName.text = Localization.Get("dummy") + " " + vehicle.level + " " + Localization.Get("lvl");
        }
        if (!string.IsNullOrEmpty(vehicle.flagCode))
        {
            flag.sprite = Flag.Bundle.GetTexture(vehicle.flagCode);
            flag.gameObject.SetActive(true);
        }

        // SetHealth is invoked by name, so renaming it breaks this call.
        Invoke("SetHealth", 2);
    }

    void SetHealth()
    {
        progress.Max = vehicle.body.attributes[VehicleAttribute.Health];
        progress.Value = vehicle.body.currentAttributes[VehicleAttribute.Health];
    }

    private void OnDamage(VehicleBase vehicle)
    {
        progress.Value = vehicle.body.currentAttributes[VehicleAttribute.Health];
    }
}
