/*
 * A weapon that fires projectiles: each shot clones its projectile, with force and falling speed
 * set from the slider between their minimum and maximum. Where a shot sticks is replicated to the
 * other client (event 2), which attaches its copy of that shot at the same place.
 */
using System.Collections.Generic;
using UnityEngine;

public class Ranged : Weapon
{
    [Header("Ranged")]
    public Projectile projectile;
    public float minForce = 10;
    public float maxForce = 20;
    public float minFallingSpeed;
    public float maxFallingSpeed;

    /// <summary>
    /// Counts shots fired by this weapon; each shot takes the count before the increment as its id,
    /// so ids run 0, 1, 2 and so on.
    /// </summary>
    int shots;
    /// <summary>
    /// Shots not yet stuck, by id. An entry leaves when the shot attaches here or when the other
    /// client's event 2 names its id. The id in that event is looked up in this side's own map, so
    /// it finds the right shot only while both sides have numbered their shots alike.
    /// </summary>
    readonly Dictionary<int, Projectile> launched = new Dictionary<int, Projectile>();

    public override void Construct(VehicleBase vehicle, BodySlot slot = null)
    {
        base.Construct(vehicle, slot);
        if (projectile)
        {
            // The projectile under the weapon is only a template: it stays hidden, and every shot
            // is a clone of it.
            projectile.gameObject.SetActive(false);
        }
    }

    protected override void AttackRPC(bool replicated = false, object[] obj = null)
    {
        base.AttackRPC(replicated, obj);
        if (!projectile)
        {
            return;
        }
        Projectile shot = Utils.Instantiate(projectile, projectile.transform, true, true, true);
        // Detached from the weapon so the shot flies in world space and no longer moves with the
        // arm; its pose is then copied from the template.
        shot.transform.SetParent(null, true);
        shot.transform.position = projectile.transform.position;
        shot.transform.rotation = projectile.transform.rotation;
        shot.Init(this);
        // Lerp clamps the slider to 0..1, so with the default forces a slider of 0.5 gives 15, and
        // values past the ends give 10 or 20.
        shot.SetForce(Mathf.Lerp(minForce, maxForce, sliderValue));
        shot.SetFallingSpeed(Mathf.Lerp(minFallingSpeed, maxFallingSpeed, sliderValue));
        int id = shots++;
        launched[id] = shot;
        shot.Activate(this, replicated, id);
    }

    public void OnProjectileAttach(int id, string slotKey, string name, Vector3 position, Quaternion rotation)
    {
        if (needReplicate)
        {
            // The payload is this weapon's slot key, the shot id, the key of the hit part's slot,
            // the name of the object hit, and the position and rotation.
            PhotonNetwork.RaiseEvent(2, new object[] { slot.key, id, slotKey, name, position, rotation }, true, null);
        }
        launched.Remove(id);
    }

    protected override void OnEvent(byte eventcode, object content, int senderid)
    {
        object[] data = (object[])content;
        // Any other event, or an event 2 for another weapon's slot, goes to the base handling.
        if (eventcode != 2 || !slot || (string)data[0] != slot.key)
        {
            base.OnEvent(eventcode, content, senderid);
            return;
        }
        Projectile shot;
        // An unknown id or an already destroyed shot is ignored.
        if (!launched.TryGetValue((int)data[1], out shot) || !shot)
        {
            return;
        }
        launched.Remove((int)data[1]);
        Transform parent = null;
        // The part is looked up on the car this client sees as the enemy. The name may be the
        // part's own object or a direct child of it; if neither is found, or no slot key was sent,
        // the parent stays null.
        if (data[2] != null)
        {
            Additional part = MatchController.GetEnemyCar(vehicle.vPlayer).FindPart((string)data[2]);
            if (part)
            {
                parent = part.transform.name == (string)data[3] ? part.transform : part.transform.Find((string)data[3]);
            }
        }
        shot.AttachTo(parent, (Vector3)data[4], (Quaternion)data[5]);
    }
}
