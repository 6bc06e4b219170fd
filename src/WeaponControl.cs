/*
 * Drives one on-screen control bound by Init to a vehicle or an Additional. Slider changes larger
 * than threshold go to the vehicle first, else to a living Additional, and mark the press as
 * moved; releasing a press that did not move fires the Additional's Action. Update shows reload
 * progress and hides the control once its target is gone.
 */
using UnityEngine;
using UnityEngine.UI;

public class WeaponControl : MonoBehaviour
{
    public Slider slider;
    public Image icon, reload, background;
    public float threshold = 0.05f;

    bool moved, inited;
    Additional additional;
    VehicleBase vehicle;
    float lastValue;

    public void Init(VehicleBase vehicle, ControllerIcon icon)
    {
        inited = true;
        this.vehicle = vehicle;
        this.icon.sprite = icon.GetSprite();
    }

    public void Init(Additional additional)
    {
        inited = true;
        this.additional = additional;
        icon.sprite = additional.GetIcon().GetSprite();

        // With slider rotation disabled, the background is hidden and the slider's maxValue drops
        // to 0.
        if (!additional.sliderRotationEnabled)
        {
            background.gameObject.SetActive(false);
            slider.maxValue = 0f;
        }
    }

    public void Down()
    {
        moved = false;
    }

    public void Up()
    {
        if (!moved && additional && additional.isAlive)
        {
            additional.Action();
        }

        moved = false;
    }

    public void OnValue(float value)
    {
        // Compared with the last accepted value, not the previous call; e.g. threshold 0.05 and
        // last 0.5: 0.53 is ignored, while 0.56 is taken and becomes the new reference.
        if (Mathf.Abs(value - lastValue) > threshold)
        {
            lastValue = value;
            moved = true;

            if (vehicle)
            {
                vehicle.SetSliderValue(value);
            }
            else if (additional && additional.isAlive && additional.sliderRotationEnabled)
            {
                additional.SetSliderValue(value);
            }
        }
    }

    void Update()
    {
        if (!inited)
        {
            return;
        }

        if (vehicle)
        {
            PlayerVehicle pv = vehicle as PlayerVehicle;

            if (pv)
            {
                bool live = false;

                // For a player vehicle the control hides once no mechSuspension is alive,
                // including when the list is empty.
                if (pv.mechSuspensions.Count > 0)
                {
                    foreach (var s in pv.mechSuspensions)
                    {
                        if (s && s.isAlive)
                        {
                            live = true;
                        }
                    }
                }

                if (!live)
                {
                    gameObject.SetActive(false);
                }
            }
        }
        else if (additional && additional.isAlive)
        {
            reload.fillAmount = additional.GetReloadingTime();
        }
        else
        {
            // Reached when the Additional is missing or dead; the reload image is left full.
            gameObject.SetActive(false);
            reload.fillAmount = 1f;
        }
    }
}
