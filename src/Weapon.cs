/*
 * A part that attacks. Use starts the attack (its animation, or its rotatable swung towards
 * maxAngle) and replicates the shot to the other client; the reload comes from AttackSpeed. A hit
 * is missed by the weapon's miss chance or the target's evasion, deals damage between damage and
 * maxDamage, critical by critChance, and shows its number.
 */
using System.Collections.Generic;
using UnityEngine;

public class Weapon : Additional
{
    [Header("Weapon")]
    public bool attachableToMechanisms;
    public float damage;
    public float maxDamage;
    public float missChance;
    public float critChance;
    public float critMultiplier = 1.5f;
    public Animator animator;
    public float animationTime = 1;
    public Transform rotatable;
    public float minAngle;
    public float maxAngle;
    public float rotationRate = 180;

    [HideInInspector]
    public float currentAngle;
    protected bool lastCrit;

    public virtual float AttackTime()
    {
        float attackSpeed;
        currentAttributes.TryGetValue(VehicleAttribute.AttackSpeed, out attackSpeed);
        return attackSpeed;
    }

    public override void Use()
    {
        base.Use();
        AttackRPC();
        if (needReplicate)
        {
            PhotonNetwork.RaiseEvent(0, new object[] { slot.key }, true, null);
        }
    }

    protected override void OnEvent(byte eventcode, object content, int senderid)
    {
        object[] data = (object[])content;
        if (eventcode == 0 && slot && (string)data[0] == slot.key)
        {
            AttackRPC(true, data);
            return;
        }
        base.OnEvent(eventcode, content, senderid);
    }

    protected virtual void AttackRPC(bool replicated = false, object[] obj = null)
    {
        if (animator)
        {
            animator.SetTrigger("Shot");
        }
        else if (rotatable)
        {
            currentAngle = maxAngle;
            rotatable.localRotation = Quaternion.Euler(0, 0, currentAngle);
        }
    }

    /// <summary>
    /// Aims the rotatable from the slider: minAngle at 0, maxAngle at 1.
    /// </summary>
    protected override void Update()
    {
        base.Update();
        if (CanUpdate() && sliderRotationEnabled && rotatable)
        {
            currentAngle = Mathf.MoveTowards(currentAngle, Mathf.Lerp(minAngle, maxAngle, sliderValue), rotationRate * Time.deltaTime);
            rotatable.localRotation = Quaternion.Euler(0, 0, currentAngle);
        }
    }

    public virtual bool CheckHit(Additional additional)
    {
        if (missChance > 0 && Utils.Chance(missChance))
        {
            return false;
        }
        float evasion;
        additional.currentAttributes.TryGetValue(VehicleAttribute.Evasion, out evasion);
        return !(evasion > 0 && Utils.Chance(evasion));
    }

    public virtual float GetDamage(Projectile projectile = null)
    {
        lastCrit = false;
        float result = maxDamage > damage ? Random.Range(damage, maxDamage) : damage;
        if (critChance > 0 && Utils.Chance(critChance))
        {
            lastCrit = true;
            result *= critMultiplier;
        }
        return result;
    }

    public virtual bool IsLastCrit()
    {
        return lastCrit;
    }

    /// <summary>
    /// Shows the damage dealt at the hit point (replicated to the other client).
    /// </summary>
    public virtual void OnHit(Vector3 position, float damage, bool isCrit, bool hasArmor, bool direct)
    {
        MakeFlyDamage(position, damage, isCrit, hasArmor && direct);
    }

    /// <summary>
    /// The part's stats with its damage and, when it can, its critical hits.
    /// </summary>
    public override Dictionary<string, string> GetListOfParams()
    {
        Dictionary<string, string> res = base.GetListOfParams();
        res.Add("damage", maxDamage > damage ? damage + "-" + maxDamage : damage.ToString());
        if (critChance > 0)
        {
            res.Add("critChance", critChance.ToString());
            res.Add("critMultiplier", critMultiplier.ToString());
        }
        return res;
    }

    /// <summary>
    /// Shows a miss at the weapon.
    /// </summary>
    public virtual void OnMiss(object target)
    {
        MakeFlyDamage(transform.position, 0, false, false);
    }
}
