/*
 * The bench's car: its body and the part for each slot key (heirarchy) are chosen in the bench's
 * scene instead of loaded from the bundles. It is built at start and drives with its wheels and
 * mechanism suspensions like a battle car.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AdminVehicle : VehicleBase
{
    public BodyBase bodyPrefab;
    public SerializableDictionary<string, Additional> heirarchy = new SerializableDictionary<string, Additional>();
    public float motorTorque = 10000;

    [NonSerialized] public List<WheelJoint2D> wheels = new List<WheelJoint2D>();

    public Action<float> OnMove;
    public Action OnStop;

    void Start()
    {
        Construct(null);
    }

    protected override void Construct()
    {
        ConstructBody(bodyPrefab);
    }

    protected override void OnConstructed()
    {
        if (!this) return;
        base.OnConstructed();
        SetKinematic();
    }

    /// <summary>
    /// Drives in a world x direction (-1, 0, 1) at the speed of its parts.
    /// </summary>
    public void MoveInDirection(int direction)
    {
        float speed;
        currentAttributes.TryGetValue(VehicleAttribute.MoveSpeed, out speed);
        if (exhaust) speed *= 1 + exhaust.acceleration;
        if (maxSpeedLimit >= 0) speed = Mathf.Min(speed, maxSpeedLimit);
        foreach (WheelJoint2D wheel in wheels)
        {
            wheel.useMotor = direction != 0;
            wheel.motor = new JointMotor2D { motorSpeed = direction * speed, maxMotorTorque = motorTorque };
        }
        if (direction == 0)
        {
            if (OnStop != null) OnStop();
        }
        else if (OnMove != null)
        {
            OnMove(this.direction == VehicleOrientation.Left ? -direction : direction);
        }
    }
}
