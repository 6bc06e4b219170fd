/*
 * Lifts the vehicle by jumpHeight in a scripted rise, then hands it back to physics with its
 * earlier velocity scaled. Use plays the sound and animation, runs DelayedJump at once or after
 * jumpDelay, and sends event 0 so other clients play the Jump animation. DelayedJump makes the
 * body kinematic and records the start and end heights. Update then moves the vehicle until it
 * reaches the end height and restores dynamic physics.
 */
using UnityEngine;

public class Jumper : ExtraBase
{
    public float jumpHeight = 2f;
    public float jumpSpeed = 1f;
    public float velocityInJump = 2f;

    [Header("Jumper")]
    public AudioClip jumpSound;
    public Animator animator;
    public float jumpDelay;

    protected bool isJumping;
    protected float jumpEndY;
    protected float jumpCurrentY;
    protected Vector2 velocity;

    public override void Construct(VehicleBase vehicle, BodySlot slot = null)
    {
        // This is set before base.Construct runs, so construction already sees it.
        controllable = false;
        base.Construct(vehicle, slot);
    }

    public override void SetControlElements()
    {
        // Only the local player's vehicle or an admin vehicle registers for jump input.
        if (vehicle.vPlayer && vehicle.vPlayer.player != null)
        {
            if (isLocal)
            {
                MatchController.RegisterJumper(this);
            }
        }
        else if (vehicle.vAdmin)
        {
            AdminController.RegisterJumper(this);
        }
    }

    protected override void OnEvent(byte eventcode, object content, int senderid)
    {
        object[] data = (object[])content;
        if ((string)data[0] == slot.key)
        {
            switch (eventcode)
            {
                case 0: JumpRPC(true); break;
            }
        }
    }

    protected override void Update()
    {
        base.Update();
        if (CanUpdate() && isJumping)
        {
            // The vehicle rises jumpSpeed units per second, so jumpHeight 2 and jumpSpeed 1 take 2
            // seconds. MoveTowards returns the target exactly on the last step, which lets the
            // equality test below end the jump.
            jumpCurrentY = Mathf.MoveTowards(jumpCurrentY, jumpEndY, jumpSpeed * Time.deltaTime);
            vehicle.transform.position = new Vector3(vehicle.transform.position.x + velocity.x * velocityInJump * Time.deltaTime, jumpCurrentY, vehicle.transform.position.z);
            if (jumpCurrentY == jumpEndY)
            {
                isJumping = false;
                // At the top the body becomes dynamic again, moving at the captured velocity times
                // velocityInJump.
                vehicle.GetComponent<Rigidbody2D>().isKinematic = false;
                vehicle.GetComponent<Rigidbody2D>().velocity = velocity * velocityInJump;
            }
        }
    }

    public override void Use()
    {
        base.Use();
        if (animator)
        {
            animator.SetTrigger("Jump");
        }
        if (jumpSound) {
            SoundManager.Play(jumpSound);
        }
        if (jumpDelay == 0)
        {
            DelayedJump();
        }
        else
        {
            Invoke("DelayedJump", jumpDelay);
        }
        // The event is sent for any player vehicle outside test mode. Other event codes received
        // in OnEvent are dropped.
        if (vehicle.vPlayer && !MatchController.testMode)
        {
            PhotonNetwork.RaiseEvent(0, new object[] { slot.key }, true, null);
        }
    }

    public virtual void DelayedJump()
    {
        isJumping = true;
        velocity = vehicle.GetComponent<Rigidbody2D>().velocity;
        vehicle.GetComponent<Rigidbody2D>().isKinematic = true;
        jumpCurrentY = vehicle.transform.position.y;
        jumpEndY = jumpCurrentY + jumpHeight;
    }

    public virtual void JumpRPC(bool replicated)
    {
        if (replicated && animator)
        {
            animator.Play("Jump");
        }
    }

    public virtual float JumpTime()
    {
        float speed;
        // A missing attribute gives 0.
        attributes.TryGetValue(VehicleAttribute.AttackSpeed, out speed);
        return speed;
    }

    public override System.Collections.Generic.Dictionary<string, string> GetListOfParams()
    {
        System.Collections.Generic.Dictionary<string, string> res = base.GetListOfParams();
        // AttackSpeed is listed under the name JumpSpeed. The indexer requires that attribute to
        // exist.
        res.Remove(VehicleAttribute.AttackSpeed.ToString());
        res.Add("JumpSpeed", attributes[VehicleAttribute.AttackSpeed].ToString());
        return res;
    }
}
