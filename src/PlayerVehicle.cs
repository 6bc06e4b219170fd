/*
 * A car in battle, owned by a Photon player (none for the bot and the dummy). Built from the bundles
 * like the previews; its wheels' motors drive it forward or backward at the speed of its parts,
 * limited while held by a harpoon and raised by an exhaust's boost.
 */
using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

public class PlayerVehicle : VehicleBase
{
    public PhotonPlayer player;
    public float motorTorque = 10000;

    [NonSerialized] public Driver driver;
    [NonSerialized] public List<WheelJoint2D> wheels = new List<WheelJoint2D>();
    [NonSerialized] public float motorSpeed;
    [NonSerialized] public int currentMovingDirection;

    public Action<float> OnMove;
    public Action OnStop;

    /// <summary>
    /// The world x direction the car faces: -1 facing left, 1 facing right.
    /// </summary>
    public int Forward { get { return direction == VehicleOrientation.Left ? -1 : 1; } }
    public int Backward { get { return -Forward; } }
    public bool IsMovingBackward { get { return currentMovingDirection != 0 && currentMovingDirection == Backward; } }
    public Vector3 ForwardPoint { get { return body && body.forwardPoint ? body.forwardPoint.position : transform.position; } }

    protected override void ConstructBody(BodyBase bodyObject)
    {
        wheels.Clear();
        mechSuspensions.Clear();
        base.ConstructBody(bodyObject);
    }

    protected override void OnConstructed()
    {
        if (!this) return;
        base.OnConstructed();
        if (body)
        {
            SetKinematic();
        }
    }

    /// <summary>
    /// Drives in a world x direction (Forward, Backward or 0 to stop).
    /// </summary>
    public void MoveInDirection(int direction)
    {
        currentMovingDirection = direction;
        ApplyMotor();
        if (direction == 0)
        {
            if (OnStop != null) OnStop();
        }
        else if (OnMove != null)
        {
            OnMove(this.direction == VehicleOrientation.Left ? -direction : direction);
        }
    }

    /// <summary>
    /// The speed of the parts, the reverse multiplier backward, the boost while an exhaust runs, then the limit.
    /// </summary>
    float Speed()
    {
        float speed;
        currentAttributes.TryGetValue(VehicleAttribute.MoveSpeed, out speed);
        if (IsMovingBackward)
        {
            float reverse;
            if (currentAttributes.TryGetValue(VehicleAttribute.ReverseSpeedMultiplier, out reverse))
            {
                speed *= reverse;
            }
        }
        if (exhaust)
        {
            speed *= 1 + exhaust.acceleration;
        }
        if (maxSpeedLimit >= 0)
        {
            speed = Mathf.Min(speed, maxSpeedLimit);
        }
        return speed;
    }

    void ApplyMotor()
    {
        motorSpeed = currentMovingDirection == 0 || !isAlive ? 0 : Speed();
        foreach (WheelJoint2D wheel in wheels)
        {
            if (!wheel) continue;
            wheel.useMotor = currentMovingDirection != 0;
            wheel.motor = new JointMotor2D { motorSpeed = currentMovingDirection * motorSpeed, maxMotorTorque = motorTorque };
        }
    }

    public override void LimitMaxSpeed(float limit = -1)
    {
        base.LimitMaxSpeed(limit);
        ApplyMotor();
    }

    public override void AddMod(ExhaustBase mod)
    {
        base.AddMod(mod);
        ApplyMotor();
    }

    public override void RemoveMod(ExhaustBase mod)
    {
        base.RemoveMod(mod);
        ApplyMotor();
    }

    public override void Death()
    {
        MoveInDirection(0);
        base.Death();
    }
}
