/*
 * Keeps a small health bar for one Additional. Init sets range, direction and value and subscribes
 * to its damage and death events, and LateUpdate pins the bar upright at the part's position plus
 * its offset. LateUpdate reads the additional field, so it must be set first.
 */
using UnityEngine;

public class MiniHealthBar : MonoBehaviour {
    public ProgressBar progressBar;
    public bool fitDirection;
    public Additional additional;

    public bool keepWorldRotation = true;
    public bool locationAsOffset = true;

    public void Init (Additional additional)
    {
        this.additional = additional;
        if (fitDirection)
        {
            // The bar runs left-to-right only for parts of the first vehicle in the match list.
            progressBar.Direction = additional.vehicle == MatchController.self.vehicles[0] ? 
                ProgressBar.ProgressBarDirection.LeftToRight : ProgressBar.ProgressBarDirection.RightToLeft;
        }
        progressBar.SetValues(0, additional.attributes.GetValue(VehicleAttribute.Health), additional.currentAttributes.GetValue(VehicleAttribute.Health));
        progressBar.DelayedRecount(0.5f);
        additional.OnDamage += OnDamage;
        additional.OnDeath += OnDeath;
    }

    void OnDamage(Additional additional)
    {
        progressBar.Value = additional.currentAttributes.GetValue(VehicleAttribute.Health);
    }

    void OnDeath(Additional additional)
    {
        gameObject.SetActive(false);
    }

    private void LateUpdate()
    {
        // This runs in LateUpdate so it overrides rotation and position after this frame's Update
        // movement.
        if (keepWorldRotation) transform.rotation = Quaternion.identity;
        if (locationAsOffset)
        {
            transform.position = additional.transform.position + additional.healthHolderOffset;
        }
    }
}
