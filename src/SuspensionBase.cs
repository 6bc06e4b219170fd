/*
 * A suspension part: it carries a wheel in its slot and sits forward, backward or anywhere.
 */
using UnityEngine;

public class SuspensionBase : Additional
{
    [Header("Suspension")]
    public PositionType position;

    [HideInInspector]
    public WheelBase wheel;
}
