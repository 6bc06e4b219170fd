/*
 * Drives a legged suspension by scrubbing its Idle animation to a slider value and moving each
 * wheel joint's anchor onto its animated slot. The slider is clamped to 0.99, and the shown frame
 * eases toward it at speed per second. Local and admin vehicles register the suspension outside
 * preview.
 */
using UnityEngine;

public class MechSuspension : SuspensionBase
{
    [Header("MechSuspension")]
    public Animator animator;
    public float speed;

    private int idleAnimHash = Animator.StringToHash("Idle");
    private int idleLayerIndex;
    private float currentLerpTime;

    public override void Construct(VehicleBase vehicle, BodySlot slot = null)
    {
        base.Construct(vehicle, slot);
        idleLayerIndex = animator.GetLayerIndex("Base Layer");

        if (!vehicle.vPreview)
        {
            if (isLocal)
            {
                vehicle.vPlayer.mechSuspensions.Add(this);
            }
            else if (vehicle.vAdmin)
            {
                vehicle.vAdmin.mechSuspensions.Add(this);
            }
        }
    }

    public override void SetSliderValue(float value)
    {
        base.SetSliderValue(Mathf.Clamp(value, 0f, 0.99f));
    }

    protected override void Update()
    {
        base.Update();
        if (CanUpdate())
        {
            if (currentLerpTime != sliderValue && animator)
            {
                currentLerpTime = Mathf.MoveTowards(currentLerpTime, sliderValue, speed * Time.deltaTime);
                animator.Play(idleAnimHash, idleLayerIndex, currentLerpTime);
            }

            foreach (BodySlot slot in this.slots)
            {
                if (slot.type == BodySlot.Type.Wheel)
                {
                    // This uses the inherited wheel field, which ends up holding the last wheel
                    // slot's part. The anchor is the slot's position in vehicle space, so wheels
                    // follow the animated legs.
                    wheel = (WheelBase)slot.additional;
                    if (wheel)
                    {
                        Vector2 anchor = vehicle.transform.InverseTransformPoint(slot.transform.position);
                        wheel.joint.anchor = anchor;
                    }
                }
            }
        }
    }
}
