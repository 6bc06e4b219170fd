/*
 * Makes a wheel part joined to the vehicle by a WheelJoint2D that JoinTo places on the vehicle and
 * adds to the player's or admin vehicle's wheel list. Construct gives the wheel its own friction
 * material, and on player vehicles sets a layer and adds the wheel's Photon sync views to the
 * vehicle's PhotonView. On preview and admin vehicles it strips Photon components, and preview
 * wheels move to z 10. Destroying a wheel whose suspension is still alive destroys the suspension
 * instead; otherwise the wheel frees its joint and clears the owner's glue joint target.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class WheelBase : Additional
{
    public bool attachableToBody;
    [Header("Wheel")]
    public PositionType position;

    [Range(0.01f, 2)]
    public float friction;

    [HideInInspector]
    public WheelJoint2D joint;

    /// <summary>
    /// Joins the wheel to the car at the anchor, one of the wheels the car's motor drives.
    /// </summary>
    public void JoinTo(Vector2 anchor)
    {
        joint = vehicle.gameObject.AddComponent<WheelJoint2D>();
        joint.anchor = anchor;
        // The joint sits on the vehicle's body object, with the wheel's Rigidbody2D as its
        // connected body.
        joint.connectedBody = GetComponent<Rigidbody2D>();
        if (vehicle.vPlayer)
            vehicle.vPlayer.wheels.Add(joint);
        else if (vehicle.vAdmin)
            vehicle.vAdmin.wheels.Add(joint);
    }

    public override void Init()
    {
        sortingOrder = 1;
        base.Init();
    }

    public override void Construct(VehicleBase vehicle, BodySlot slot = null)
    {
        if (!vehicle.vPreview)
        {
            // Each wheel gets a new material, so its friction value affects that wheel alone.
            var material = new PhysicsMaterial2D();
            material.friction = friction;
            GetComponent<CircleCollider2D>().sharedMaterial = material;
            if (vehicle.vPlayer)
            {
                // The vehicle at index 0 of the match list uses the master layer, and every other
                // player vehicle uses the client layer.
                gameObject.SetLayer(vehicle.vPlayer == MatchController.self.vehicles[0] ? GameSettings.LayerMaster : GameSettings.LayerClient);

                PhotonTransformView pView = GetComponent<PhotonTransformView>();
                pView.SetPhotonView(vehicle.vPlayer.photonView);
                // Both views join the player's PhotonView, so the wheel's transform and rigidbody
                // sync through it.
                vehicle.vPlayer.photonView.ObservedComponents.Add(pView);
                vehicle.vPlayer.photonView.ObservedComponents.Add(GetComponent<PhotonRigidbody2DView>());
            }
            else if (vehicle.vAdmin)
            {
                gameObject.SetLayer(GameSettings.LayerMaster);
            }

        }

        if (vehicle.vPreview || vehicle.vAdmin)
        {
            transform.RemovePhotonComponents();
        }

        base.Construct(vehicle, slot);

        if (vehicle.vPreview)
        {
            transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, 10);
        }

    }

    protected override void Update()
    {
        base.Update();
    }

    public override void SetSortingOrders()
    {
        if (vehicle)
        {
            SpriteRenderer[] renderers = GetRenderers();
            foreach (SpriteRenderer r in renderers)
            {
                // Example: with partsCount 5 the offset is 50, then -12 on a suspension or +1
                // elsewhere, so order 2 becomes 40 or 53.
                r.sortingOrder = r.sortingOrder + (vehicle.partsCount * 10) + ((this.slot.owner is SuspensionBase) ? -12 : 1);
            }
        }
    }

    public override void DestroyedRPC()
    {
        if (this.slot.owner is SuspensionBase && this.slot.owner.isAlive)
        {
            this.slot.owner.DestroyedRPC();
        }
        else
        {
            base.DestroyedRPC();
            // This path uses joint, so JoinTo must already have run for this wheel.
            joint.enabled = false;
            joint.connectedBody = null;
            if (slot.owner)
            {
                var glueJoint = slot.owner.GetComponentInChildren<GlueJoint2D>(true);
                if (glueJoint)
                {
                    glueJoint.target = null;
                }
            }
        }
    }

    public override Dictionary<string, string> GetListOfParams()
    {
        Dictionary<string, string> dict = base.GetListOfParams();
        // Friction is added to the inherited parameter list as text.
        dict.Add("friction", friction.ToString());
        return dict;
    }
}
