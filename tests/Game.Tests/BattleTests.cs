/*
 * Plays battles end to end against the in-memory GameServer. Each test gets the server from
 * Scene.SignedIn and disposes it when its using block ends. A test may first edit the first
 * player's car "1_1" on that server, then enters the battle scene from the main menu. It then
 * works parts through their on-screen controls, or by sending collision and trigger messages
 * straight to colliders. Time moves only through Scene.Step and Scene.StepUntil, so every wait is
 * a step count or a condition. The damage checks share one form: base damage times 1 - a/(1+a),
 * with a at 0.3 for car bodies, 0.48 for the shield and 0.12 for a wheel, so 7.5 against 0.3 takes
 * 7.5 × 0.769 = 5.77.
 */
using System.Linq;
using GameServerStandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class BattleTests
{
    /// <summary>Signed in, then into the battle scene from the main menu, both cars built.</summary>
    static MatchController Enter(GameServer server, bool bot)
    {
        // The bot flag picks BotMatch, whose opponent carries an AIController, over TestCar, the
        // drive against a dummy; both are given 0.
        MainMenu menu = Scene.Get<MainMenu>();
        if (bot) menu.BotMatch(0); else menu.TestCar(0);
        // Scene.Get runs only after War is the root, so the MatchController it finds is the
        // battle's; the second wait passes 20 to StepUntil.
        Scene.StepUntil(() => Scene.root && Scene.root.name == "War");
        MatchController match = Scene.Get<MatchController>();
        Scene.StepUntil(() => match.state == MatchState.InProgress, 20);
        return match;
    }

    /// <summary>Puts parts (slot, part, slot, part…) on the player's car and signs in again so the hangar has them.</summary>
    static void Equip(GameServer server, params string[] slotsAndParts)
    {
        // Edits the stored car in the server's memory, so the change reaches the game only through
        // the Relogin at the end; this is why Equip must run before Enter.
        var car = server.players[0].cars["1_1"];
        for (int i = 0; i < slotsAndParts.Length; i += 2)
        {
            // A new part is recorded as count 1, level 1, no research end, the count-level-end
            // form the server's lab code reads. A part already listed keeps its entry, so a test
            // can set a count of 2 beforehand.
            if (!car["details"].ContainsKey(slotsAndParts[i + 1])) car["details"][slotsAndParts[i + 1]] = "1-1-0";
            car["car"]["h"][slotsAndParts[i]] = slotsAndParts[i + 1];
        }
        Scene.Relogin();
    }

    /// <summary>The speed the wheel motors drive at.</summary>
    static float Motor(PlayerVehicle car) => car.wheels[0].motor.motorSpeed;

    /// <summary>The control the match gave a part, found by the part's icon.</summary>
    static WeaponControl Control(MatchController match, string part) =>
        match.controlsContainer.GetComponentsInChildren<WeaponControl>(true).Single(c => c.icon.sprite && c.icon.sprite.name == "ic_" + part);

    /// <summary>
    /// Down then Up in the same frame, with no OnValue or drag between, is a tap; tests that aim
    /// call the three steps themselves.
    /// </summary>
    static void Press(WeaponControl control)
    {
        control.Down();
        control.Up();
    }

    /// <summary>
    /// Reads the live Health attribute; the tests compare it against starting values of 100 for a
    /// body, 60 for the shield and 30 for a wheel.
    /// </summary>
    static float Health(Additional part) => part.currentAttributes[VehicleAttribute.Health];

    /// <summary>
    /// A test drive against a dummy sets MatchController.testMode. The default car has one part in
    /// slot g and so one control. The health bars name Tester and Dummy at level 7 with the ru
    /// flag, and the win is not written to the server: wins stays 0.
    /// </summary>
    [Fact]
    public void ATestDriveBuildsBothCarsGivesTheControlsRunsToAResultAndLeaves()
    {
        using (GameServer server = Scene.SignedIn())
        {
            MatchController match = Enter(server, false);
            PlayerVehicle player = match.vehicles[0], dummy = match.vehicles[1];
            Assert.True(MatchController.testMode);
            Assert.NotNull(player.body.FindPart("g"));
            Assert.NotNull(dummy.body.FindPart("g"));
            WeaponControl[] controls = match.controlsContainer.GetComponentsInChildren<WeaponControl>(true);
            Assert.Single(controls);
            // Two steps let both mini health bars be built; the names fill in later, hence the
            // wait on Health1.
            Scene.Step(2);
            Assert.Equal(2, match.miniHealthBarsContainer.childCount);
            Scene.StepUntil(() => Scene.Get<Text>("Health1/Name").text != "");
            Assert.Equal("Tester 7 lvl", Scene.Get<Text>("Health0/Name").text);
            Assert.Equal("Dummy 7 lvl", Scene.Get<Text>("Health1/Name").text);
            Assert.Equal("ru", Scene.Get<Image>("Health0/Flag").sprite.name);

            // 500 is more than the dummy body's 100, so this one call ends the match in a victory.
            dummy.body.ApplyDamage(500);
            Scene.StepUntil(() => match.state == MatchState.Finished);
            Assert.False(dummy.isAlive);
            Assert.True(match.resultPanel.activeSelf);
            Assert.Equal("victory", match.resultText.phrase);
            Assert.Equal(0, (int)server.players[0].cars["1_1"]["wins"]);
            // Leaving must bring back the Main root with its Menu object active.
            match.LeaveMatch();
            Scene.StepUntil(() => Scene.root && Scene.root.name == "Main" && Scene.Find("Menu").activeSelf);
        }
    }

    /// <summary>
    /// The bot's car is chosen from the ratings, but the test pins what it can: a saw in slot m,
    /// the player's body in b, and a part in g that fires Bullet projectiles.
    /// </summary>
    [Fact]
    public void ABotMatchBuildsARandomCarOfTheRatingsFightsAndReportsTheResult()
    {
        using (GameServer server = Scene.SignedIn())
        {
            MatchController match = Enter(server, true);
            PlayerVehicle bot = match.vehicles[1];
            Assert.NotNull(bot.GetComponent<AIController>());
            Assert.True(bot.constructed);
            Assert.Equal("saw", bot.data["h"]["m"].ToString());
            Assert.Equal(match.vehicles[0].data["b"].ToString(), bot.data["b"].ToString());
            Additional gun = bot.body.FindPart("g");
            // A reloading time above 0 shows the bot has fired; StepUntil is given 20 here.
            Scene.StepUntil(() => gun.GetReloadingTime() > 0, 20);
            Assert.Contains(Object.FindObjectsOfType<Projectile>(), p => p.name.StartsWith("Bullet"));
            // The bot steers by distance: at x 1 it backs away and at x -20 it comes forward, each
            // after a single step.
            bot.transform.position = new Vector3(1, 0, 0);
            Scene.Step();
            Assert.Equal(bot.Backward, bot.currentMovingDirection);
            bot.transform.position = new Vector3(-20, 0, 0);
            Scene.Step();
            Assert.Equal(bot.Forward, bot.currentMovingDirection);

            // Losing a bot match leaves the car's mmr on the server at 980 and shows a reward of
            // +0.
            match.vehicles[0].body.ApplyDamage(500);
            Scene.StepUntil(() => match.rewardText.text != "");
            Assert.Equal("defeat", match.resultText.phrase);
            Assert.Equal(980, (int)server.players[0].cars["1_1"]["mmr"]);
            Assert.Equal("+0", match.rewardText.text);
        }
    }

    /// <summary>
    /// Forward sets every motor to -10, so forward is a negative motor speed. Backward runs at 7,
    /// 70% of that with the opposite sign.
    /// </summary>
    [Fact]
    public void DrivingMovesByThePartsSpeedBackwardSlowerAndLimited()
    {
        using (GameServer server = Scene.SignedIn())
        {
            PlayerVehicle car = Enter(server, false).vehicles[0];
            car.MoveInDirection(car.Forward);
            Assert.True(car.wheels.All(w => w.useMotor && w.motor.motorSpeed == -10));
            car.MoveInDirection(car.Backward);
            Assert.Equal(7, Motor(car), 3);
            Assert.True(car.IsMovingBackward);
            // LimitMaxSpeed(3) caps the backward 7 at 3. The call with no argument lifts the cap
            // before the stop, and direction 0 turns every motor off and zeroes it.
            car.LimitMaxSpeed(3);
            Assert.Equal(3, Motor(car), 3);
            car.LimitMaxSpeed();
            car.MoveInDirection(0);
            Assert.True(car.wheels.All(w => !w.useMotor && w.motor.motorSpeed == 0));
        }
    }

    /// <summary>
    /// The boost raises the forward motor from -10 to -15, 1.5 times, and shows the first particle
    /// object. 55 steps later the speed is back at -10 and the smoke is off.
    /// </summary>
    [Fact]
    public void TheExhaustsControlBoostsTheSpeedForItsDurationWithSmoke()
    {
        using (GameServer server = Scene.SignedIn())
        {
            Equip(server, "e", "exhaust");
            MatchController match = Enter(server, false);
            PlayerVehicle car = match.vehicles[0];
            var exhaust = (ExhaustBase)car.body.FindPart("e");
            Assert.False(exhaust.particles[0].gameObject.activeSelf);
            car.MoveInDirection(car.Forward);
            Press(Control(match, "exhaust"));
            Assert.Equal(-15, Motor(car), 3);
            Assert.True(exhaust.particles[0].gameObject.activeSelf);
            Scene.Step(55);
            Assert.Equal(-10, Motor(car), 3);
            Assert.False(exhaust.particles[0].gameObject.activeSelf);
        }
    }

    /// <summary>
    /// There are five phrase buttons. After 300 steps a click shows Hello! in the driver's bubble
    /// and plays the hello clip. A second click right after leaves the bubble on Hello!, the limit
    /// the test name calls not too often.
    /// </summary>
    [Fact]
    public void APhraseFromTheMenuShowsOnTheDriversBubbleNotTooOften()
    {
        using (GameServer server = Scene.SignedIn())
        {
            MatchController match = Enter(server, false);
            PhraseButton[] buttons = match.phrasesMenu.GetComponentsInChildren<PhraseButton>(true);
            Assert.Equal(5, buttons.Length);
            Scene.Step(300);
            buttons[0].Click();
            Driver driver = match.vehicles[0].driver;
            Assert.True(driver.canvas.gameObject.activeSelf);
            DriverSpeach speech = driver.canvas.GetComponentInChildren<DriverSpeach>(true);
            Assert.Equal("Hello!", speech.text.text);
            Assert.Contains(Object.FindObjectsOfType<AudioSource>(), s => s.isPlaying && s.clip && s.clip.name == "hello");
            buttons[1].Click();
            Assert.Equal("Hello!", driver.canvas.GetComponentInChildren<DriverSpeach>(true).text.text);
        }
    }

    /// <summary>
    /// GameSettings.Instance is shared by every test. The shorter delay, the 0.5 interval and the
    /// damage of 30 are set on it, and the finally block puts back 60, 5 and 10 even when an
    /// assertion fails.
    /// </summary>
    [Fact]
    public void PeriodicDamageAfterTheDelayLowersTheHealthBarsUntilACarDies()
    {
        using (GameServer server = Scene.SignedIn())
        {
            GameSettings.Instance._timeBeforeDamage = 1;
            GameSettings.Instance._timeDamageInterval = 0.5f;
            GameSettings.Instance._periodicDamage = 30;
            try
            {
                MatchController match = Enter(server, false);
                ProgressBar bar = Scene.Get<ProgressBar>("Health1/Bar");
                // Waits first for the delay to switch ApplyDamageOverTime on, then for a tick that
                // leaves the dummy's bar between 0 and 100. The match then ends with the player's
                // car dead and a defeat.
                Scene.StepUntil(() => MatchController.ApplyDamageOverTime);
                Scene.StepUntil(() => bar.Value < 100 && bar.Value > 0);
                Scene.StepUntil(() => match.state == MatchState.Finished, 20);
                Assert.Equal("defeat", match.resultText.phrase);
                Assert.False(match.vehicles[0].isAlive);
            }
            finally
            {
                GameSettings.Instance._timeBeforeDamage = 60;
                GameSettings.Instance._timeDamageInterval = 5;
                GameSettings.Instance._periodicDamage = 10;
            }
        }
    }

    /// <summary>
    /// The collision is sent by hand with the player moving at -6 on x, towards the dummy. 7.5
    /// against 0.3 takes 5.77, leaving 94.23, while the floating number shows 8. Sending the same
    /// collision again changes nothing.
    /// </summary>
    [Fact]
    public void RammingWithTheBodyDamagesTheEnemyThroughItsArmourAndShowsTheNumber()
    {
        using (GameServer server = Scene.SignedIn())
        {
            MatchController match = Enter(server, false);
            PlayerVehicle player = match.vehicles[0], dummy = match.vehicles[1];
            player.rigidbody2D.velocity = new Vector2(-6, 0);
            var hit = new Collision2D { collider = dummy.body.GetComponent<Collider2D>(), contacts = new[] { new ContactPoint2D { point = new Vector2(0, 0) } } };
            player.body.gameObject.SendMessage("OnCollisionEnter2D", hit);
            float health = dummy.body.currentAttributes[VehicleAttribute.Health];
            Assert.Equal(100 - 7.5f * (1 - 0.3f / 1.3f), health, 3);
            Assert.Contains(Object.FindObjectsOfType<FlyDamage>(), f => f.text.text == "8");
            player.body.gameObject.SendMessage("OnCollisionEnter2D", hit);
            Assert.Equal(health, dummy.body.currentAttributes[VehicleAttribute.Health]);
        }
    }

    /// <summary>
    /// OnValue(1) moves the aim slider to its end before Up. The gun is not reloading until Action
    /// fires it, and the shot leaves with a force of 20.
    /// </summary>
    [Fact]
    public void ARangedShotAimedByTheSliderFliesHitsThroughArmourSticksToThePartOrMisses()
    {
        using (GameServer server = Scene.SignedIn())
        {
            MatchController match = Enter(server, false);
            PlayerVehicle dummy = match.vehicles[1];
            var gun = (Ranged)match.vehicles[0].body.FindPart("g");
            WeaponControl control = Control(match, "gun");
            control.Down();
            control.OnValue(1);
            control.Up();
            Assert.Equal(0, gun.GetReloadingTime());
            gun.Action();
            Projectile shot = System.Array.Find(Object.FindObjectsOfType<Projectile>(), p => p.gameObject.activeInHierarchy);
            Assert.Equal(20, shot.force);
            Vector3 start = shot.transform.position;
            Scene.Step(5);
            Assert.NotEqual(start, shot.transform.position);

            Collider2D body = dummy.body.GetComponent<Collider2D>();
            // A hit on the body lowers its health and parents the shot to the body, so it sticks.
            // One step later the shot's collider is gone, so it cannot hit again.
            shot.SendMessage("OnTriggerEnter2D", body);
            Assert.True(dummy.body.currentAttributes[VehicleAttribute.Health] < 100);
            Assert.Equal(dummy.body.transform, shot.transform.parent);
            Scene.Step();
            Assert.Null(shot.GetComponent<Collider2D>());

            // 150 steps cover the reload. The second shot is told apart from the first by still
            // having a collider.
            Scene.Step(150);
            gun.Action();
            Projectile second = System.Array.Find(Object.FindObjectsOfType<Projectile>(), p => p.gameObject.activeInHierarchy && p != shot && p.GetComponent<Collider2D>());
            // A collider named Ground counts as a miss: the miss text appears and the shot sticks
            // to the ground.
            var ground = Scene.Add<BoxCollider2D>("Ground");
            second.SendMessage("OnTriggerEnter2D", (Collider2D)ground);
            Assert.Contains(Object.FindObjectsOfType<FlyDamage>(), f => f.text.text == "miss");
            Assert.Equal(ground.transform, second.transform.parent);
        }
    }

    /// <summary>
    /// After a tap and 2 steps the saw's angle lies strictly between its min and max, mid-swing.
    /// One contact takes 15 × 0.769 = 11.54, leaving 88.46; a second contact takes nothing.
    /// </summary>
    [Fact]
    public void AMeleeSwingsByRotationDamagesOnContactOnce()
    {
        using (GameServer server = Scene.SignedIn())
        {
            Equip(server, "g", "saw");
            MatchController match = Enter(server, false);
            var saw = (Melee)match.vehicles[0].body.FindPart("g");
            WeaponControl control = Control(match, "saw");
            control.Down();
            control.Up();
            Scene.Step(2);
            Assert.True(saw.currentAngle > saw.minAngle && saw.currentAngle < saw.maxAngle);
            Collider2D enemy = match.vehicles[1].body.GetComponent<Collider2D>();
            saw.gameObject.SendMessage("OnTriggerEnter2D", enemy);
            float health = match.vehicles[1].body.currentAttributes[VehicleAttribute.Health];
            Assert.Equal(100 - 15 * (1 - 0.3f / 1.3f), health, 3);
            saw.gameObject.SendMessage("OnTriggerEnter2D", enemy);
            Assert.Equal(health, match.vehicles[1].body.currentAttributes[VehicleAttribute.Health]);
        }
    }

    /// <summary>
    /// A tap sets the animator's Shot flag with Speed 2. Two contacts take 10 × 0.769 = 7.69 only
    /// once, leaving 92.31. 15 steps on, the swing turns back (Reverse) and shows no miss, because
    /// it hit.
    /// </summary>
    [Fact]
    public void AnAnimatedMeleeSwingsOnItsControlHitsOnceAndShowsAMissWhenASwingEndsEmpty()
    {
        using (GameServer server = Scene.SignedIn())
        {
            Equip(server, "g", "axe");
            MatchController match = Enter(server, false);
            PlayerVehicle dummy = match.vehicles[1];
            var axe = (Melee)match.vehicles[0].body.FindPart("g");
            WeaponControl control = Control(match, "axe");
            Press(control);
            Assert.True((bool)axe.animator.parameters["Shot"]);
            Assert.Equal(2, (float)axe.animator.parameters["Speed"]);
            Collider2D enemy = dummy.body.GetComponent<Collider2D>();
            axe.gameObject.SendMessage("OnTriggerEnter2D", enemy);
            axe.gameObject.SendMessage("OnTriggerEnter2D", enemy);
            Assert.Equal(100 - 10 * (1 - 0.3f / 1.3f), Health(dummy.body), 3);
            Scene.Step(15);
            Assert.True((bool)axe.animator.parameters["Reverse"]);
            Assert.DoesNotContain(Object.FindObjectsOfType<FlyDamage>(), f => f.text.text == "miss");

            // After 30 more steps, a second tap plays Attack and then Idle by hand with no contact
            // between them, so that swing ends empty and shows miss.
            Scene.Step(30);
            Press(control);
            axe.animator.Play("Attack");
            Scene.Step();
            axe.animator.Play("Idle");
            Scene.Step();
            Assert.Contains(Object.FindObjectsOfType<FlyDamage>(), f => f.text.text == "miss");
        }
    }

    /// <summary>
    /// The ram in slot m adds no control of its own; the single control is the default part's.
    /// </summary>
    [Fact]
    public void ARamDamagesByTheCarsSpeedTowardsTheEnemyAndNotWhenBackingIntoIt()
    {
        using (GameServer server = Scene.SignedIn())
        {
            Equip(server, "m", "ram");
            MatchController match = Enter(server, false);
            PlayerVehicle player = match.vehicles[0], dummy = match.vehicles[1];
            Assert.Single(match.controlsContainer.GetComponentsInChildren<WeaponControl>(true));
            GameObject ram = player.body.FindPart("m").gameObject;
            Collider2D enemy = dummy.body.GetComponent<Collider2D>();
            // Moves the car by perFrame on x over two steps so the ram has a motion to read a
            // speed from. Forward is negative x here, so +0.12 is backing.
            void Drive(float perFrame)
            {
                for (int i = 0; i < 2; i++)
                {
                    player.transform.position += new Vector3(perFrame, 0, 0);
                    Scene.Step();
                }
            }
            Drive(0.12f);
            ram.SendMessage("OnTriggerEnter2D", enemy);
            Assert.Equal(100, Health(dummy.body));
            // Driving towards the enemy, the hit takes 12.5 × 0.769 = 9.62, leaving 90.38, and an
            // immediate second contact takes nothing.
            Drive(-0.12f);
            ram.SendMessage("OnTriggerEnter2D", enemy);
            Assert.Equal(100 - 12.5f * (1 - 0.3f / 1.3f), Health(dummy.body), 3);
            ram.SendMessage("OnTriggerEnter2D", enemy);
            Assert.Equal(100 - 12.5f * (1 - 0.3f / 1.3f), Health(dummy.body), 3);

            // The speed is now read from a Tip child 0.5 ahead, and more than 1.1 seconds of game
            // time pass after the first hit. The same drive then hits again for another 9.62,
            // leaving 80.77.
            Melee melee = ram.GetComponent<Melee>();
            melee.velocityPart = Scene.Object("Tip", ram.transform).transform;
            melee.velocityPart.localPosition = new Vector3(0.5f, 0, 0);
            float hitAt = Time.time;
            Scene.StepUntil(() => Time.time > hitAt + 1.1f);
            Drive(-0.12f);
            ram.SendMessage("OnTriggerEnter2D", enemy);
            Assert.Equal(100 - 2 * 12.5f * (1 - 0.3f / 1.3f), Health(dummy.body), 3);
        }
    }

    /// <summary>
    /// 100 damage destroys the gun. It is unparented, so it falls off, and FindPart no longer finds
    /// slot g. A step later its control is hidden, while the car and the match go on.
    /// </summary>
    [Fact]
    public void ADestroyedPartFallsOffAndItsControlGoesWhileTheCarLivesOn()
    {
        using (GameServer server = Scene.SignedIn())
        {
            MatchController match = Enter(server, false);
            PlayerVehicle player = match.vehicles[0];
            Additional gun = player.body.FindPart("g");
            WeaponControl control = Control(match, "gun");
            gun.ApplyDamage(100);
            Assert.False(gun.isAlive);
            Assert.Null(gun.transform.parent);
            Assert.Null(player.body.FindPart("g"));
            Scene.Step();
            Assert.False(control.gameObject.activeSelf);
            Assert.True(player.isAlive);
            Assert.Equal(MatchState.InProgress, match.state);
        }
    }

    /// <summary>
    /// body2, and counts of 2 for mechsusp and wheel, are set before Equip so the car owns two of
    /// each for slots s1 and s2 with their wheels. Equip keeps these 2-1-0 entries because they
    /// already exist.
    /// </summary>
    [Fact]
    public void AMechanismSuspensionGetsTheCarsSliderControlThatRaisesItsLegsOverTime()
    {
        using (GameServer server = Scene.SignedIn())
        {
            var owned = server.players[0].cars["1_1"];
            owned["car"]["b"] = "body2";
            owned["details"]["body2"] = "1-1-0";
            owned["details"]["mechsusp"] = owned["details"]["wheel"] = "2-1-0";
            Equip(server, "s1", "mechsusp", "s1-w", "wheel", "s2", "mechsusp", "s2-w", "wheel");
            MatchController match = Enter(server, false);
            PlayerVehicle car = match.vehicles[0];
            Assert.Equal(2, car.mechSuspensions.Count);
            Assert.Equal(2, car.wheels.Count);
            WeaponControl control = Control(match, "mechsusp");
            // The slider at 0.5 drives the legs' Idle animation over time. Five steps in, its
            // normalised time is 0.1, and the wait ends when the second leg reaches 0.5, the
            // slider's value.
            control.Down();
            control.OnValue(0.5f);
            control.Up();
            Scene.Step(5);
            AnimatorStateInfo legs = car.mechSuspensions[0].animator.GetCurrentAnimatorStateInfo(0);
            Assert.Equal(Animator.StringToHash("Idle"), legs.shortNameHash);
            Assert.Equal(0.1f, legs.normalizedTime, 3);
            Scene.StepUntil(() => car.mechSuspensions[1].animator.GetCurrentAnimatorStateInfo(0).normalizedTime == 0.5f);
        }
    }

    /// <summary>
    /// The thrown bomb is the active BombProjectile with no parent. It is moved onto the dummy and
    /// touches a Ground collider, and nothing is damaged until it is destroyed. Then the dummy body
    /// has lost 20 × 0.769 = 15.38 (84.62) and its shield 20 × 0.676 = 13.51 of 60 (46.49), while
    /// the player's body is untouched.
    /// </summary>
    [Fact]
    public void ABombExplodesAfterItsDelayDamagingEachPartInItsRadiusOnceAShieldByItsArmour()
    {
        using (GameServer server = Scene.SignedIn())
        {
            Equip(server, "g", "bomb", "m", "shield");
            MatchController match = Enter(server, false);
            PlayerVehicle player = match.vehicles[0], dummy = match.vehicles[1];
            Press(Control(match, "bomb"));
            BombProjectile bomb = System.Array.Find(Object.FindObjectsOfType<BombProjectile>(), b => b.gameObject.activeInHierarchy && b.transform.parent == null);
            bomb.transform.position = dummy.body.transform.position;
            var ground = Scene.Add<BoxCollider2D>("Ground");
            bomb.SendMessage("OnTriggerEnter2D", (Collider2D)ground);
            Additional shield = dummy.body.FindPart("m");
            Assert.Equal(100, Health(dummy.body));
            // !bomb turns true once Unity has destroyed the object.
            Scene.StepUntil(() => !bomb);
            Assert.Equal(100 - 20 * (1 - 0.3f / 1.3f), Health(dummy.body), 3);
            Assert.Equal(60 - 20 * (1 - 0.48f / 1.48f), Health(shield), 3);
            Assert.Equal(100, Health(player.body));
        }
    }

    /// <summary>
    /// The hook hits the dummy's w1 wheel, 30 health, for 6 × (1 - 0.12/1.12) = 5.36, leaving
    /// 24.64, and hangs on the wheel. While hooked, reversing gives a motor speed of 0 instead of
    /// 7. Over 50 steps the wheel keeps losing health; 150 steps later the motor is back at 7 and
    /// the health stays put.
    /// </summary>
    [Fact]
    public void AHarpoonHoldsTheEnemyOnItsChainDamagesWhilePullingBackAndLetsGo()
    {
        using (GameServer server = Scene.SignedIn())
        {
            Equip(server, "g", "garpun");
            MatchController match = Enter(server, false);
            PlayerVehicle player = match.vehicles[0], dummy = match.vehicles[1];
            Press(Control(match, "garpun"));
            GarpunProjectile hook = System.Array.Find(Object.FindObjectsOfType<GarpunProjectile>(), h => h.transform.parent == null);
            Vector3 start = hook.transform.position;
            Scene.Step(3);
            Assert.NotEqual(start, hook.transform.position);
            Additional wheel = dummy.body.FindPart("w1");
            hook.SendMessage("OnTriggerEnter2D", wheel.GetComponent<Collider2D>());
            float hit = Health(wheel);
            Assert.Equal(30 - 6 * (1 - 0.12f / 1.12f), hit, 3);
            Assert.Equal(wheel.transform, hook.transform.parent);
            player.MoveInDirection(player.Backward);
            Assert.Equal(0, Motor(player));
            Scene.Step(50);
            Assert.True(Health(wheel) < hit);
            Scene.Step(150);
            Assert.Equal(7, Motor(player), 3);
            float released = Health(wheel);
            Scene.Step(50);
            Assert.Equal(released, Health(wheel));
        }
    }

    /// <summary>
    /// A contact before the tap does nothing. After it, one contact takes 12 × 0.769 = 9.23,
    /// leaving 90.77, and sends the dummy upward; a further contact takes nothing.
    /// </summary>
    [Fact]
    public void ACutterUsedKnocksTheEnemyUpAndDamagesItOnceOnContact()
    {
        using (GameServer server = Scene.SignedIn())
        {
            Equip(server, "g", "podsekatel");
            MatchController match = Enter(server, false);
            PlayerVehicle dummy = match.vehicles[1];
            GameObject cutter = match.vehicles[0].body.FindPart("g").gameObject;
            Collider2D enemy = dummy.body.GetComponent<Collider2D>();
            cutter.SendMessage("OnTriggerEnter2D", enemy);
            Assert.Equal(100, Health(dummy.body));
            Press(Control(match, "podsekatel"));
            cutter.SendMessage("OnTriggerEnter2D", enemy);
            Assert.Equal(100 - 12 * (1 - 0.3f / 1.3f), Health(dummy.body), 3);
            Assert.True(dummy.rigidbody2D.velocity.y > 0);
            cutter.SendMessage("OnTriggerEnter2D", enemy);
            Assert.Equal(100 - 12 * (1 - 0.3f / 1.3f), Health(dummy.body), 3);
        }
    }

    /// <summary>
    /// The push sets the x velocity to -8 / mass, an impulse of 8 towards negative x, with the
    /// flame shown. 30 steps later the flame is off, and a second tap still leaves -8 / mass rather
    /// than -16 / mass.
    /// </summary>
    [Fact]
    public void ARocketPushesTheCarForwardWithItsFlameOncePerReload()
    {
        using (GameServer server = Scene.SignedIn())
        {
            Equip(server, "r", "rocket");
            MatchController match = Enter(server, false);
            PlayerVehicle car = match.vehicles[0];
            var rocket = (Rocket)car.body.FindPart("r");
            WeaponControl control = Control(match, "rocket");
            Press(control);
            Assert.Equal(-8 / car.rigidbody2D.mass, car.rigidbody2D.velocity.x, 3);
            Assert.True(rocket.fx.activeSelf);
            Scene.Step(30);
            Assert.False(rocket.fx.activeSelf);
            Press(control);
            Assert.Equal(-8 / car.rigidbody2D.mass, car.rigidbody2D.velocity.x, 3);
        }
    }

    /// <summary>
    /// The first tap starts the lift (Active, upward speed) and the second stops it; for 5 steps
    /// after that the vertical speed stays as it was. Stopped after about 10 steps, the copter is
    /// ready again (reload 0) after 15 more.
    /// </summary>
    [Fact]
    public void ACopterLiftsTheCarUntilStoppedAndReloadsSoonerWhenStoppedEarly()
    {
        using (GameServer server = Scene.SignedIn())
        {
            Equip(server, "g", "copter");
            MatchController match = Enter(server, false);
            PlayerVehicle car = match.vehicles[0];
            var copter = (Copter)car.body.FindPart("g");
            WeaponControl control = Control(match, "copter");
            Press(control);
            Scene.Step(5);
            Assert.True(car.rigidbody2D.velocity.y > 0);
            Assert.True((bool)copter.animator.parameters["Active"]);
            Press(control);
            Assert.False((bool)copter.animator.parameters["Active"]);
            float lift = car.rigidbody2D.velocity.y;
            Scene.Step(5);
            Assert.Equal(lift, car.rigidbody2D.velocity.y);
            Scene.Step(15);
            Assert.Equal(0, copter.GetReloadingTime());
        }
    }

    /// <summary>
    /// The jump button shows only with a jumper. After the press the car keeps its height for 5
    /// steps, then rises while kinematic. It lands at y + 2 once kinematic is off, with the
    /// button's reload fill started.
    /// </summary>
    [Fact]
    public void TheJumpButtonLiftsTheCarByTheJumpersHeightAfterItsDelayAndLandsIt()
    {
        using (GameServer server = Scene.SignedIn())
        {
            Equip(server, "j", "jumper");
            MatchController match = Enter(server, false);
            PlayerVehicle car = match.vehicles[0];
            Assert.True(match.jumpButton.gameObject.activeSelf);
            float y = car.transform.position.y;
            match.jumpButton.Action();
            Scene.Step(5);
            Assert.Equal(y, car.transform.position.y);
            Scene.StepUntil(() => car.transform.position.y > y + 1);
            Assert.True(car.rigidbody2D.isKinematic);
            Scene.StepUntil(() => !car.rigidbody2D.isKinematic);
            Assert.Equal(y + 2, car.transform.position.y, 3);
            Assert.True(match.jumpButton.reload.fillAmount > 0);
        }
    }

    /// <summary>
    /// The control's screen centre is taken with Camera.main after one step. Dragging 50 pixels
    /// left and down from it turns the arm to 26.36° and extends it to x -1 over 30 steps. A tap
    /// without a drag then fires the gun in slot g-g, and a step later the control shows its
    /// reload.
    /// </summary>
    [Fact]
    public void AMechanismArmIsSteeredByItsControlAndATapFiresTheWeaponItCarries()
    {
        using (GameServer server = Scene.SignedIn())
        {
            Equip(server, "g", "mech", "g-g", "gun");
            MatchController match = Enter(server, false);
            var mech = (MechanismBase)match.vehicles[0].body.FindPart("g");
            Additional gun = match.vehicles[0].body.FindPart("g-g");
            MechControl control = match.controlsContainer.GetComponentInChildren<MechControl>(true);
            Scene.Step();
            Vector3 centre = Camera.main.WorldToScreenPoint(control.transform.position);
            control.Down();
            control.OnDrag(new UnityEngine.EventSystems.PointerEventData { position = new Vector2(centre.x - 50, centre.y - 50) });
            control.Up();
            Scene.Step(30);
            Assert.Equal(26.36f, mech.rotatable.localRotation.eulerAngles.z, 1);
            Assert.Equal(-1, mech.extendable.localPosition.x, 2);
            Assert.Equal(0, gun.GetReloadingTime());
            control.Down();
            control.Up();
            Assert.True(gun.GetReloadingTime() > 0);
            Scene.Step();
            Assert.True(control.reload.fillAmount > 0);
        }
    }

    /// <summary>
    /// The bot's saw is in slot m. Once the bot drives forward, which StepUntil is given 20 for,
    /// the saw is still idle; placed at x 1.5, the bot swings it and the reloading time rises above
    /// 0.
    /// </summary>
    [Fact]
    public void TheBotWithAMeleeDrivesCloseAfterADelayAndSwingsIt()
    {
        using (GameServer server = Scene.SignedIn())
        {
            Equip(server, "m", "saw");
            MatchController match = Enter(server, true);
            PlayerVehicle bot = match.vehicles[1];
            var saw = (Melee)bot.body.FindPart("m");
            Scene.StepUntil(() => bot.currentMovingDirection == bot.Forward, 20);
            Assert.Equal(0, saw.GetReloadingTime());
            bot.transform.position = new Vector3(1.5f, 0, 0);
            Scene.StepUntil(() => saw.GetReloadingTime() > 0);
        }
    }

    /// <summary>
    /// At the start the camera sits at x 0 with size 14. With the player moved to x 25, one step
    /// frames both cars at x 10 and size 30, and a hill repeats at x 33. SetFX(false), called on a
    /// SettingsMenu added to the scene, has turned off each repeater's first fx object.
    /// </summary>
    [Fact]
    public void TheCameraFramesBothCarsTheBackgroundRepeatsAroundItAndTheFxSettingSwitchesIt()
    {
        using (GameServer server = Scene.SignedIn())
        {
            MatchController match = Enter(server, false);
            CameraController camera = CameraController.self;
            Scene.Step();
            Assert.Equal(0, camera.transform.position.x, 3);
            Assert.Equal(14, camera.size, 2);
            Transform background = Scene.Find("Environment").transform;
            Assert.All(background.GetComponentsInChildren<ParallaxRepeater>(true), h => Assert.True(h.fx[0].activeSelf));
            Scene.Add<SettingsMenu>("Settings").SetFX(false);
            match.vehicles[0].transform.position = new Vector3(25, 0, 0);
            Scene.Step();
            Assert.Equal(10, camera.transform.position.x, 3);
            Assert.Equal(30, camera.size, 2);
            ParallaxRepeater[] hills = background.GetComponentsInChildren<ParallaxRepeater>(true);
            Assert.Contains(hills, h => h.transform.position.x == 33);
            Assert.All(hills, h => Assert.False(h.fx[0].activeSelf));
        }
    }
}
