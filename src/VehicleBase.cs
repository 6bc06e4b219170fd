/*
 * Makes a networked vehicle that builds itself from JSON data, where key "b" names the body bundle
 * and the "h" object maps slots to detail bundles. Construct can preload these bundles first, then
 * loads and instantiates the body; the no-body path and OnDetailsLoaded both finish through
 * OnConstructed. OnConstructed applies the direction, gathers attributes, sets mass from weight
 * and raises OnConstruct. Damage and detail destruction are sent by Photon RPC to all clients, or
 * called directly offline. The RPC side finds the part by slot key, and losing the body kills the
 * vehicle.
 */
using System;
using System.Collections.Generic;
using LitJson;
using Photon;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public class VehicleBase : Photon.MonoBehaviour
{
    [NonSerialized]
    public BodyBase body;
    [NonSerialized]
    public bool constructed;
    [NonSerialized]
    public bool isAlive = true;
    [NonSerialized]
    public PreviewVehicle vPreview;
    [NonSerialized]
    public PlayerVehicle vPlayer;
    [NonSerialized]
    public AdminVehicle vAdmin;
    [HideInInspector] public VehicleAttributes attributes = new VehicleAttributes();
    [HideInInspector] public VehicleAttributes currentAttributes = new VehicleAttributes();
    [NonSerialized] public int detailsInLoad;
    /// <summary>
    /// SetSliderValue drives these suspensions, skipping any that are missing or dead.
    /// </summary>
    [NonSerialized] public List<MechSuspension> mechSuspensions = new List<MechSuspension>();
    [HideInInspector] public string flagCode;
    [HideInInspector] public int level;
    public JsonData data;
    [HideInInspector] public Flag flag;

    public Action<VehicleBase> OnConstruct;
    public Action<VehicleBase> OnDamage;
    public Action<VehicleBase> OnDeath;

    [HideInInspector] public int partsCount;
    protected ExhaustBase exhaust;
    protected float maxSpeedLimit = -1;
    /// <summary>
    /// The direction property sets this only through SetDirection, which returns early when the
    /// value is unchanged.
    /// </summary>
    private VehicleOrientation curentDirection;

    public VehicleOrientation direction
    {
        get { return curentDirection; }
        set { SetDirection(value); }
    }

    public Rigidbody2D rigidbody2D
    {
        // The component is looked up again on every access.
        get { return GetComponent<Rigidbody2D>(); }
    }

    public virtual void Construct(JsonData data, bool preload = false)
    {
        // Each cast is null unless the runtime type matches, and parts such as wheels check these
        // to pick their behaviour.
        vPreview = this as PreviewVehicle;
        vPlayer = this as PlayerVehicle;
        vAdmin = this as AdminVehicle;
        this.data = data;
        if (preload)
        {
            // Preloading happens only when "b" is not empty; a "0" body is left out of the list,
            // but its "h" details are still preloaded.
            var hasParts = !string.IsNullOrEmpty(data["b"].ToString());
            if (hasParts)
            {
                List<string> needPreloading = new List<string>();
                if (data["b"].ToString() != "0")
                {
                    needPreloading.Add(data["b"].ToString());
                }
                if (data["h"].IsObject)
                {
                    foreach (string key in data["h"].Keys)
                    {
                        // Empty or "0" entries mark empty slots and are skipped.
                        if (!string.IsNullOrEmpty((string)data["h"][key]) && data["h"][key].ToString() != "0")
                        {
                            needPreloading.Add(data["h"][key].ToString());
                        }

                    }
                }
                // Construct is handed over as the callback that runs once the preload finishes, so
                // this call returns without building anything.
                Core.Coroutine(BundlesManager.Preload(needPreloading, Construct));
                return;
            }
            else
            {
                Construct();
            }
        }
        else
        {
            Construct();
        }
    }

    /// <summary>
    /// Loads the body named in the data from the bundles and builds it; with no body the car is built empty.
    /// </summary>
    protected virtual void Construct()
    {
        // Missing data or a missing "b" key counts as "0", which means no body.
        string bodyName = data != null && data.ContainsKey("b") ? data["b"].ToString() : "0";
        if (!string.IsNullOrEmpty(bodyName) && bodyName != "0")
        {
            BundlesManager.Load<BodyBase>(bodyName, ConstructBody);
            return;
        }
        // A vehicle without a body is marked constructed with zero parts, and CollectAttributes
        // then returns at once.
        partsCount = 0;
        OnConstructed();
    }

    /// <summary>
    /// Puts a copy of the body prefab under the car and builds it with its parts.
    /// </summary>
    protected virtual void ConstructBody(BodyBase bodyObject)
    {
        // The check !this is true if the vehicle was destroyed while the bundle loaded, and then
        // nothing is built.
        if (!this || !bodyObject)
        {
            return;
        }
        body = Utils.Instantiate(bodyObject, transform, true, true, false);
        body.Construct(this);
    }

    protected virtual void OnConstructed()
    {
        if (!this) return;
        constructed = true;
        // Passing force applies scale and body orientation even though the stored direction has
        // not changed.
        SetDirection(direction, true);
        CollectAttributes();
        if (OnConstruct != null) OnConstruct(this);
    }

    public void CalcLevel()
    {
        level = 0;
        if (data == null) return;
        if (!data.ContainsKey("b") && !data.ContainsKey("h")) return;
        if (!body) return;

        var key = data["b"].ToString();
        if (Laboratory.labData.ContainsKey((key)))
        {
            // The level is the sum of the "r" values for the body and each detail found in the lab
            // data: a body with r 3 and two details with r 2 give 7.
            level += (int)Laboratory.labData[key]["r"];
        }
        if (data["h"].IsObject) foreach (string k in data["h"].Keys)
        {
            key = data["h"][k].ToString();
            if (Laboratory.labData.ContainsKey((key)))
            {
                level += (int) Laboratory.labData[key]["r"];
            }
        }
    }

    public virtual void OnDetailsLoaded()
    {
        OnConstructed();
    }

    public virtual void CollectAttributes()
    {
        if (!body) return;
        attributes.Clear();
        body.CollectAttributes(attributes);
        currentAttributes = new VehicleAttributes(attributes);

        var rigB = GetComponent<Rigidbody2D>();
        if (rigB)
        {
            float weight;
            currentAttributes.TryGetValue(VehicleAttribute.Weight, out weight);
            // For example, weight 2500 gives mass 250; a missing weight leaves 0, so the clamp
            // gives mass 1.
            rigB.mass = Mathf.Clamp(weight/10, 1, 100000);
        }
    }

    protected virtual void SetKinematic()
    {
        GetComponent<Rigidbody2D>().isKinematic = false;
        body.SetKinematic(false);
    }

    public virtual void SetDirection(VehicleOrientation dir, bool force = false)
    {
        if (curentDirection == dir && !force) return;
        curentDirection = dir;
        if (!GetComponent<ScaleByCanvas>())
        {
            // Left keeps scale 1 and Right mirrors on x; vehicles with ScaleByCanvas keep their
            // scale.
            transform.localScale = new Vector3(dir == VehicleOrientation.Left ? 1 : -1, 1, 1);
        }
        if (body)
        {
            body.SetDirection(dir);
        }

    }

    public virtual void LimitMaxSpeed(float limit = -1)
    {
        maxSpeedLimit = limit;
    }

    public virtual void AddMod(ExhaustBase mod)
    {
        exhaust = mod;
    }

    public virtual void RemoveMod(ExhaustBase mod)
    {
        exhaust = null;
    }

    public virtual void ApplyDamage(float damage, string slotKey, bool isPeriodic = false)
    {
        // Offline matches apply the damage at once, without the network.
        if (MatchController.testMode || MatchController.matchWithBot)
        {
            ApplyDamageRPC(damage, slotKey, isPeriodic);
            return;
        }
        // With PhotonTargets.All the sender also runs the RPC, so the damage is applied on every
        // client including this one.
        photonView.RPC("ApplyDamageRPC", PhotonTargets.All, damage, slotKey, isPeriodic);
    }

    [PunRPC]
    public virtual void ApplyDamageRPC(float damage, string slotKey, bool isPeriodic = false)
    {
        var part = FindPart(slotKey);
        if (part)
        {
            part.ApplyDamageRPC(damage);
        }
        if (OnDamage != null) OnDamage(this);
    }

    public virtual void DetailDestroyed(string slotKey)
    {
        // Only test mode skips the network here; bot matches still go through the RPC.
        if (MatchController.testMode)
        {
            DetailDestroyedRPC(slotKey);
            return;
        }
        photonView.RPC("DetailDestroyedRPC", PhotonTargets.All, slotKey);
    }

    [PunRPC]
    public virtual void DetailDestroyedRPC(string slotKey)
    {
        var part = FindPart(slotKey);
        if (part)
        {
            if (part is BodyBase)
            {
                // Losing the body ends the vehicle, while any other part only gets its own
                // destruction.
                Death();
            }
            else
            {
                part.DestroyedRPC();
            }
        }
    }

    public Additional FindPart(string slotKey)
    {
        // An empty slot key refers to the body itself.
        if (String.IsNullOrEmpty(slotKey)) return body;
        return body.FindPart(slotKey);
    }

    public virtual void Death()
    {
        isAlive = false;
        if (OnDeath != null) OnDeath(this);
        body.DestroyedRPC();
    }

    /// <summary>
    /// The mechanism control moves every mechanism suspension alive.
    /// </summary>
    public virtual void SetSliderValue(float value)
    {
        foreach (MechSuspension suspension in mechSuspensions)
        {
            if (suspension && suspension.isAlive)
            {
                suspension.SetSliderValue(value);
            }
        }
    }
}
