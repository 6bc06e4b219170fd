/*
 * A booster part. Use adds itself as a vehicle mod, turns on particles and plays a sound, and
 * RemoveMod undoes this after accelerationDuration. On construction it registers as an accelerator
 * with the match controller for the local player, or with the admin controller. Preview vehicles
 * destroy the particle objects instead. Other clients only show the particles through the
 * replicated Use event.
 */
using UnityEngine;
using System.Collections.Generic;

public class ExhaustBase : Additional {
    [Header("Exhaust")]
    public ParticleSystem[] particles;
    public float accelerationDuration;
    [Tooltip("Бонус скорости в процентах. 0.5 - 50%. 1 - 100%. 2 - 200%")]
    public float acceleration;
    public AudioClip sound;

    public override void Init () {
        // Set before base.Init runs.
        sortingOrder = 2;
        base.Init();
    }

    public override void Construct(VehicleBase vehicle, BodySlot slot = null) {
        if (vehicle.vPreview) {
            foreach (var p in particles) {
                p.gameObject.ObjectDestroy();
            }
        } else {
            SetParticles(false);
            if (vehicle.vPlayer && vehicle.vPlayer.player != null) {
                if (vehicle.vPlayer.player.IsLocal) {
                    MatchController.RegisterAccelerator(this);
                }
            } else if (vehicle.vAdmin) {
                AdminController.RegisterAccelerator(this);
            }
        }
        base.Construct(vehicle, slot);
    }

    public virtual void SetParticles (bool isOn) {
        foreach (var p in particles) {
            p.gameObject.SetActive(isOn);
        }
    }

    protected override void OnEvent (byte eventcode, object content, int senderid)
    {
        object[] datas = (object[]) content;
        string key = (string) datas [0];
        if (key == slot.key) {
            if (eventcode == (byte) PunEventCode.Use) {
                SetParticles(true);
                // Remote copies run the same timed RemoveMod to switch the particles back off.
                Invoke("RemoveMod", accelerationDuration);    
                if (sound) {
                    SoundManager.Play(sound);
                }
            } else {
                base.OnEvent (eventcode, content, senderid);
            }
        }
    }

    public override void Use () {
        base.Use();
        // The vehicle applies acceleration as a fraction, for example 0.5 meaning 50% more speed.
        vehicle.AddMod(this);
        SetParticles(true);
        Invoke("RemoveMod", accelerationDuration);
        if (needReplicate) {
            PhotonNetwork.RaiseEvent((byte)PunEventCode.Use, new object[] {slot.key}, true, null);
        }
        if (sound) {
            SoundManager.Play(sound, 0.7f);
        }
    }

    public virtual void RemoveMod () {
        vehicle.RemoveMod(this);
        SetParticles(false);
    }

    public override void DestroyedRPC() {
        // Removes the mod so the speed bonus ends when the part is destroyed.
        RemoveMod();
        base.DestroyedRPC();
    }

    public override Dictionary<string, string> GetListOfParams() {
        var d = base.GetListOfParams();
        // Example: an acceleration of 0.5 is listed as "50%".
        d.Add("acceleration", acceleration * 100f + "%");
        d.Add("accelerationDuration", accelerationDuration.ToString());
        // Shows the AttackSpeed attribute under the label reloading_time.
        d.Remove(VehicleAttribute.AttackSpeed.ToString());
        d.Add("reloading_time", attributes[VehicleAttribute.AttackSpeed].ToString());
        return d;
    }
}
