/*
 * A suspension part: it carries a wheel in its slot and sits forward, backward or anywhere. In battle
 * the wheel is joined to the car where its slot is, and drives with the car's other wheels.
 */
using UnityEngine;

public class SuspensionBase : Additional
{
    [Header("Suspension")]
    public PositionType position;

    [HideInInspector]
    public WheelBase wheel;

    public override void OnChildrenLoaded(BodySlot childSlot)
    {
        WheelBase child = childSlot ? childSlot.additional as WheelBase : null;
        if (child && !vehicle.vPreview)
        {
            wheel = child;
            wheel.JoinTo(vehicle.transform.InverseTransformPoint(childSlot.transform.position));
        }
        base.OnChildrenLoaded(childSlot);
    }
}
