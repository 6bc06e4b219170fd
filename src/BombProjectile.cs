/*
 * Makes a projectile that explodes bombDelay seconds after it sticks into something or is placed
 * by AttachTo. When it explodes it frees and shows the effect object, plays the sound and, on the
 * copy that is not replicated, damages each distinct part within bombRadius once, reporting each
 * hit to the firing weapon. Activate adds the delay to liveSpan, so the base class destroy timers
 * leave room for the fuse.
 */
using System.Collections.Generic;
using UnityEngine;

public class BombProjectile : Projectile
{
     [Header("Bomb")]
     public AudioClip explosionSound;
     public float bombDamage;
     public float bombDelay;
     public float bombRadius;
     public GameObject fx;

    private GameObject fxInst;

    public override void Activate(Weapon weapon, bool replicated, int id)
    {
        // This runs before base.Activate, so the 20 + liveSpan fallback timer and the later
        // Destroy(gameObject, liveSpan) in the base OnHit both include the fuse time.
        liveSpan += bombDelay;
        base.Activate(weapon, replicated, id);
    }

    protected override void OnHit(Collider2D other, bool missed = false, Additional part = null)
    {
        base.OnHit(other, missed, part);
        Invoke("Explode", bombDelay);
    }

    public override void AttachTo(Transform parent, Vector3 position, Quaternion rotation)
    {
        base.AttachTo(parent, position, rotation);
        Invoke("Explode", bombDelay);
    }

    private void Explode()
    {

        if (fx)
        {
            fx.SetActive(true);
            // The effect is unparented so it outlives the bomb destroyed below, and is removed 5
            // seconds later.
            fx.transform.SetParent(null);
            Destroy(fx, 5);
        }

        if (explosionSound)
        {
            SoundManager.Play(explosionSound, 1, false);
        }

        // Replicated copies only show the effect and play the sound.
        if (!replicated)
        {
            // A zero direction makes the cast an overlap test of every collider within bombRadius.
            var results = Physics2D.CircleCastAll(transform.position, bombRadius, Vector2.zero);
            // One part can own several colliders, and this list stops it from being damaged twice.
            List<Additional> damaged = new List<Additional>();
            for (int j = 0; j < results.Length; j++)
            {
                var part = results[j].collider.GetComponentInParentRecursively<Additional>();
                if (part && !part.immortal && part.vehicle != weapon.vehicle && !damaged.Contains(part))
                {
                    var damage = part.ApplyDamage(bombDamage, results[j].collider);
                    weapon.OnHit(part.transform.position, damage, false, part.GetArmor() > 0, false);
                    damaged.Add(part);
                }
            }
        }


        Destroy(gameObject);
    }
}
