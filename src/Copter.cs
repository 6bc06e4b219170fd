/*
 * A usable extra that pushes the vehicle upward toward a target height for up to duration seconds,
 * with animation and sound. Use sets the target, starts the timer and replicates the start as a
 * Photon event. Action while active calls Stop early. Stop then sets extraReloadTime from the time
 * actually spent.
 */
using UnityEngine;
using System;

public class Copter : ExtraBase {
    [Header("Copter")]
    public float speed;
    public float duration;
    public float height;
    public Animator animator;
    public AudioClip sound;
    AudioSource asource;
    bool inUse;
    float destination;
    float usedTime;

    /// <summary>
    /// Remote copies only play the animation and schedule Stop. They never set inUse, so
    /// FixedUpdate applies no force on them. Events for other slots are ignored.
    /// </summary>
    protected override void OnEvent (byte eventcode, object content, int senderid) {
        object[] datas = (object[]) content;
        string key = (string) datas [0];
        if (key == slot.key) {
            if (eventcode == (byte) PunEventCode.Use) {
                if (animator) {
                    animator.SetBool("Active", true);
                }
                Invoke("Stop", duration);
            } else {
                base.OnEvent (eventcode, content, senderid);
            }
        }
    }

    public override void Action() {
        if (inUse) {
            Stop();
        } else {
            base.Action();
        }
    }

    public override void Use () {
        base.Use();
        // Clears any reload adjustment left by an earlier early stop.
        extraReloadTime = 0;
        inUse = true;
        destination = vehicle.transform.position.y + height;
        if (animator) {
            animator.SetBool("Active", true);
        }
        if (needReplicate) {
            PhotonNetwork.RaiseEvent((byte)PunEventCode.Use, new object[] {slot.key}, true, null);
        }
        if (sound) {
            asource = SoundManager.Play(sound);
        }
        Invoke("Stop", duration);
    }

    void Stop () {
        CancelInvoke("Stop");
        inUse = false;
        if (animator) {
            animator.SetBool("Active", false);
        }
        if (asource)
            asource.Stop();
        var real = time - lastUseTime;
        if (real < duration) {
            // Example: duration 4, stopped after 1 second, AttackSpeed 10 gives (0.25 - 1) * (10 -
            // 1) = -6.75.
            extraReloadTime = ((real / duration) - 1) * (currentAttributes[VehicleAttribute.AttackSpeed] - real);
        }
    }

    protected void FixedUpdate () {
        if (isAlive && inUse) {
            if (vehicle.transform.position.y < destination) {
                // The force is scaled by the step: speed 5 at a 0.02 s step gives 10 per step. It
                // is applied at the copter's position, so an off-centre copter also adds torque.
                vehicle.rigidbody2D.AddForceAtPosition(Vector2.up * speed * Time.fixedDeltaTime * 100, transform.position);
            }
        }
    }

    public override void DestroyedRPC() {
        base.DestroyedRPC();
        if (asource)
            asource.Stop();
    }
}
