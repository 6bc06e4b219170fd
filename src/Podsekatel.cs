/*
 * Plays a strike animation on use, then for half a second damages and knocks back the first enemy
 * part that enters its trigger. Use raises event 0 so other clients play only the animation.
 * Misses, crits and damage are decided on the local or bot side through CheckHit and GetDamage.
 */
using System.Collections.Generic;
using UnityEngine;

public class Podsekatel : ExtraBase
{
    [Header("Podsekatel")]
    public float damage;
    public float missChance;
    public float critChance = 20f;
    [Range(1f, 10f)]
    public float critMultiplier = 1.5f;

    protected bool lastCrit;
    private bool used;
    public Animator animator;
    public Vector3 force;
    public Transform collisionPoint;

    public override void SetSortingOrders()
    {
        if (vehicle)
        {
            SpriteRenderer[] rens = GetRenderers();
            foreach (SpriteRenderer item in rens)
            {
                // Each renderer's sorting order rises by 10, but only when the part belongs to a
                // vehicle.
                item.sortingOrder += 10;
            }
        }
    }

    protected override void OnEvent(byte eventcode, object content, int senderid)
    {
        object[] data = (object[])content;
        if ((string)data[0] == slot.key)
        {
            switch (eventcode)
            {
                case 0: UserRPC(); break;
                default:
                    base.OnEvent(eventcode, content, senderid);
                    break;
            }
        }
    }

    public virtual bool CheckHit(Additional additional)
    {
        if (missChance > 0f && Utils.Chance(missChance))
        {
            return false;
        }

        float evasion = 0f;
        additional.currentAttributes.TryGetValue(VehicleAttribute.Evasion, out evasion);

        if (evasion != 0f && Utils.Chance(evasion))
        {
            return false;
        }

        return true;
    }
    public virtual float GetDamage(Projectile projectile = null)
    {
        lastCrit = false;
        float damage = this.damage;

        if (critChance > 0f && Utils.Chance(critChance))
        {
            lastCrit = true;
            damage *= critMultiplier;
        }

        return damage;
    }

    public virtual bool IsLastCrit()
    {
        return lastCrit;
    }

    public override void Use()
    {
        base.Use();
        if (isLocal && needReplicate)
        {
            PhotonNetwork.RaiseEvent(0, new object[] { slot.key }, true, null);
        }
        UserRPC();
        used = true;

        // used opens a 0.5-second window for OnEnterTrigger.
        Invoke("UnUse", 0.5f);
    }

    private void UnUse()
    {
        used = false;
    }

    public void UserRPC()
    {
        if (animator)
        {
            animator.SetTrigger("shot");
        }
    }

    public override void OnEnterTrigger(Collider2D other)
    {
        if (isLocal || isControlledByBot)
        {
            if (used)
            {
                Additional additional = other.transform.GetComponentInParentRecursively<Additional>(false);
                // Clearing used on a hit limits each use to one hit. A failed CheckHit leaves the
                // window open for another collider.
                if (additional && CheckHit(additional))
                {
                    // Example: damage 30 with a crit at multiplier 1.5 gives 45.
                    var damage = GetDamage();
                    used = false;
                    // The impulse uses the force vector as given, in world axes, and is applied to
                    // the target vehicle at collisionPoint. The damage number appears at that
                    // point too.
                    additional.vehicle.rigidbody2D.AddForceAtPosition(force, collisionPoint.position, ForceMode2D.Impulse);
                    additional.ApplyDamage(damage, other);
                    MakeFlyDamage(collisionPoint.position, damage, IsLastCrit(), additional.GetArmor() > 0);
                }
            }
        }
    }

    public override Dictionary<string, string> GetListOfParams()
    {
        var res = base.GetListOfParams();
        res.Add("damage", damage.ToString());
        res.Add("missChance", missChance.ToString());
        if (critChance > 0f)
        {
            res.Add("critChance", critChance.ToString());
            res.Add("critMultiplier", critMultiplier.ToString());
        }

        return res;
    }
}
