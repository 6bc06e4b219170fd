/*
 * Moves a harpoon head out from its weapon, sticks it into what it hits and keeps a chain back to
 * the weapon. Garpun calls Init on each clone, Activate when firing and AttachTo once the hit is
 * settled, while the trigger handler reports hits to Garpun. After attaching, the object destroys
 * itself holdTime + 1 seconds later. It drops its chain early if the part it holds dies.
 */
using UnityEngine;

public class GarpunProjectile : MonoBehaviour
{
    public float force;
    public float fallingSpeed;
    public float insertion = 0.3f;

    public Transform chainstart;
    public Chain chain;

    protected Garpun weapon;
    protected bool replicated;
    protected bool launched;
    protected VehicleOrientation direction;
    private Additional attachedPart;
    private bool attached;

    public void Init(Garpun weapon)
    {
        // Colliders stay off while the clone waits on the weapon, so it can't hit anything.
        SetColliders(false);
        this.weapon = weapon;
        chain.Init(chainstart, weapon.chainstart);
    }

    public virtual void Activate(bool replicated)
    {
        // Unparenting makes it travel in world space, independent of the vehicle.
        transform.parent = null;
        SetColliders(true);

        this.replicated = replicated;
        direction = weapon.direction;
        if (direction == VehicleOrientation.Right) {
            transform.localScale = new Vector3(-1f, 1f, 1f);
        }
        launched = true;
    }

    public void SetColliders(bool state)
    {
        foreach (Collider2D item in transform.GetComponentsInChildrenAll<Collider2D>(true))
        {
            item.enabled = state;
        }
    }

    protected virtual void Update()
    {
        if (launched)
        {
            Vector3 deg = transform.rotation.eulerAngles;
            // In flight the head turns toward 90 or -90 degrees at fallingSpeed degrees per
            // second. It also moves force units per second along its local left.
            if (direction == VehicleOrientation.Left)
            {
                deg.z = Mathf.MoveTowardsAngle(deg.z, 90f, fallingSpeed * Time.deltaTime);
            }
            else
            {
                deg.z = Mathf.MoveTowardsAngle(deg.z, -90f, fallingSpeed * Time.deltaTime);
            }
            transform.rotation = Quaternion.Euler(deg);
            transform.Translate(Vector3.left * force * Time.deltaTime, Space.Self);
        }
        else if (attached)
        {
            if (!attachedPart || !attachedPart.isAlive)
            {
                attached = false;
                DetachChain();
                Invoke("DestroyMe", weapon.holdTime + 1f);
            }
        }
    }

    protected virtual void OnTriggerEnter2D(Collider2D other)
    {
        if (launched)
        {
            Additional additional = other.GetComponentInParentRecursively<Additional>(true);
            if (additional)
            {
                // Parts of the firing vehicle are ignored, and a failed CheckHit lets the head fly
                // on.
                if (additional.vehicle != weapon.vehicle && weapon.CheckHit(additional))
                {
                    // Removing colliders makes one shot register one hit. The head is pushed
                    // insertion units further in and parented to the struck collider. Only the
                    // non-replicated copy reports the hit, giving its pose relative to that
                    // collider and the collider's name so other clients can find the same child.
                    transform.RemoveComponents<Collider2D>();
                    transform.Translate(Vector3.left * insertion, Space.Self);
                    transform.SetParent(other.transform);
                    if (!replicated)
                    {
                        weapon.OnHit(additional.slot ? additional.slot.key : null, other.transform.name, transform.localPosition, transform.localRotation);
                    }
                    launched = false;
                }
            }
            else if (!other.transform.GetComponentInParentRecursively<Projectile>(true))
            {
                transform.RemoveComponents<Collider2D>();
                transform.Translate(Vector3.left * insertion, Space.Self);
                weapon.OnHit(null, null, transform.position, transform.rotation);
                launched = false;
            }
        }
    }

    public virtual void AttachTo(Transform parent, Vector3 position, Quaternion rotation, Additional part)
    {
        launched = false;
        if (part)
        {
            attachedPart = part;
            attached = true;
        }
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
            DetachChain();
        }
        // This timer starts for every attach, including non-part hits.
        Invoke("DestroyMe", weapon.holdTime + 1f);
    }

    public void DetachChain()
    {
        chain.Disconnect();
    }

    private void DestroyMe()
    {
        Destroy(gameObject);
    }
}
