/*
 * The driver character swaps sprites for idle, forward, backward, damaged and talking states,
 * shows speech bubbles, and registers chat phrases for the local player. Construct subscribes to
 * the move, stop and damage events of a player vehicle, or to move and stop on an admin vehicle.
 * For non-local players, Update infers movement from rigidbody velocity instead. While
 * talkingOrDamaged is set, movement sprites are held back until SetTalkingOrDamagedFalse restores
 * them.
 */
using System.Collections.Generic;
using UnityEngine;

public class Driver : CharacterBase {
    public SpriteRenderer sprite;
    public Sprite idle;
    public Sprite fwd;
    public Sprite bwd;
    public Sprite dmg;
    public Sprite say;
    public Canvas canvas;
    public float moveSimulationTreshhold = 1f;
    public string prefix = string.Empty;

    /// <summary>
    /// The bubble currently shown; it is destroyed before a new one is made.
    /// </summary>
    DriverSpeach speach;
    
    public enum Emotion {
        Greeting,
        Complacency,
        Laugh,
        Surprise,
        Threat
    }

    [System.Serializable]
    public class Phrase {
        public Driver.Emotion emotion;
        public string key;
        public string audio;

        public Phrase(Driver.Emotion emotion) {
            this.emotion = emotion;
        }
    }

    [HideInInspector]
    public List<Phrase> driverPhrases = new List<Phrase>();

    bool talkingOrDamaged;
    float lastDir;

    /// <summary>
    /// If saved car settings list phrases for this driver's lab key, those found in both
    /// Laboratory.labPhrases and driverPhrases are registered in saved order. Otherwise the first
    /// owned phrase of each emotion is used. With two owned Laugh phrases, only the earlier one in
    /// driverPhrases is taken.
    /// </summary>
    public override void Construct(VehicleBase vehicle, BodySlot slot = null) {
        if (vehicle.vPlayer) {
            vehicle.vPlayer.OnMove += OnMove;
            vehicle.vPlayer.OnStop += OnStop;
            vehicle.vPlayer.driver = this;
            vehicle.vPlayer.OnDamage += OnDamaged;

            if (vehicle.vPlayer.player != null && vehicle.vPlayer.player.IsLocal) {
                var phrasesToRegister = new List<Phrase>();

                string ind = Laboratory.GetLabItemKey(slot.GetName());

                if (Hangar.currentCar["settings"].ContainsKey("phrases") && Hangar.currentCar["settings"]["phrases"].ContainsKey(ind)) {
                    var pf = Hangar.currentCar["settings"]["phrases"][ind];
                    for (int i = 0; i < pf.Count; i++) {
                        var k = pf[i].ToString();
                        if(Laboratory.labPhrases.ContainsKey(k)) {
                            var p = GetPhrase(k);
                            if(p != null)
                                phrasesToRegister.Add(p);
                        }
                        
                    }
                } else {
                    foreach (var e in System.Enum.GetValues(typeof(Driver.Emotion))) {
                        foreach (var p in driverPhrases) {
                            if (p.emotion == (Driver.Emotion) e) {
                                if (Hangar.IsOwnedPhrase(p.key)) {
                                    phrasesToRegister.Add(p);
                                    break;
                                        }
                            }
                        }
                    }
                }
                MatchController.RegisterPhrases(phrasesToRegister);
            }

            // Colliders are stripped on player and admin vehicles; preview drivers keep them.
            transform.RemoveComponents<Collider2D>();
        } else if (vehicle.vAdmin) {
            vehicle.vAdmin.OnMove += OnMove;
            vehicle.vAdmin.OnStop += OnStop;
            transform.RemoveComponents<Collider2D>();
        }
        OnStop();
        base.Construct(vehicle, slot);
    }

    /// <summary>
    /// Left empty, so the driver's sorting orders are not changed here.
    /// </summary>
    public override void SetSortingOrders() {
        
    }

    public override SpriteRenderer[] GetRenderers() {
        // Returns an empty array when the driver is destroyed, so event handlers running later
        // loop over nothing.
        if (!this) return new SpriteRenderer[0];
        return base.GetRenderers();
    }

    /// <summary>
    /// The sprite is refreshed only when the direction value changes.
    /// </summary>
    void OnMove (float dir) {
        if (lastDir != dir) {
            lastDir = dir;
            SetMovingSprite();
        }
    }

    void OnStop () {
        if (lastDir != 0) {
            lastDir = 0;
            SetMovingSprite();
        }
    }

    void SetMovingSprite () {
        if (!this)
            return;
        if (!transform || !vehicle)
            return;
        if (!talkingOrDamaged) {
            foreach (var r in GetRenderers()) {
                if (r)
                    r.sprite = lastDir == 0 ? idle : (vehicle.direction == VehicleOrientation.Left) ^ lastDir < 0 ? fwd : bwd;
            }
        }
    }

    Phrase GetPhrase (string key) {
        foreach (var p in driverPhrases) {
            if (p.key == key)
                return p;
        }
        return null;
    }

    protected override void Update () {
        base.Update();
        if (CanUpdate () && vehicle.vPlayer) {
            if (vehicle.vPlayer.player == null || !vehicle.vPlayer.player.IsLocal) {
                // Example: vel -3 while facing left with a threshold of 1 calls OnMove(3).
                var vel = vehicle.GetComponent<Rigidbody2D>().velocity.x;
                if (Mathf.Abs(vel) > moveSimulationTreshhold) {
                    OnMove(vehicle.direction == VehicleOrientation.Left ? vel * -1 : vel);
                } else {
                    OnStop();
                }
            }
        }
    }

    /// <summary>
    /// phrase is a localization key and is also matched against driverPhrases to find its audio.
    /// The text is mirrored when direction differs from initialDirection. Each call restarts both
    /// expiry timers.
    /// </summary>
    public virtual void Talk (string phrase) {
        if (canvas) {
            if (speach) Destroy(speach.gameObject);

            speach = Utils.Instantiate(GameSettings.DriverSpeachPrefab, canvas.transform, true, true, true);
            speach.text.text = Localization.Get(phrase, Localization.CaseVariant.Normal);
            speach.text.transform.localScale = new Vector3(direction == initialDirection ? 1 : -1, 1, 1);
            canvas.gameObject.SetActive(true);

            CancelInvoke("ClosePhrase");
            Invoke("ClosePhrase", GameSettings.SpeechExpirationTime);

            var p = GetPhrase(phrase);
            if (p != null && !string.IsNullOrEmpty(p.audio))
                SoundManager.Play(Resources.Load<AudioClip>("Speech/" + p.audio), 0.8f);

            if (say) {
                talkingOrDamaged = true;
                foreach (var r in GetRenderers()) {
                    r.sprite = say;
                }
                CancelInvoke("SetTalkingOrDamagedFalse");
                Invoke("SetTalkingOrDamagedFalse", GameSettings.SpeechExpirationTime);
            }
        }
    }

    public virtual void ClosePhrase () {
        // Frees assets left unreferenced, such as speech clips loaded through Resources.Load in
        // Talk.
        Resources.UnloadUnusedAssets();
        if (speach)
            Destroy(speach.gameObject);
        canvas.gameObject.SetActive(false);
    }

    /// <summary>
    /// Shows the dmg sprite for 2 seconds; each new hit restarts that timer.
    /// </summary>
    public virtual void OnDamaged(VehicleBase vehicle) {

        if (!this)
            return;
        if (dmg) {

            talkingOrDamaged = true;
            foreach (var r in GetRenderers()) {
                if (r) {
                    r.sprite = dmg;
                }
            }
            CancelInvoke("SetTalkingOrDamagedFalse");
            Invoke("SetTalkingOrDamagedFalse", 2);
        }
    }

    public virtual void SetTalkingOrDamagedFalse() {
        talkingOrDamaged = false;
        SetMovingSprite();
    }

    /// <summary>
    /// Returns an empty map, so drivers list no parameters.
    /// </summary>
    public override Dictionary<string, string> GetListOfParams() {
        return new Dictionary<string, string>();
    }
}
