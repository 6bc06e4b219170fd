/*
 * Assembles an AdminVehicle and a follow camera by hand from bundle-loaded parts, then checks
 * construction, weapon registration, firing, wheel motors and camera tracking. Part loads each
 * asset through a callback and steps frames until it arrives. Both objects are activated only
 * after every field is set.
 */
using GameServerStandIn;
using UnityEngine;
using Xunit;

public class BenchTests
{
    /// <summary>
    /// Unity's Object-to-bool conversion makes StepUntil wait until the callback has assigned a
    /// live object.
    /// </summary>
    static T Part<T>(string name) where T : Object
    {
        T part = null;
        BundlesManager.Load<T>(name, p => part = p);
        Scene.StepUntil(() => part);
        return part;
    }

    [Fact]
    public void ACarPutTogetherOnTheBenchIsBuiltRegistersItsControlsDrivesAndIsFollowedByTheCamera()
    {
        using (GameServer server = Scene.Start())
        {
            // Cleared first, so Assert.Single sees only this car's gun.
            AdminController.weapons.Clear();
            var car = Scene.Add<Rigidbody2D>("Bench car", null, false).gameObject.AddComponent<AdminVehicle>();
            car.bodyPrefab = Part<BodyBase>("body");
            // Only "w1" and "w2" get wheels, which gives the count of 2 checked below.
            foreach (var (slot, name) in new[] { ("w1", "wheel"), ("w2", "wheel"), ("d", "driver"), ("f", "flag"), ("g", "gun") })
                car.heirarchy[slot] = Part<Additional>(name);
            var camera = Scene.Add<Camera>("Bench camera", null, false);
            camera.tag = "MainCamera";
            var follow = camera.gameObject.AddComponent<CameraController>();
            follow.inAdmin = true;
            follow.vehicle = car;
            follow.boundL = Scene.Object("L", camera.transform).transform;
            follow.boundR = Scene.Object("R", camera.transform).transform;
            car.gameObject.SetActive(true);
            camera.gameObject.SetActive(true);
            Scene.StepUntil(() => car.constructed);

            // Instantiated parts carry a "(Clone)" suffix, so it is stripped before comparing.
            Assert.Equal("gun", car.body.FindPart("g").name.Replace("(Clone)", ""));
            Assert.Equal(2, car.wheels.Count);
            Additional gun = Assert.Single(AdminController.weapons);
            gun.Action();
            Assert.True(gun.GetReloadingTime() > 0);

            car.MoveInDirection(1);
            Assert.True(car.wheels.TrueForAll(w => w.useMotor && w.motor.motorSpeed == 10));
            // One step after moving the car to x = 3, the camera has followed to the same x.
            car.transform.position = new Vector3(3, 0, 0);
            Scene.Step();
            Assert.Equal(3, camera.transform.position.x);
        }
    }
}
