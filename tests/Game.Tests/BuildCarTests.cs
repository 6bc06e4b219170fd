using System.Linq;
using GameServerStandIn;
using LitJson;
using UnityEngine;
using Xunit;

public class BuildCarTests
{
    /// <summary>
    /// Finds a hangar item by key within a category, including inactive children, and throws if
    /// there is none.
    /// </summary>
    static HangarItem Item(int category, string key) =>
        Hangar.self.categories[category].GetComponentsInChildren<HangarItem>(true).First(i => i.key == key);

    /// <summary>
    /// Tap point just above a part, used for the gun slot; Below, 0.3 units down, is used for the
    /// wheel slot, and the asserts show each tap selects that part.
    /// </summary>
    static Vector3 Above(Additional part) => part.transform.position + new Vector3(0, 0.45f, 0);

    static Vector3 Below(Additional part) => part.transform.position - new Vector3(0, 0.3f, 0);

    [Fact]
    public void PartsAreTakenOffAndPlacedOnTheCarByTouchAndNotWhileWaitingForABattle()
    {
        using (GameServer server = Scene.SignedIn())
        {
            HangarCategory bodies = Hangar.self.categories[0];
            HangarItem body = Item(0, "body");
            Assert.Equal("2 lvl", body.level.text);
            Assert.Equal(4, bodies.transform.childCount);
            // Of the four children of the body category, two are items with an empty key, so the
            // list holds filler entries beside the real ones.
            Assert.Equal(2, bodies.GetComponentsInChildren<HangarItem>(true).Count(i => string.IsNullOrEmpty(i.key)));

            PreviewVehicle car = Hangar.self.editingVehicle;
            Assert.Equal("7 lvl", Hangar.self.carLevel.text);
            Additional gun = car.body.FindPart("g");
            Scene.Tap(Above(gun));
            Assert.Equal(gun, Hangar.activeDetail);
            Assert.True(Hangar.self.removeDetailButton.gameObject.activeSelf);
            Hangar.self.RemoveActiveDetail();
            Scene.Step(2);
            // Removing the gun writes "0" into slot g and returns it to stock, raising its free
            // count to 1.
            Assert.Equal("0", Hangar.editedCar["car"]["h"]["g"].ToString());
            Assert.Equal(1, Hangar.currentDetails["gun"].currentCount);

            Item(1, "gun").Click();
            Scene.Step(2);
            Additional shown = car.body.FindPart("g");
            // Clicking the list item only previews the gun as a temporary, highlighted part; the
            // info button shows, and the sell button stays hidden.
            Assert.True(shown.temporal && shown.hightlighted);
            Assert.True(Hangar.self.btnInfo.activeSelf);
            Assert.False(Hangar.self.btnSell.activeSelf);

            Scene.Tap(Above(shown));
            // A second tap on the preview places it. The loop waits for the car to rebuild with a
            // non-temporary part in slot g, after which the slot holds "gun" and no free copies
            // remain.
            Scene.StepUntil(() => car.constructed && car.body.FindPart("g") && !car.body.FindPart("g").temporal);
            Assert.Equal("gun", Hangar.editedCar["car"]["h"]["g"].ToString());
            Assert.Equal(0, Hangar.currentDetails["gun"].currentCount);
            Assert.True(Hangar.carEdited);
            Assert.True(car.IsFinished());

            Additional wheel = car.body.FindPart("w1");
            Scene.Tap(Below(wheel));
            Assert.Equal(wheel, Hangar.activeDetail);
            Hangar.self.RemoveActiveDetail();
            Scene.Step(2);
            Assert.Equal("0", Hangar.editedCar["car"]["h"]["w1"].ToString());
            Item(2, "wheel").Click();
            Scene.Step(2);
            Scene.Tap(Below(car.body.FindPart("w1")));
            Scene.StepUntil(() => car.constructed && car.body.FindPart("w1") && !car.body.FindPart("w1").temporal);
            Assert.Equal("wheel", Hangar.editedCar["car"]["h"]["w1"].ToString());

            // Once a room is being created, the editor refuses changes, shows the message and
            // leaves no part selected.
            PhotonNetwork.ConnectUsingSettings("1");
            Scene.StepUntil(() => PhotonNetwork.connected);
            PhotonNetwork.CreateRoom("room", new RoomOptions { MaxPlayers = 2 }, null);
            Item(0, "body").Click();
            Assert.Equal("You cannot edit the car while waiting for a battle", Scene.Message);
            Assert.Null(Hangar.selectedDetail);
        }
    }

    [Fact]
    public void SavingSendsTheCarAppliesTheRatingAndPutsBackACarTheServerRefuses()
    {
        using (GameServer server = Scene.SignedIn())
        {
            JsonData serverCar = server.players[0].cars["1_1"];
            Hangar.self.editingVehicleTitle.text = "Speedy";
            // Renaming stores the draft in PlayerPrefs at once, before any save.
            Assert.Contains("Speedy", PlayerPrefs.GetString("edited_cars_1"));
            string url = GameSettings.Instance._phpUrl;
            // Port 1 on the loopback address does not answer, so this save ends in the connection
            // error dialog; the real address is restored before Yes is pressed.
            GameSettings.Instance._phpUrl = "http://127.0.0.1:1/";
            Hangar.self.SaveCar();
            Scene.StepUntil(() => Scene.Message == Localization.Get("er_connection"));
            GameSettings.Instance._phpUrl = url;
            Scene.Yes();
            serverCar["rating"] = 0;
            Hangar.self.SaveCar();
            Scene.StepUntil(() => !Hangar.carEdited);
            Assert.Equal("Speedy", serverCar["title"].ToString());
            // After the successful save, the client's rating for the car is 7, not the 0 just put
            // on the server copy, and the draft key is gone.
            Assert.Equal(7, (int)Core.cars["1_1"]["rating"]);
            Assert.False(PlayerPrefs.HasKey("edited_cars_1"));
            Scene.Relogin();
            Assert.Equal("Speedy", Hangar.self.editingVehicleTitle.text);

            // A gun in wheel slot w1 is a layout the server refuses; after the save, the client
            // puts back the server's "wheel" and the server copy keeps it.
            Hangar.editedCar["car"]["h"]["w1"] = "gun";
            Hangar.self.SetCarEdited(true);
            Hangar.self.SaveCar();
            Scene.StepUntil(() => !Hangar.carEdited && Hangar.editedCar["car"]["h"]["w1"].ToString() == "wheel");
            Assert.Equal("wheel", serverCar["car"]["h"]["w1"].ToString());
        }
    }
}
