/*
 * Makes a projectile that Init readies with colliders off and Activate launches. Each frame it
 * moves along its local left axis at force speed, while its z angle turns toward 90 or -90
 * degrees, depending on direction, at fallingSpeed degrees per second. On entering a part of
 * another vehicle, the copy that is not replicated asks the weapon whether it hits, then applies
 * and reports the damage. Touching anything that is neither a part nor another projectile counts
 * as a miss. OnHit either embeds the projectile in the collider it hit and reports the attachment
 * to the Ranged weapon, or turns it into loose physics debris; in both cases it is destroyed
 * liveSpan seconds later.
 */
using UnityEngine;


public class Projectile : MonoBehaviour
{
    public float insertion = 0.3f;
    public float force;
    public float fallingSpeed;
    public float liveSpan = 5;
    public bool attachToHit = true;

    protected Weapon weapon;
    protected int id;

    protected bool replicated;
    protected bool launched;
    protected VehicleOrientation direction;

    public virtual void Init(Weapon weapon)
    {
        this.weapon = weapon;
        // Colliders stay off until Activate, so a loaded projectile hits nothing.
        SetColliders(false);
        gameObject.SetActive(true);

    }

    public virtual void Activate(Weapon weapon, bool replicated, int id)
    {
        this.id = id;
        this.weapon = weapon;
        this.replicated = replicated;
        direction = weapon.direction;
        if (direction == VehicleOrientation.Right)
        {
            transform.localScale = new Vector3(-1, 1, 1);
        }
        SetColliders(true);
        gameObject.SetActive(true);
        launched = true;
        // This fallback removes an unhit projectile 20 seconds past liveSpan, and OnHit cancels
        // it.
        Invoke("DestroyMe", 20 + liveSpan);
    }

    public void SetColliders(bool state)
    {
        foreach (Collider2D c in transform.GetComponentsInChildrenAll<Collider2D>(true))
        {
            c.enabled = state;
        }
    }

    private void DestroyMe()
    {
        Destroy(gameObject);
    }

    public virtual void SetForce(float force)
    {
        this.force = force;
    }

    public virtual void SetFallingSpeed(float speed)
    {
        fallingSpeed = speed;
    }

    protected virtual void Update()
    {
        if (launched)
        {
            var euler = transform.rotation.eulerAngles;
            if (direction == VehicleOrientation.Left)
            {
                // MoveTowardsAngle takes the shorter way around, and with fallingSpeed 0 the angle
                // never changes.
                euler.z = Mathf.MoveTowardsAngle(euler.z, 90, fallingSpeed * Time.deltaTime);
            }
            else
            {
                euler.z = Mathf.MoveTowardsAngle(euler.z, -90, fallingSpeed * Time.deltaTime);
            }
            transform.rotation = Quaternion.Euler(euler);
            transform.Translate(Vector3.left * force * Time.deltaTime, Space.Self);
        }

    }

    protected virtual void OnTriggerEnter2D(Collider2D other)
    {
        if (!launched) return;
        var part = other.transform.GetComponentInParentRecursively<Additional>();
        if (part)
        {
            // Immortal parts and parts of the firing vehicle are flown through, and a replicated
            // copy neither damages nor stops here.
            if (!part.immortal && part.vehicle != weapon.vehicle && !replicated)
            {
                if (weapon.CheckHit(part))
                {
                    var damage = weapon.GetDamage(this);
                    var crit = weapon.IsLastCrit();
                    // The value ApplyDamage returns, not the requested damage, is what gets
                    // reported.
                    damage = part.ApplyDamage(damage, other);

                    weapon.OnHit(transform.position, damage, crit, part.GetArmor() > 0, true);
                    OnHit(other, false, part);
                }
                else
                {
                    // A hit that CheckHit rejects is reported as zero damage and the projectile
                    // keeps flying.
                    weapon.OnHit(transform.position, 0, false, false, true);
                }

            }
        }
        else if (!other.transform.GetComponentInParentRecursively<Projectile>())
        {
            // Other projectiles are passed through, and any other collider counts as a miss.
            OnHit(other, true);
        }


    }

    protected virtual void OnHit(Collider2D other, bool missed = false, Additional part = null)
    {
        launched = false;
        if (missed && weapon)
        {
            weapon.OnMiss(null);
        }
        if (attachToHit)
        {
            // Colliders are removed so the embedded projectile cannot trigger again.
            transform.RemoveComponents<Collider2D>();

            // The projectile is pushed insertion units further along its flight axis before
            // parenting, so it sits inside the target.
            transform.Translate(Vector3.left * insertion, Space.Self);
            transform.SetParent(other.transform);

            if (!replicated && weapon)
            {
                // For a part, the slot key and collider name identify the new parent and the pose
                // is local to it; otherwise the world pose is sent with no parent information.
                if (part)
                {
                    (weapon as Ranged).OnProjectileAttach(id, part.slot ? part.slot.key : null, other.transform.name, transform.localPosition, transform.localRotation);
                }
                else
                {
                    (weapon as Ranged).OnProjectileAttach(id, null, null, transform.position, transform.rotation);
                }
            }

        }
        else
        {
            var colliders = transform.GetComponentsInChildrenAll<Collider2D>(true);
            foreach (Collider2D col in colliders)
            {
                // A projectile that does not attach becomes a solid Rigidbody2D on the debris
                // layer.
                col.isTrigger = false;
            }
            gameObject.AddComponent<Rigidbody2D>();
            gameObject.SetLayer(LayerMask.NameToLayer("Destroyed Details"));
        }



        // The 20 + liveSpan fallback is replaced by liveSpan counted from the hit.
        CancelInvoke("DestroyMe");
        Destroy(gameObject, liveSpan);

    }

    public virtual void AttachTo(Transform parent, Vector3 position, Quaternion rotation)
    {
        launched = false;
        // With no parent, position and rotation are taken as world values.
        if (parent)
        {
            transform.SetParent(parent);
            transform.localPosition = position;
            transform.localRotation = rotation;
        }
        else
        {
            transform.position = position;
            transform.rotation = rotation;
        }

    }
}
