/*
 * Drives a computer-controlled vehicle against the player's vehicle. Init attaches an AIRandomCar,
 * which builds a random loadout and hands it back through OnCarRandomed to construct the vehicle.
 * Update does nothing until the match is in progress, both vehicles are alive and this one is
 * constructed. On the first active frame the weapons in the body's slots are split into ranged and
 * melee lists, and Invoke timers later raise startFighting and canUseMelee. Each frame the vehicle
 * then either drives in for a melee strike, when allowed, or holds a preferred distance, and once
 * fighting has started the ranged weapons aim from the horizontal gap and fire as soon as they
 * have reloaded.
 */
using System.Collections.Generic;
using UnityEngine;

public class AIController : MonoBehaviour
{
	private struct RangedInfo
	{
		public float minRange;
		public float maxRange;
		public float p_speed;
		public float p_falling;
	}

    /// <summary>
    /// Band of horizontal distance HoldDistance keeps: strictly inside 5 to 14 the vehicle gets
    /// direction 0, at 14 or more it drives forward, at 5 or less it backs off.
    /// </summary>
    float preferredMinDistance = 5f;
    float preferredMaxDistance = 14f;

    /// <summary>
    /// Seconds, picked at random in this range, before canUseMelee is raised again.
    /// </summary>
    float minMeleeAttackTime = 3f;
    float maxMeleeAttackTime = 13f;
    float minRamAttackTime = 2f;
    float maxRamAttackTime = 4f;

    /// <summary>
    /// Multiplier on the first melee weapon's length that gives its reach; a length of 2 gives 3
    /// units.
    /// </summary>
    float meleeAttackDistance = 1.5f;
    /// <summary>
    /// Distance range mapped onto the ranged weapons' slider, so 2 gives 0 and 20 gives 1.
    /// </summary>
    float rangedMinDistance = 2f;
    float rangedMaxDistance = 20f;
    float startFightingDelayMin = 2f;
    float startFightingDelayMax = 6f;
    float extraReloadTimeMultiplier = 0.3f;

    PlayerVehicle vehicle;
    PlayerVehicle playerVehicle;

    bool weaponCollected = false;
    float currMeleeAttackDistance = 0f;
    bool goingToUseMelee = false;
    bool canUseMelee = false;
    float currentDistance = 0f;

    bool startFighting = false;

    List<Ranged> rangeds = new List<Ranged>();
    List<Melee> melees = new List<Melee>();

	// Use this for initialization
	public void Init (PlayerVehicle vehicle, PlayerVehicle playerVehicle) {
        this.vehicle = vehicle;
        this.playerVehicle = playerVehicle;

        AIRandomCar randomizer = gameObject.AddComponent<AIRandomCar>();
        randomizer.Init(this, playerVehicle.data);
    }
	
    /// <summary>
    /// Callback from AIRandomCar once every detail load has finished; Update waits for
    /// vehicle.constructed, so the AI stays idle until this has run.
    /// </summary>
    public void OnCarRandomed(LitJson.JsonData data)
    {
        vehicle.Construct(data);
        vehicle.CalcLevel();
    }

    int CalcRating(LitJson.JsonData data)
    {
        int sum = 0;
        string key = data["b"].ToString();
        if (Laboratory.labData.ContainsKey(key))
        {
            sum += (int)Laboratory.labData[key]["r"];
        }
        foreach (string item in data["h"].Keys)
        {
            key = data["h"][item].ToString();
            if (Laboratory.labData.ContainsKey(key))
            {
                sum += (int)Laboratory.labData[key]["r"];
            }
        }
        return (Mathf.Max(1, sum - GameSettings.MinLevel));
    }

    /// <summary>
    /// Called from the first active Update, after construction has filled the slots; only the
    /// additional object in each slot is inspected. Returns without setting weaponCollected when
    /// the body is missing.
    /// </summary>
    void CollectWeapon()
    {
		if (!vehicle.body)
		{
			return;
		}
        weaponCollected = true;
        // Detect all weapon in vehicle
        foreach (BodySlot item in vehicle.body.slots)
        {
            if (item.additional)
            {
                if (item.additional is Ranged)
                {
                    rangeds.Add(item.additional as Ranged);
                }
                else if (item.additional is Melee)
                {
                    melees.Add(item.additional as Melee);
                }
            }
        }
        // starting during fight
        Invoke("StartFighting", Random.Range(startFightingDelayMin, startFightingDelayMax));
    }

    void StartFighting()
    {
        startFighting = true;
    }

	// Update is called once per frame
	void Update () {
        // Is fight in progress, check alive status
        if (MatchController.self.state != MatchState.InProgress || !vehicle.isAlive || !playerVehicle.isAlive || !vehicle.constructed)
        {
            return;
        }
        // Collect weapon ability and start attack melee after delay
        if (!weaponCollected)
        {
            CollectWeapon();
            // Invoke finds methods by their name string, so renaming SetCanUseMelee or the other
            // invoked methods stops these timers without a compile error.
            Invoke("SetCanUseMelee", Random.Range(minMeleeAttackTime, maxMeleeAttackTime));
        }
        // Calc distance between player and ai
        currentDistance = Mathf.Abs(playerVehicle.ForwardPoint.x - vehicle.ForwardPoint.x);
        // if going to use melee, attacking
        if (goingToUseMelee)
        {
            AttackingMelee();
        }
        // otherwhise attack melee after delay or hold distance
        else
        {
            if (canUseMelee && hasMeleeWeapon())
            {
                // Only melees[0] is ever used, and its reach is fixed here when the attack starts.
                currMeleeAttackDistance = melees[0].length * meleeAttackDistance;
                goingToUseMelee = true;
                canUseMelee = false;
                // is ram
                if (!melees[0].controllable)
                {
                    // A non-controllable melee weapon is handled as a ram: AttackingMelee keeps
                    // driving forward until this 2 to 4 second timer clears goingToUseMelee, and
                    // the next attempt is allowed after the full 4 seconds plus the usual 3 to 13.
                    Invoke("SetGoingToUseMelee", Random.Range(minRamAttackTime, maxRamAttackTime));
                    Invoke("SetCanUseMelee", maxRamAttackTime + Random.Range(minMeleeAttackTime, maxMeleeAttackTime));
                }
            }
            else
            {
                HoldDistance();
            }
        }

		if (startFighting)
		{
			UpdateRangedWeapons();
		}

    }

    /// <summary>
    /// Maps currentDistance linearly onto the slider: at 11 units (11 - 2) / 18 gives 0.5, and when
    /// the player is moving backward the offset doubles to 1.0. The result is not clamped here.
    /// Each alive weapon fires once its reloading time reads exactly 0, then gets a random extra
    /// reload of up to 30% of its AttackTime.
    /// </summary>
    private void UpdateRangedWeapons()
    {
        float delta = rangedMaxDistance - rangedMinDistance;
        float delta2 = currentDistance - rangedMinDistance;
        if (playerVehicle.IsMovingBackward)
        {
            delta2 *= 2;
        }
        float sliderPos = delta2 / delta;
        foreach (Ranged item in rangeds)
        {
            if (item && item.isAlive)
            {
                item.SetSliderValue(sliderPos);
                if(item.GetReloadingTime() == 0)
                {
                    item.Action();
                    item.extraReloadTime = Random.Range(0, item.AttackTime() * extraReloadTimeMultiplier);
                }
            }
        }

    }

    /// <summary>
    /// Drives forward while out of reach. Within reach a controllable weapon strikes once its
    /// reloading time is 0, then clears goingToUseMelee and schedules the next attempt; a ram keeps
    /// pushing forward until its timer ends the charge. If the melee weapon is gone, the attack is
    /// dropped.
    /// </summary>
    private void AttackingMelee()
    {
        if (currentDistance > currMeleeAttackDistance)
        {
            if (vehicle.currentMovingDirection != vehicle.Forward)
            {
                vehicle.MoveInDirection(vehicle.Forward);
            }
        }
        else
        {
            if (hasMeleeWeapon())
            {
                if (melees[0].controllable)
                {
                    if (currentDistance > currMeleeAttackDistance || melees[0].GetReloadingTime() != 0)
                    {
                        if (vehicle.currentMovingDirection != vehicle.Forward)
                        {
                            vehicle.MoveInDirection(vehicle.Forward);
                        }
                    }
                    else
                    {
                        melees[0].Action();
                        goingToUseMelee = false;
                        Invoke("SetCanUseMelee", Random.Range(minMeleeAttackTime, maxMeleeAttackTime));
                    }
                }
                else
                {
                    if (vehicle.currentMovingDirection != vehicle.Forward)
                        vehicle.MoveInDirection(vehicle.Forward);
                }
            }
            else
            {
                goingToUseMelee = false;
            }
        }
    }

    /// <summary>
    /// Even while holding distance, a controllable melee weapon strikes if the player is already
    /// within reach and it has reloaded.
    /// </summary>
    private void HoldDistance()
    {
        if (hasMeleeWeapon() && melees[0].controllable)
        {
            if (currentDistance <= melees[0].length*meleeAttackDistance && melees[0].GetReloadingTime() == 0)
            {
                melees[0].Action();
            }
        }
        if (currentDistance > preferredMinDistance && currentDistance < preferredMaxDistance)
        {
            vehicle.MoveInDirection(0);
        }
        else
        {
            if (currentDistance > preferredMinDistance)
            {
                if (vehicle.currentMovingDirection != vehicle.Forward)
                {
                    vehicle.MoveInDirection(vehicle.Forward);
                }
            }
            else
            {
                // When damage over time is applied the vehicle does not retreat when too close and
                // gets direction 0 instead.
                if (!MatchController.ApplyDamageOverTime)
                {
                    if (vehicle.currentMovingDirection != vehicle.Backward)
                    {
                        vehicle.MoveInDirection(vehicle.Backward);
                    }
                }
                else
                {
                    vehicle.MoveInDirection(0);
                }
            }
        }
    }

    /// <summary>
    /// The Unity boolean check on melees[0] also counts a destroyed weapon object as missing.
    /// </summary>
    private bool hasMeleeWeapon()
    {
        return melees.Count > 0 && melees[0] && melees[0].isAlive;
    }

    private void SetCanUseMelee()
    {
        canUseMelee = true;
    }

    /// <summary>
    /// Clears goingToUseMelee, which ends a ram charge started in Update.
    /// </summary>
    private void SetGoingToUseMelee()
    {
        goingToUseMelee = false;
    }
}
