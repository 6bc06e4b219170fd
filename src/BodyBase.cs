/*
 * Vehicle body part that sets its layer, resets the vehicle's part count and fits wheel or
 * suspension children with a spring joint, or strips their physics in preview. It passes kinematic
 * state down to its slots, stops the vehicle when destroyed and adds body type and reverse speed
 * to the parameter list. On collision while driving forward, it damages another vehicle's body by
 * impact speed, then blocks more ramming damage for one second until SetCanDamage runs.
 */
using System.Collections.Generic;
using RVP;
using UnityEngine;

public class BodyBase : Additional
{
	public enum Type
	{
		Scout,
		Middle,
		Tank
	}

	[HeaderAttribute("Body")]
	public Type type;
	public Transform forwardPoint;
	public float minDamage;
	public float maxDamage;
	protected bool canDamage;
	public float minVelocityToDamage;
	public float maxVelocityToDamage;

	public override void Construct(VehicleBase vehicle, BodySlot slot = null)
	{
		this.gameObject.SetLayer(GameSettings.LayerBody, true);

		vehicle.partsCount = 0;
		canDamage = true;
		base.Construct(vehicle, slot);
	}

	public override void OnChildrenLoaded(BodySlot childSlot)
	{
		if (childSlot.type == BodySlot.Type.Wheel || childSlot.type == BodySlot.Type.Suspension)
		{
			var wheel = childSlot.additional as WheelBase;
			if (wheel)
			{
				if (vehicle.vPreview)
				{
                    wheel.transform.RemoveAllPhysics();
                }
				else
				{
					wheel.JoinTo(wheel.transform.localPosition);

					var suspension = new JointSuspension2D();
					suspension.dampingRatio = 0.4f;
					suspension.frequency = 7f;
					// The XOR is true when exactly one of "facing right" and "forward slot" holds,
					// so a right-facing rear wheel gets 125 and a right-facing front wheel gets
					// -125.
					suspension.angle = (vehicle.direction == VehicleOrientation.Right ^ childSlot.position == PositionType.Forward ? 125 : -125);
					wheel.joint.suspension = suspension;
				}
			}
		}

		base.OnChildrenLoaded(childSlot);
	}

	public virtual void SetKinematic(bool isKinematic)
	{
		var rig = GetComponent<Rigidbody2D>();
		if (rig)
			rig.isKinematic = kinematicRigidbody || isKinematic;

		foreach (var slot in this.slots)
		{
			slot.SetKinematic(isKinematic);
		}
	}

	public override void DestroyedRPC()
	{
		base.DestroyedRPC();

		vehicle.rigidbody2D.velocity = Vector2.zero;
	}

	public override Dictionary<string, string> GetListOfParams()
	{
		var dict = base.GetListOfParams();
		dict.Add("body_type", Localization.Get(this.type.ToString().ToLower(), Localization.CaseVariant.Normal));
		dict.Add(VehicleAttribute.ReverseSpeedMultiplier.ToString(), attributes[VehicleAttribute.ReverseSpeedMultiplier].ToString());
		return dict;
	}

	public override void OnEnterCollision(Collision2D collision)
	{
		if (canDamage)
			if (isLocal || isControlledByBot)
				if (!(this.direction == VehicleOrientation.Right && this.vehicle.rigidbody2D.velocity.x <= 0 || this.direction == VehicleOrientation.Left && this.vehicle.rigidbody2D.velocity.x >= 0))
				{
					var enemyAdditional = collision.collider.transform.GetComponentInParentRecursively<Additional>(true);

					if (enemyAdditional)
						if (enemyAdditional.vehicle != this.vehicle)
							if (enemyAdditional is BodyBase)
							{
								var collideSpeed = Mathf.Abs(this.vehicle.rigidbody2D.velocity.x);
								if (this.minVelocityToDamage <= collideSpeed)
								{
									var damage = this.minDamage;
									// Equal thresholds would divide by zero, so damage stays
									// minDamage. With thresholds 2 and 6 and speed 4, t is 0.5,
									// giving the midpoint; Mathf.Lerp clamps t, so speeds above 6
									// give maxDamage.
									if (this.maxVelocityToDamage != this.minVelocityToDamage)
										damage = Mathf.Lerp(this.minDamage, this.maxDamage, (collideSpeed - this.minVelocityToDamage) / (this.maxVelocityToDamage - this.minVelocityToDamage));

									if (damage > 0)
									{
										enemyAdditional.ApplyDamage(damage, collision.collider);
										// Blocks further ramming damage until the one-second
										// Invoke calls SetCanDamage.
										canDamage = false;
										Invoke("SetCanDamage", 1f);
										MakeFlyDamage(collision.contacts[0].point, damage, false, enemyAdditional.GetArmor() > 0);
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
