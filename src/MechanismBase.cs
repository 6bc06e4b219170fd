/*
 * A controllable arm that carries weapons in its slots. The mechanism control sets its next state
 * (stretch 0..1 and angle); each frame the arm turns and stretches towards it, and Action fires
 * the weapons it carries.
 */
using UnityEngine;

public class MechanismBase : Additional
{
    [Header("Mechanism")]
    public bool isPlatform;
    public bool isControllable = true;
    public Transform rotatable;
    public Transform extendable;
    public float minLength;
    public float maxLength = 1;
    public float minAngle = -180;
    public float maxAngle = 180;
    public float speed = 180;

    float targetLength, targetAngle, currentLength, currentAngle;

    public void SetNextMechState(float length, float angle)
    {
        targetLength = Mathf.Lerp(minLength, maxLength, Mathf.Clamp01(length));
        targetAngle = Mathf.Clamp(angle, minAngle, maxAngle);
    }

    protected override void Update()
    {
        base.Update();
        if (!CanUpdate() || !isAlive)
        {
            return;
        }
        currentAngle = Mathf.MoveTowardsAngle(currentAngle, targetAngle, speed * Time.deltaTime);
        currentLength = Mathf.MoveTowards(currentLength, targetLength, speed / 90f * Time.deltaTime);
        if (rotatable)
        {
            rotatable.localRotation = Quaternion.Euler(0, 0, currentAngle);
        }
        if (extendable)
        {
            extendable.localPosition = new Vector3(-currentLength, extendable.localPosition.y, extendable.localPosition.z);
        }
    }

    /// <summary>
    /// Fires every weapon alive in its slots.
    /// </summary>
    public override void Action()
    {
        if (!isAlive)
        {
            return;
        }
        foreach (BodySlot slot in slots)
        {
            Weapon weapon = slot.additional as Weapon;
            if (weapon && weapon.isAlive)
            {
                weapon.Action();
            }
        }
    }
}
