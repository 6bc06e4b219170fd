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
        MainMenu menu = Scene.Get<MainMenu>();
        if (bot) menu.BotMatch(0); else menu.TestCar(0);
        Scene.StepUntil(() => Scene.root && Scene.root.name == "War");
        MatchController match = Scene.Get<MatchController>();
        Scene.StepUntil(() => match.state == MatchState.InProgress, 20);
        return match;
    }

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
            Scene.Step(2);
            Assert.Equal(2, match.miniHealthBarsContainer.childCount);
            Scene.StepUntil(() => Scene.Get<Text>("Health1/Name").text != "");
            Assert.Equal("Tester 7 lvl", Scene.Get<Text>("Health0/Name").text);
            Assert.Equal("Dummy 7 lvl", Scene.Get<Text>("Health1/Name").text);
            Assert.Equal("ru", Scene.Get<Image>("Health0/Flag").sprite.name);

            Additional gun = player.body.FindPart("g");
            float reload = gun.GetReloadingTime();
            controls[0].Down();
            controls[0].Up();
            Assert.True(gun.GetReloadingTime() > reload);

            dummy.body.ApplyDamage(500);
            Scene.StepUntil(() => match.state == MatchState.Finished);
            Assert.False(dummy.isAlive);
            Assert.True(match.resultPanel.activeSelf);
            Assert.Equal("victory", match.resultText.phrase);
            Assert.Equal(0, (int)server.players[0].cars["1_1"]["wins"]);
            match.LeaveMatch();
            Scene.StepUntil(() => Scene.root && Scene.root.name == "Main" && Scene.Find("Menu").activeSelf);
        }
    }

    [Fact]
    public void ABotMatchBuildsARandomCarOfTheRatingsFightsAndReportsTheResult()
    {
        using (GameServer server = Scene.SignedIn())
        {
            MatchController match = Enter(server, true);
            PlayerVehicle bot = match.vehicles[1];
            Assert.NotNull(bot.GetComponent<AIController>());
            Assert.True(bot.constructed);
            Assert.Equal(match.vehicles[0].data["b"].ToString(), bot.data["b"].ToString());
            Additional gun = bot.body.FindPart("g");
            Scene.StepUntil(() => gun.GetReloadingTime() > 0, 20);
            Assert.Contains(Object.FindObjectsOfType<Projectile>(), p => p.name.StartsWith("Bullet"));

            match.vehicles[0].body.ApplyDamage(500);
            Scene.StepUntil(() => match.rewardText.text != "");
            Assert.Equal("defeat", match.resultText.phrase);
            Assert.Equal(980, (int)server.players[0].cars["1_1"]["mmr"]);
            Assert.Equal("+0", match.rewardText.text);
        }
    }

    [Fact]
    public void DrivingMovesByThePartsSpeedLimitedByAHoldAndFasterWithABoost()
    {
        using (GameServer server = Scene.SignedIn())
        {
            PlayerVehicle car = Enter(server, false).vehicles[0];
            car.MoveInDirection(car.Forward);
            Assert.Equal(-10, car.rigidbody2D.velocity.x);
            Assert.True(car.wheels.All(w => w.useMotor && w.motor.motorSpeed == -10));
            car.MoveInDirection(car.Backward);
            Assert.Equal(7, car.rigidbody2D.velocity.x, 3);
            Assert.True(car.IsMovingBackward);
            car.LimitMaxSpeed(3);
            Assert.Equal(3, car.rigidbody2D.velocity.x, 3);
            car.LimitMaxSpeed();
            var boost = new GameObject("Boost").AddComponent<ExhaustBase>();
            boost.acceleration = 0.5f;
            car.AddMod(boost);
            Assert.Equal(10.5f, car.rigidbody2D.velocity.x, 3);
            car.MoveInDirection(0);
            Assert.Equal(0, car.rigidbody2D.velocity.x);
        }
    }

    [Fact]
    public void APhraseFromTheMenuShowsOnTheDriversBubbleNotTooOften()
    {
        using (GameServer server = Scene.SignedIn())
        {
            MatchController match = Enter(server, false);
            PhraseButton[] buttons = match.phrasesMenu.GetComponentsInChildren<PhraseButton>(true);
            Assert.Equal(3, buttons.Length);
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

    [Fact]
    public void ARangedShotFliesHitsThroughArmourSticksToThePartOrMisses()
    {
        using (GameServer server = Scene.SignedIn())
        {
            MatchController match = Enter(server, false);
            PlayerVehicle dummy = match.vehicles[1];
            var gun = (Ranged)match.vehicles[0].body.FindPart("g");
            gun.SetSliderValue(1);
            gun.Action();
            Projectile shot = System.Array.Find(Object.FindObjectsOfType<Projectile>(), p => p.gameObject.activeInHierarchy);
            Vector3 start = shot.transform.position;
            Scene.Step(5);
            Assert.NotEqual(start, shot.transform.position);

            Collider2D body = dummy.body.GetComponent<Collider2D>();
            shot.SendMessage("OnTriggerEnter2D", body);
            Assert.True(dummy.body.currentAttributes[VehicleAttribute.Health] < 100);
            Assert.Equal(dummy.body.transform, shot.transform.parent);
            Scene.Step();
            Assert.Null(shot.GetComponent<Collider2D>());

            Scene.Step(150);
            gun.Action();
            Projectile second = System.Array.Find(Object.FindObjectsOfType<Projectile>(), p => p.gameObject.activeInHierarchy && p != shot && p.GetComponent<Collider2D>());
            var ground = Scene.Add<BoxCollider2D>("Ground");
            second.SendMessage("OnTriggerEnter2D", (Collider2D)ground);
            Assert.Contains(Object.FindObjectsOfType<FlyDamage>(), f => f.text.text == "miss");
            Assert.Equal(ground.transform, second.transform.parent);
        }
    }

    [Fact]
    public void AMeleeSwingsByRotationDamagesOnContactOnce()
    {
        using (GameServer server = Scene.SignedIn())
        {
            var car = server.players[0].cars["1_1"];
            car["details"]["saw"] = "1-1-0";
            car["car"]["h"]["g"] = "saw";
            Scene.Relogin();
            MatchController match = Enter(server, false);
            var saw = (Melee)match.vehicles[0].body.FindPart("g");
            WeaponControl control = match.controlsContainer.GetComponentInChildren<WeaponControl>(true);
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
}
