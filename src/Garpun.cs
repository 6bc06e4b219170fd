/*
 * Fires a harpoon that sticks into an enemy part and tethers the two vehicles for holdTime
 * seconds. Each shot passes a prepared GarpunProjectile clone to launched and schedules the next
 * clone after the AttackSpeed attribute. The projectile checks hits through CheckHit and reports
 * them through OnHit. The owning side applies damage and raises event 2 so every copy runs
 * AttachRPC, which turns on a max-distance joint from a kinematic holder that follows this
 * vehicle. Update releases the tether, and while it holds, periodic damage hits the part whenever
 * the vehicle reverses.
 */
using UnityEngine;
using System.Collections.Generic;

public class Garpun : ExtraBase
{
    [Header("Garpun")]
    public float damage;
    public float periodicalDamage;
    public float damagePeriod;
    public float missChance;
    public float critChance = 20f;
    [Range(1f, 10f)]
    public float critMultiplier = 1.5f;

    public Animator animator;
    public GarpunProjectile projectile;
    public Transform chainstart;
    public float holdTime;

    private DistanceJoint2D dj2d;
    private Additional attachedPart;
    private GarpunProjectile prepared;
    private GarpunProjectile launched;
    private float attachTime;
    protected bool lastCrit;
    private bool replicatedShot;
    private object[] attachParams;
    private Rigidbody2D holder;

    public override void Construct(VehicleBase vehicle, BodySlot slot = null)
    {
        base.Construct(vehicle, slot);

        // The template stays hidden, and only its clones fly.
        projectile.gameObject.SetActive(false);
        PrepareProjectile();

        if (!vehicle.vPreview)
        {
            // The holder is a separate kinematic body that is moved onto this vehicle every frame.
            // With maxDistanceOnly, its joint acts as a rope that limits how far apart the cars
            // get without pushing them apart. It stays disabled until a hit attaches it.
            GameObject go = new GameObject();
            holder = go.AddComponent<Rigidbody2D>();
            holder.isKinematic = true;
            dj2d = holder.gameObject.AddComponent<DistanceJoint2D>();
            dj2d.maxDistanceOnly = true;
            dj2d.autoConfigureDistance = false;
            dj2d.enabled = false;
            dj2d.enableCollision = true;

            // Only a local or bot-controlled weapon runs the damage tick, once every damagePeriod
            // seconds.
            if (isControlledByBot || isLocal)
            {
                InvokeRepeating("PeriodicDamage", 0f, damagePeriod);
            }
        }
    }

    private void PeriodicDamage()
    {
        // Damage lands only while the joint is enabled on a live part and the owning vehicle moves
        // backward.
        if (vehicle.vPlayer.IsMovingBackward && dj2d && dj2d.enabled && attachedPart && attachedPart.isAlive)
        {
            attachedPart.ApplyDamage(periodicalDamage);
            MakeFlyDamage(attachedPart.transform.position, periodicalDamage, false, attachedPart.GetArmor() > 0f);
        }
    }

    protected override void OnEvent(byte eventcode, object content, int senderid)
    {
        // data[0] is the slot key, and events for other slots are ignored. Event 2 carries the
        // slot key, child name, local position and rotation in the order OnHit sends them.
        object[] data = (object[])content;
        if ((string)data[0] == slot.key)
        {
            switch (eventcode)
            {
                case 0: Shot(true); break;
                case 2: AttachRPC((string)data[1], (string)data[2], (Vector3)data[3], (Quaternion)data[4]); break;
                default:
                    base.OnEvent(eventcode, content, senderid);
                    break;
            }
        }
    }

    public virtual void PrepareProjectile()
    {
        prepared = Utils.Instantiate(projectile, projectile.transform, true, true, true);
        prepared.transform.parent = projectile.transform.parent;
        prepared.gameObject.SetActive(true);
        prepared.Init(this);
    }

    public override void Use()
    {
        base.Use();

        if (needReplicate)
        {
            // Other clients replay the shot through event 0, with replicated set.
            PhotonNetwork.RaiseEvent(0, new object[] { slot.key }, true, null);
        }

        Shot();
    }

    private void Shot(bool replicated = false)
    {
        // This branch covers firing before the scheduled reload finished. The pending
        // PrepareProjectile is cancelled and a clone is made at once, so a shot always has a
        // projectile.
        if (!prepared)
        {
            CancelInvoke("PrepareProjectile");
            PrepareProjectile();
        }

        if (animator)
        {
            animator.SetBool("shoot", true);
        }
        // Clearing prepared tells the next shot that no clone is waiting.
        launched = prepared;
        prepared = null;
        launched.Activate(replicated);
        Invoke("PrepareProjectile", currentAttributes[VehicleAttribute.AttackSpeed]);
    }

    protected override void Update()
    {
        base.Update();

        if (isAlive && CanUpdate())
        {
            if (replicatedShot)
            {
                replicatedShot = false;
                Shot(true);
            }
            if (attachParams != null)
            {
                AttachRPC((string)attachParams[1], (string)attachParams[2], (Vector3)attachParams[3], (Quaternion)attachParams[4]);
                attachParams = null;
            }

            holder.transform.position = vehicle.transform.position;
            if (animator)
            {
                // The idle clip is scrubbed to the slider value instead of being played. Clamping
                // below 1 keeps the normalized time inside the clip.
                animator.Play("idle", -1, Mathf.Clamp(sliderValue, 0f, 0.999f));
            }

            if (dj2d)
            {
                // && binds tighter than ||. A dead attached part therefore releases the tether
                // even if the joint is already disabled, while an expired hold releases only an
                // enabled joint. Releasing restores the speed limit and drops the chain.
                if (dj2d.enabled && attachTime + holdTime < time
                    || attachedPart && !attachedPart.isAlive)
                {
                    dj2d.enabled = false;
                    vehicle.LimitMaxSpeed();

                    if (launched)
                    {
                        launched.DetachChain();
                        attachedPart = null;
                    }
                }
                else
                {
                    // The rope only shortens. Its distance becomes the smaller of its current
                    // value and the current gap, but never less than 6. Example: a joint at 10
                    // with cars 8 apart becomes 8; at 12 apart it stays 8; at 4 apart it becomes
                    // 6.
                    dj2d.distance = Mathf.Min(dj2d.distance, Mathf.Max(6f, Vector3.Distance(vehicle.transform.position, MatchController.GetEnemyCar(vehicle.vPlayer).transform.position)));
                }
            }
        }
    }

    public virtual bool CheckHit(Additional additional)
    {
        // Miss chance is rolled first, then the target's Evasion attribute, which counts as 0 when
        // absent.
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
        // lastCrit is reset on every call, so IsLastCrit reflects the latest roll. Example: damage
        // 40 with a crit at multiplier 1.5 returns 60.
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

    public void OnHit(string slotKey, string name, Vector3 position, Quaternion rotation)
    {
        // Only the owning side damages the enemy part and informs other clients, while every copy
        // attaches the projectile. The floating number shows the amount ApplyDamage returned.
        if (isLocal)
        {
            if (!string.IsNullOrEmpty(slotKey))
            {
                PlayerVehicle enemy = MatchController.GetEnemyCar(vehicle.vPlayer);
                Additional additional = enemy.FindPart(slotKey);
                if (additional)
                {
                    float applied = additional.ApplyDamage(GetDamage());
                    MakeFlyDamage(position, applied, IsLastCrit(), additional.GetArmor() > 0f);
                }
            }
            if (needReplicate)
            {
                PhotonNetwork.RaiseEvent(2, new object[] { slot.key, slotKey, name, position, rotation }, true, null);
            }
        }

        AttachRPC(slotKey, name, position, rotation);
    }

    public void AttachRPC(string slotKey, string name, Vector3 position, Quaternion rotation)
    {
        if (animator)
        {
            animator.SetBool("shoot", false);
        }
        if (!launched)
        {
            return;
        }
        // An empty name means the harpoon hit something other than a part. It stays at that world
        // pose with its chain dropped.
        if (string.IsNullOrEmpty(name))
        {
            launched.AttachTo(null, position, rotation, null);
        }
        else
        {
            PlayerVehicle enemy = MatchController.GetEnemyCar(vehicle.vPlayer);
            Additional additional = enemy.FindPart(slotKey);
            if (additional)
            {
                Transform trans = additional.transform;
                // The struck collider is either the part's own transform or a child found by name.
                if (additional.transform.name != name)
                {
                    trans = additional.transform.Find(name);
                }
                if (trans)
                {
                    launched.AttachTo(trans, position, rotation, additional);
                    // A destroyed weapon still pins its projectile but does not tether the cars.
                    if (isAlive)
                    {
                        SetDistanceJoint();
                        attachedPart = additional;
                    }
                }
                else
                {
                    // If the child or part can't be found, the projectile stays where it is and is
                    // handled like a non-part hit.
                    launched.AttachTo(null, launched.transform.position, launched.transform.rotation, null);
                }
            }
            else
            {
                launched.AttachTo(null, launched.transform.position, launched.transform.rotation, null);
            }
        }
    }

    public void SetDistanceJoint()
    {
        PlayerVehicle enemy = MatchController.GetEnemyCar(vehicle.vPlayer);
        // attachTime starts the holdTime countdown that Update checks. The enemy end is anchored
        // at its ForwardPoint in the enemy's local space, starting at the current gap. While
        // tethered, this vehicle's top speed is capped at the enemy's motor speed.
        attachTime = time;
        dj2d.connectedBody = enemy.rigidbody2D;
        dj2d.connectedAnchor = enemy.transform.InverseTransformPoint(enemy.ForwardPoint);
        dj2d.distance = Vector3.Distance(vehicle.transform.position, enemy.transform.position);
        dj2d.enabled = true;
        vehicle.LimitMaxSpeed(enemy.motorSpeed);
    }

    public override void DestroyedRPC()
    {
        // Releases the tether and restores speed before the base destruction runs.
        dj2d.enabled = false;
        vehicle.LimitMaxSpeed();
        if (launched)
        {
            launched.DetachChain();
        }
        base.DestroyedRPC();
    }

    public override Dictionary<string, string> GetListOfParams()
    {
        Dictionary<string, string> res = base.GetListOfParams();
        res.Add("damage", damage.ToString());
        res.Add("period_damage", periodicalDamage.ToString());
        res.Add("missChance", missChance.ToString());
        if (critChance > 0f)
        {
            res.Add("critChance", critChance.ToString());
            res.Add("critMultiplier", critMultiplier.ToString());
        }

        return res;
    }
}
