/*
 * Runs the battle scene. It builds the player's car from the current car and the enemy (a bot from
 * AIRandomCar in a bot match, the player's own car as a dummy in a test drive, the other player's
 * published car over Photon), starts the fight once both are built, gives the local car's parts
 * their controls and health bars, applies periodic damage after TimeBeforeDamage, ends the match
 * when a body dies, reports the result and shows it, and goes back to Main on LeaveMatch.
 */
using System.Collections.Generic;
using ExitGames.Client.Photon;
using LitJson;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Scene controller reached through the static self; vehicles[0] is always the local player's car
/// and vehicles[1] the enemy, so the list must hold at least two entries.
/// </summary>
public class MatchController : MonoBehaviour
{
    public static MatchController self;
    public static bool testMode;
    public static bool matchWithBot;
    public static bool simulateEnemy;
    public static bool isBattleScene;
    /// <summary>
    /// Stays false until the first PeriodicDamage tick and is reset in Awake and LeaveMatch,
    /// because statics outlive the scene.
    /// </summary>
    public static bool ApplyDamageOverTime;

    [Header("Vehicles: the player's first")]
    public List<PlayerVehicle> vehicles = new List<PlayerVehicle>();
    /// <summary>
    /// Paired with vehicles by index; a missing or null bar is skipped.
    /// </summary>
    public List<UIHealth> healthBars = new List<UIHealth>();
    [Header("Controls")]
    public Transform controlsContainer;
    public WeaponControl weaponControlPrefab;
    public MechControl mechControlPrefab;
    public JumpButton jumpButton;
    public PhrasesMenu phrasesMenu;
    public MiniHealthBar miniHealthBarPrefab;
    public Transform miniHealthBarsContainer;
    [Header("Result")]
    public GameObject resultPanel;
    public Localization resultText;
    public Text rewardText;

    [HideInInspector]
    public MatchState state;

    void Awake()
    {
        self = this;
        isBattleScene = true;
        ApplyDamageOverTime = false;
        // Neither a bot match nor inside a Photon room means a test drive, e.g. matchWithBot false
        // and inRoom false gives testMode true.
        testMode = !matchWithBot && !PhotonNetwork.inRoom;
        state = MatchState.Preparing;
    }

    void Start()
    {
        PlayerVehicle player = vehicles[0];
        PlayerVehicle enemy = vehicles[1];
        player.player = PhotonNetwork.player;
        // The flag bought for the current car, else an empty code.
        player.flagCode = Hangar.currentCarPurchases.ContainsKey("flag") ? Hangar.currentCarPurchases["flag"].ToString() : string.Empty;
        player.direction = VehicleOrientation.Left;
        enemy.direction = VehicleOrientation.Right;
        for (int i = 0; i < vehicles.Count; i++)
        {
            // Subscribed before any Construct call so that every finished build reaches
            // OnVehicleConstructed and OnDeath reaches the end of the match.
            vehicles[i].OnConstruct += OnVehicleConstructed;
            vehicles[i].OnDeath += OnVehicleDeath;
            if (i < healthBars.Count && healthBars[i])
            {
                healthBars[i].vehicle = vehicles[i];
                healthBars[i].gameObject.SetActive(true);
            }
        }
        if (CameraController.self)
        {
            CameraController.self.vehicle = player;
            CameraController.self.vehicle2 = enemy;
        }

        player.Construct(Hangar.currentCar["car"], true);
        if (matchWithBot)
        {
            // The enemy is not constructed here; AIController.Init receives the enemy and the
            // player.
            enemy.gameObject.AddComponent<AIController>().Init(enemy, player);
        }
        else if (testMode)
        {
            // A test drive fights a copy of the player's own current car.
            enemy.Construct(Hangar.currentCar["car"], true);
        }
        else
        {
            // Online, the local car is published as JSON under "vehicle"; enemies already in the
            // room are built now, later ones through the property-change callback.
            Hashtable published = new Hashtable();
            published["vehicle"] = Hangar.currentCar["car"].ToJson();
            PhotonNetwork.player.SetCustomProperties(published);
            foreach (PhotonPlayer other in PhotonNetwork.otherPlayers)
            {
                BuildEnemy(other);
            }
        }
    }

    /// <summary>
    /// PUN: a player's properties changed; the other player's car may be published after Start.
    /// </summary>
    void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps)
    {
        // PUN passes the changed player as the first element.
        BuildEnemy((PhotonPlayer)playerAndUpdatedProps[0]);
    }

    /// <summary>
    /// Builds the enemy from the other player's published car, once.
    /// </summary>
    void BuildEnemy(PhotonPlayer other)
    {
        PlayerVehicle enemy = vehicles[1];
        // Non-null data means the enemy is already built, so this runs once; the local player's
        // own property changes are ignored.
        if (other.IsLocal || enemy.data != null)
        {
            return;
        }
        enemy.player = other;
        // Without a published car the enemy keeps only its player; data stays null, so a later
        // property change retries the build.
        if (other.CustomProperties["vehicle"] != null)
        {
            enemy.Construct(JsonMapper.ToObject(other.CustomProperties["vehicle"].ToString()), true);
        }
    }

    void OnVehicleConstructed(VehicleBase vehicle)
    {
        // Mini bars start at the body and recurse through its slots.
        AddMiniHealthBars(vehicle.body);
        if (vehicle == vehicles[0] && vehicles[0].mechSuspensions.Count > 0)
        {
            // Only the local car gets this control, with the icon of its first mechanism
            // suspension.
            AddControl(weaponControlPrefab).Init(vehicle, vehicles[0].mechSuspensions[0].GetIcon());
        }
        // The second finished build starts the fight; the Preparing check keeps it from starting
        // twice.
        if (state == MatchState.Preparing && vehicles.TrueForAll(v => v.constructed))
        {
            StartFight();
        }
    }

    void AddMiniHealthBars(Additional part)
    {
        if (!part || !miniHealthBarPrefab) return;
        if (part.healthHolder && !part.immortal)
        {
            Utils.Instantiate(miniHealthBarPrefab, miniHealthBarsContainer ? miniHealthBarsContainer : transform).Init(part);
        }
        foreach (BodySlot slot in part.slots)
        {
            AddMiniHealthBars(slot.additional);
        }
    }

    void StartFight()
    {
        state = MatchState.InProgress;
        Gui.Loading(false);
        // First tick after TimeBeforeDamage, then every interval, floored at 0.1 s, so an interval
        // of 0 repeats every 0.1 s.
        InvokeRepeating("PeriodicDamage", GameSettings.TimeBeforeDamage, Mathf.Max(GameSettings.TimeDamageInterval, 0.1f));
    }

    void PeriodicDamage()
    {
        ApplyDamageOverTime = true;
        foreach (PlayerVehicle vehicle in vehicles)
        {
            // Only cars without a Photon player (a bot) or owned locally are damaged here, so each
            // client damages just its own side.
            if (vehicle.isAlive && (vehicle.player == null || vehicle.player.IsLocal))
            {
                vehicle.ApplyDamage(GameSettings.PeriodicDamage, null, true);
            }
        }
    }

    void OnVehicleDeath(VehicleBase vehicle)
    {
        // EndMatch sets Finished, so only the first death of a running fight counts.
        if (state != MatchState.InProgress) return;
        // A win when the dead car is not the player's.
        EndMatch(vehicle != vehicles[0]);
    }

    /// <summary>
    /// Stops the fight, reports the result (not in a test drive) and shows it.
    /// </summary>
    void EndMatch(bool win)
    {
        state = MatchState.Finished;
        CancelInvoke("PeriodicDamage");
        foreach (PlayerVehicle vehicle in vehicles)
        {
            // Direction 0 stops every car.
            vehicle.MoveInDirection(0);
        }
        if (resultPanel) resultPanel.SetActive(true);
        if (resultText) resultText.SetPhrase(win ? "victory" : "defeat");
        // Cleared until OnResult brings the reward.
        if (rewardText) rewardText.text = string.Empty;
        // Test drives report nothing; other matches send the car, outcome, bot flag and the
        // enemy's nickname.
        if (!testMode)
        {
            JsonData data = new JsonData();
            data["car"] = Hangar.SelectedCarID;
            data["win"] = win;
            data["bot"] = matchWithBot;
            data["enemy"] = vehicles[1].player != null ? vehicles[1].player.NickName : string.Empty;
            PHP.Request(PHPAction.WinGame, data, OnResult);
        }
    }

    void OnResult(JsonData response)
    {
        // The controller may already be destroyed when the reply arrives after leaving the scene.
        if (!this || !PHP.IsSuccess(response)) return;
        foreach (string key in new[] { "wins", "bot_wins", "mmr" })
        {
            if (response.ContainsKey(key))
            {
                // Counters the server returns are copied into the selected car's entry in
                // Core.cars.
                Core.cars[Hangar.SelectedCarID][key] = response[key];
            }
        }
        if (rewardText && response.ContainsKey("reward"))
        {
            rewardText.text = "+" + response["reward"];
        }
    }

    /// <summary>
    /// Gives up a fight still running (a loss), then goes back to the main scene.
    /// </summary>
    public void LeaveMatch()
    {
        // Leaving a running non-test fight reports it as a loss.
        if (state == MatchState.InProgress && !testMode)
        {
            EndMatch(false);
        }
        // Finished even when the fight never started, so deaths during unloading are ignored.
        state = MatchState.Finished;
        if (PhotonNetwork.inRoom)
        {
            PhotonNetwork.LeaveRoom();
        }
        // These statics outlive the scene and would carry into the next match.
        isBattleScene = false;
        matchWithBot = false;
        simulateEnemy = false;
        ApplyDamageOverTime = false;
        Gui.Loading(true, "loading");
        SceneManager.LoadScene("Main");
    }

    T AddControl<T>(T prefab) where T : Component
    {
        T control = Utils.Instantiate(prefab, controlsContainer, false, true, true);
        // The copy is activated explicitly after instantiating.
        control.gameObject.SetActive(true);
        return control;
    }

    public static void RegisterWeapon(Additional additional)
    {
        if (!self) return;
        // Mechanisms get their own control; every other part gets a weapon control.
        MechanismBase mech = additional as MechanismBase;
        if (mech)
        {
            self.AddControl(self.mechControlPrefab).Init(mech);
        }
        else
        {
            self.AddControl(self.weaponControlPrefab).Init(additional);
        }
    }

    public static void RegisterAccelerator(ExhaustBase exhaust)
    {
        if (!self) return;
        // Accelerators reuse the weapon control prefab.
        self.AddControl(self.weaponControlPrefab).Init(exhaust);
    }

    public static void RegisterJumper(Jumper jumper)
    {
        // The jump button stays hidden until a jumper registers.
        if (!self || !self.jumpButton) return;
        self.jumpButton.jumper = jumper;
        self.jumpButton.gameObject.SetActive(true);
    }

    public static void RegisterPhrases(List<Driver.Phrase> phrases)
    {
        if (!self || !self.phrasesMenu) return;
        // Phrases are set on the static menu only when this scene has one.
        PhrasesMenu.SetPhrases(phrases);
    }

    /// <summary>
    /// The local driver says the phrase.
    /// </summary>
    public static void SendPhrase(string phrase)
    {
        if (self && self.vehicles[0].driver)
        {
            self.vehicles[0].driver.Talk(phrase);
        }
    }

    public static PlayerVehicle GetEnemyCar(PlayerVehicle vehicle)
    {
        if (!self) return null;
        // Returns the other of the two cars; any car that is not vehicles[0] gets vehicles[0].
        return self.vehicles[0] == vehicle ? self.vehicles[1] : self.vehicles[0];
    }
}
