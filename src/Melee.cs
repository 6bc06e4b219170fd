/*
 * Makes a weapon that deals damage by contact. An attack either fires the animator's "Shot"
 * trigger or, with no animator, swings the rotatable transform out to maxAngle and back to
 * minAngle. canDamage is the damage window: an attack opens it, and the first damaging trigger or
 * collision closes it, as does the end of the swing, which reports a miss if nothing was hit.
 * Contacts count only on the local or bot-controlled copy. With damageByVelocity, damage follows
 * the horizontal speed of velocityPart, measured each physics step. Weapons that are always
 * damageable or not controllable reopen the window one second after each hit.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;


public class Melee : Weapon
{
    [Header("Melee Weapon")]
    public float length = 1;

    /// <summary>
    /// This is 1 while swinging out, -1 while returning and 0 at rest, and is used only without an
    /// animator.
    /// </summary>
    protected float animationDirection;
    private int idleHash = Animator.StringToHash("Idle");
    public bool attachRotatableToHorizontalDetails;
    public bool alwaysDamageable;
    public bool damageByVelocity;
    public float currentVelocity;
    public float minVelocityToDamage;
    public float maxVelocityToDamage;
    public Transform velocityPart;
    private Vector3 lastPosition;

    protected bool canDamage;
    /// <summary>
    /// The animator state hash from the previous frame, so the return to Idle is caught only once.
    /// </summary>
    private int prevHash = 0;

    public override void Construct(VehicleBase vehicle, BodySlot slot = null)
    {
        // Starting from Idle means the weapon's first Idle frame is not taken as the end of an
        // attack.
        prevHash = idleHash;

        if (damageByVelocity && !velocityPart)
        {
            // With no part assigned, velocity is measured on the weapon itself.
            velocityPart = transform;
        }

        if (attachRotatableToHorizontalDetails && slot && rotatable && horizontalDetails.Length > 0)
        {
            // The rotatable moves onto the first horizontal detail only for a body slot that
            // rotates horizontally.
            var rotateHorizontal = slot.owner is BodyBase && slot.rotateHorizontal;
            if (rotateHorizontal)
            {
                rotatable.SetParent(horizontalDetails[0].transform);
                rotatable.localPosition = Vector3.zero;
            }
        }

        // Weapons that are not controlled start with the window open and need no attack to deal
        // damage.
        if (alwaysDamageable || !controllable) canDamage = true;
        base.Construct(vehicle, slot);
    }

    protected override void AttackRPC(bool replicated = false, object[] obj = null)
    {
        canDamage = true;
        if (animator)
        {
            var attackTime = AttackTime();
            var animationSpeed = 1f;
            // The animation is sped up to fit the attack: with animationTime 1 and attackTime 0.5
            // the speed is 2, while an attack longer than the animation keeps speed 1.
            animationSpeed = attackTime > animationTime ? 1 : animationTime / attackTime;
            prevHash = idleHash;
            animator.SetTrigger("Shot");
            animator.SetFloat("Speed", animationSpeed);
        }
        else if (rotatable)
        {
            animationDirection = 1;
        }
    }

    protected virtual void FixedUpdate()
    {
        if (!CanUpdate()) return;
        if (damageByVelocity && velocityPart)
        {
            // This is the signed x speed in units per second over one physics step; its sign is
            // checked against direction in GetDamage.
            currentVelocity = ((velocityPart.position - lastPosition).x) / Time.fixedDeltaTime;
            lastPosition = velocityPart.position;
        }

    }

    protected override void Update()
    {
        base.Update();
        if (!CanUpdate()) return;
        if (!controllable) return;

        if (animator)
        {
            // Only the local player's copy watches the animator for the end of an attack.
            if (vehicle.vPlayer && vehicle.vPlayer.player != null && vehicle.vPlayer.player.IsLocal)
            {
                int hash = animator.GetCurrentAnimatorStateInfo(0).shortNameHash;
                // Entering Idle from another state marks the end of the attack.
                if (hash == idleHash && prevHash != hash)
                {
                    if (canDamage) OnMiss(null);
                    canDamage = false;
                }
                prevHash = hash;
            }
        }
        else if (animationDirection != 0)
        {
            var targetAngle = animationDirection > 0 ? maxAngle : minAngle;
            // Mathf.MoveTowards stops exactly on targetAngle, so the equality test below does
            // succeed.
            currentAngle = Mathf.MoveTowards(currentAngle, targetAngle, Time.deltaTime * rotationRate);
            if (currentAngle == targetAngle)
            {
                if (animationDirection > 0 && canDamage) OnMiss(null);
                canDamage = false;
                // Reaching maxAngle starts the return (-1), and reaching minAngle stops the swing
                // (0).
                animationDirection = animationDirection > 0 ? -1 : 0;
            }
            var currentRotation = rotatable.localRotation.eulerAngles;
            currentRotation.z = currentAngle;
            rotatable.localRotation = Quaternion.Euler(currentRotation);
        }
    }

    public virtual float GetDamage(float incomingVelocity = 0, Additional part = null)
    {
        if (!damageByVelocity) return base.GetDamage(null);

        // The weapon must be moving the way it faces, for example positive x velocity when facing
        // Right.
        if (direction == VehicleOrientation.Right && currentVelocity <= 0) return 0;
        if (direction == VehicleOrientation.Left && currentVelocity >= 0) return 0;

        var vel = Mathf.Abs(currentVelocity);
        if (vel >= minVelocityToDamage)
        {
            var dmg = damage;
            // When min equals max the division is skipped and the base damage applies.
            if (maxVelocityToDamage != minVelocityToDamage)
            {
                // Example: with min 2, max 6 and speed 4, t is 0.5 and damage is halfway to
                // maxDamage; Lerp clamps t, so speeds above max give maxDamage.
                dmg = Mathf.Lerp(damage, maxDamage, (vel - minVelocityToDamage) /
                    (maxVelocityToDamage - minVelocityToDamage));
            }


            if (critChance > 0 && Utils.Chance(critChance))
            {
                lastCrit = true;
                dmg *= critMultiplier;
            }

            return dmg;
        }


        return 0;
    }

    public virtual void ReverseAnimation()
    {
        if (animator)
        {
            animator.SetTrigger("Reverse");
        }
        else if (rotatable && animationDirection > 0)
        {
            // Only an outward swing is reversed, and a returning or resting swing is left alone.
            animationDirection = -1;
        }

    }

    public override void OnEnterTrigger(Collider2D other)
    {
        if (!canDamage) return;
        if (isLocal || isControlledByBot)
        {
            var part = other.transform.GetComponentInParentRecursively<Additional>();
            if (part && !part.immortal && part.vehicle && part.vehicle != vehicle && CheckHit(part))
            {
                var damage = GetDamage(part.vehicle.rigidbody2D.velocity.x, part);
                if (damage > 0)
                {
                    part.ApplyDamage(damage, other);
                    OnHit(part.transform.position, damage, IsLastCrit(), part.GetArmor() > 0, true);
                    // Closing the window here means one swing damages at most one contact; 0.2 s
                    // later ReverseAnimation sends the weapon back.
                    canDamage = false;
                    Invoke("ReverseAnimation", 0.2f);
                    if (alwaysDamageable || !controllable)
                    {
                        // Weapons without an attack step reopen the window on their own after one
                        // second.
                        Invoke("SetCanDamage", 1);
                    }
                }

            }
        }
    }

    public override void OnEnterCollision(Collision2D collision)
    {
        if (!canDamage) return;
        if (isLocal || isControlledByBot)
        {
            var part = collision.collider.GetComponentInParentRecursively<Additional>();
            // Unlike the trigger path, this checks that the part is alive and constructed rather
            // than not immortal, and it reports the first contact point as the hit position.
            if (part && part.isAlive && part.constructed && part.vehicle && part.vehicle != vehicle && CheckHit(part))
            {
                var damage = GetDamage(part.vehicle.rigidbody2D.velocity.x, part);
                if (damage > 0)
                {
                    var crit = IsLastCrit();
                    part.ApplyDamage(damage, collision.collider);
                    OnHit(collision.contacts[0].point, damage, crit, part.GetArmor() > 0, true);
                    canDamage = false;
                    Invoke("ReverseAnimation", 0.2f);
                    if (alwaysDamageable || !controllable)
                    {
                        Invoke("SetCanDamage", 1);
                    }
                }

            }
        }
    }

    void SetCanDamage()
    {
        canDamage = true;
    }


}
