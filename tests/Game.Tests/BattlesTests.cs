/*
 * Drives the Main scene's battles list against an in-process GameServer and checks the resulting
 * UI text, Photon state, server rooms and scene changes. Each test steps frames until a condition
 * holds, then asserts. InMenu signs in and waits for the lobby and a built hangar car. OthersBid
 * puts a second player's open room on the server, so the client has a bid to list or try to join.
 * Each test owns its server through a using block, and every message box is dismissed with
 * Scene.Yes before the next action.
 */
using System.Linq;
using GameServerStandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class BattlesTests
{
    /// <summary>Signed in, then back in the menu so the battles list starts with the player known.</summary>
    static GameServer InMenu()
    {
        GameServer server = Scene.SignedIn();
        Scene.Load("Main");
        // Both conditions are needed: later steps use the lobby connection and the hangar car
        // together.
        Scene.StepUntil(() => PhotonNetwork.insideLobby && Hangar.self.editingVehicle.constructed);
        Scene.Step(3);
        return server;
    }

    /// <summary>
    /// Adds player "o" and room 99, stamped with the current server time, and returns the room so a
    /// test can close it. With the default "eu" region, the bid shows while the client is on EU. It
    /// is hidden once the client switches to Korea.
    /// </summary>
    static GameServer.Room OthersBid(GameServer server, string region = "eu")
    {
        var other = new Player { id = "o", name = "Rival", session = "s" };
        server.players.Add(other);
        var room = new GameServer.Room { id = 99, name = "o_99", owner = other, region = region, rating = 7, updated = GameServer.Now };
        server.rooms.Add(room);
        return room;
    }

    [Fact]
    public void ConnectingFollowsTheLanguageReportsTheRegionJoinsTheLobbyAndListsBidsAndRegions()
    {
        using (GameServer server = Scene.SignedIn())
        {
            OthersBid(server);
            Scene.Load("Main");
            Scene.StepUntil(() => PhotonNetwork.insideLobby);
            BattlesList list = Scene.Get<BattlesList>();
            Assert.Equal(CloudRegionCode.eu, PhotonNetwork.networkingPeer.CloudRegion);
            // The count is polled rather than asserted at once, because it reaches "2" only after
            // the rival from OthersBid has been seen.
            Scene.StepUntil(() => list.playerCount.text == "2");
            Assert.Equal("1", list.roomsCount.text);
            Assert.Equal("EU", list.regionText.text);
            Assert.Equal("30", list.pingText.text);
            BattleBid bid = list.allBids.First(b => b.gameObject.activeSelf);
            Assert.Equal("Rival", bid.playerName.text);
            Assert.Contains("> Europe: 30 ms", Scene.Get<Text>("Menu/Battles/Regions/List").text);

            list.SetListRoomsFilter(false);
            // GetInt's default of 1 means this passes only if the filter call actually stored 0.
            Assert.Equal(0, PlayerPrefs.GetInt("list_room_filter", 1));

            var regions = Scene.Get<PhotonRegionDropdown>();
            regions.Refresh();
            Scene.StepUntil(() => PhotonNetwork.connected && regions.dropdown.captionText.text == "Europe: 30 ms");
            // The option is chosen by its text prefix, so the order of the options does not
            // matter.
            regions.dropdown.value = regions.dropdown.options.FindIndex(o => o.text.StartsWith("Korea"));
            Scene.StepUntil(() => PhotonNetwork.connected && PhotonNetwork.networkingPeer.CloudRegion == CloudRegionCode.kr && list.regionText.text == "KR");
            // After the switch the rooms count still reads 1, but no bid row is active, because
            // the rival's room is in "eu".
            Scene.StepUntil(() => list.roomsCount.text == "1" && !list.allBids.Any(b => b.gameObject.activeSelf));
            Assert.Equal("165", list.pingText.text);
            Assert.Contains("> Korea: 165 ms", Scene.Get<Text>("Menu/Battles/Regions/List").text);

            // Losing focus while disconnected keeps the client offline for three frames. Regaining
            // focus reconnects to Korea, the last region chosen, not EU.
            PhotonNetwork.Disconnect();
            list.SendMessage("OnApplicationFocus", false);
            Scene.Step(3);
            Assert.False(PhotonNetwork.connected);
            list.SendMessage("OnApplicationFocus", true);
            Scene.StepUntil(() => PhotonNetwork.connected && PhotonNetwork.networkingPeer.CloudRegion == CloudRegionCode.kr);
        }
    }

    [Fact]
    public void FindingABattleMakesOrTakesABidKeepsItAliveCancelsItAndFallsBackToABot()
    {
        using (GameServer server = InMenu())
        {
            BattlesList list = Scene.Get<BattlesList>();
            // Removing wheel "w1" leaves the car unfinished, so RandomMatch refuses with a message
            // instead of opening a room.
            Hangar.self.editingVehicle.body.FindPart("w1").RemoveFromCar();
            list.RandomMatch();
            Assert.Equal("The car is not finished", Scene.Message);
            Scene.Yes();
            Hangar.self.editingVehicle.Construct(Core.cars["1_1"]["car"]);
            Scene.StepUntil(() => Hangar.self.editingVehicle.IsFinished());

            // With no other rooms, RandomMatch creates the single server room and joins it.
            // CancelMatch then closes that room and leaves it.
            list.RandomMatch();
            Scene.StepUntil(() => PhotonNetwork.inRoom);
            Scene.Step(2);
            Assert.True(list.cancelButton.activeSelf);
            GameServer.Room room = server.rooms.Single();
            Assert.Equal(room.name, PhotonNetwork.room.Name);
            list.CancelMatch();
            Scene.StepUntil(() => room.closed && !PhotonNetwork.inRoom);
            Assert.True(list.randomButton.activeSelf);

            // With the rival's bid open, RandomMatch tries to take it and is refused. Closing room
            // 99 afterwards keeps the next search from finding it again.
            OthersBid(server);
            list.RandomMatch();
            Scene.StepUntil(() => Scene.Message != "");
            Assert.Equal("The room cannot be joined", Scene.Message);
            Scene.Yes();
            server.rooms.Single(r => r.id == 99).closed = true;

            list.RandomMatch();
            Scene.StepUntil(() => PhotonNetwork.inRoom);
            // The last room is the player's own bid. Closing it on the server must drop the client
            // within 30 steps, with a timeout message.
            server.rooms.Last().closed = true;
            Scene.StepUntil(() => !PhotonNetwork.inRoom, 30);
            Assert.Equal("The connection timed out", Scene.Message);
            Scene.Yes();
            Scene.StepUntil(() => !Gui.self.loading.activeSelf);

            // When nobody joins, the bid falls back to a bot match in the War scene, and the bid's
            // room is closed.
            list.RandomMatch();
            Scene.StepUntil(() => PhotonNetwork.inRoom);
            Scene.StepUntil(() => SceneManager.GetActiveScene().name == "War", 30);
            Assert.True(MatchController.matchWithBot);
            Scene.StepUntil(() => server.rooms.Last().closed);
        }
    }

    [Fact]
    public void AnOnlineMatchBuildsTheOtherPlayersCarWhenItIsPublishedAfterTheStartAndFights()
    {
        using (GameServer server = InMenu())
        {
            Scene.Get<BattlesList>().RandomMatch();
            Scene.StepUntil(() => PhotonNetwork.inRoom);
            Scene.Step(2);
            // The rival arrives with only a "car" key, so War starts with no data for vehicle 1.
            PhotonPlayer rival = PhotonNetwork.AddRemotePlayer("Rival");
            rival.CustomProperties["car"] = "o_1";
            Scene.StepUntil(() => SceneManager.GetActiveScene().name == "War" && Scene.root.name == "War");
            Scene.Step(3);
            MatchController match = Scene.Get<MatchController>();
            Assert.Null(match.vehicles[1].data);

            // Publishing the "vehicle" JSON after the start lets the match build the rival's car,
            // with gun "g", and reach InProgress within 20 steps.
            rival.SetCustomProperties(new ExitGames.Client.Photon.Hashtable { { "vehicle", Core.cars["1_1"]["car"].ToJson() } });
            Scene.StepUntil(() => match.state == MatchState.InProgress, 20);
            Assert.Equal(rival, match.vehicles[1].player);
            Assert.NotNull(match.vehicles[1].body.FindPart("g"));
        }
    }

    [Fact]
    public void TestDriveAndBotMatchStartFromTheMenuButNotWithABidOrAnUnfinishedCar()
    {
        using (GameServer server = InMenu())
        {
            MainMenu menu = Scene.Get<MainMenu>();
            Scene.Get<BattlesList>().RandomMatch();
            Scene.StepUntil(() => PhotonNetwork.inRoom);
            // An open bid blocks the test drive. After cancelling, removing driver "d" blocks the
            // bot match.
            menu.TestCar(0);
            Assert.Equal("You have an open bid", Scene.Message);
            Scene.Yes();
            Scene.Get<BattlesList>().CancelMatch();
            Scene.StepUntil(() => !PhotonNetwork.inRoom);
            Hangar.self.editingVehicle.body.FindPart("d").RemoveFromCar();
            menu.BotMatch(0);
            Assert.Equal("The car is not finished", Scene.Message);
            Scene.Yes();
            Hangar.self.editingVehicle.Construct(Core.cars["1_1"]["car"]);
            Scene.Step(2);

            menu.BotMatch(0);
            Scene.StepUntil(() => SceneManager.GetActiveScene().name == "War");
            Assert.True(MatchController.matchWithBot);
            // Back in Main, the test drive enters War with neither a bot nor a simulated enemy.
            SceneManager.LoadScene("Main");
            Scene.StepUntil(() => Scene.root && Scene.root.name == "Main" && Scene.Find("Menu").activeSelf);
            Scene.Step(3);
            Scene.StepUntil(() => Hangar.self.editingVehicle.constructed);
            Scene.Get<MainMenu>().TestCar(0);
            Scene.StepUntil(() => SceneManager.GetActiveScene().name == "War");
            Assert.False(MatchController.matchWithBot);
            Assert.False(MatchController.simulateEnemy);
        }
    }
}
