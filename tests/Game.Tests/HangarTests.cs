using System.Linq;
using GameServerStandIn;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;
using Xunit;

public class HangarTests
{
    [Fact]
    public void TheMainMenuSendsTheStateWelcomesOnceFollowsTheCurrencyAndOffersAnAdAfterReturns()
    {
        using (GameServer server = Scene.SignedIn())
        {
            Player player = server.players[0];
            Assert.Equal("menu", player.state);
            Assert.True(Scene.Find("Menu/Welcome").activeSelf);
            Assert.Equal("50", Scene.Get<Text>("Menu/Gold").text);

            player.gold = 77;
            player.silver = 123;
            // Server values changed by hand reach the labels only after the client polls, so
            // GetUpdates is called and frames are stepped.
            MainMenu.GetUpdates();
            Scene.StepUntil(() => Scene.Get<Text>("Menu/Gold").text == "77");
            Assert.Equal("123", Scene.Get<Text>("Menu/Silver").text);

            int ads = Advertisement.shown;
            // Returning from battle BattlesForAds + 1 times shows exactly one more ad and never
            // shows the welcome panel again.
            for (int i = 0; i < GameSettings.BattlesForAds + 1; i++)
            {
                player.state = "battle";
                Scene.Load("Main");
                Scene.StepUntil(() => player.state == "menu" && Scene.Find("Menu").activeSelf);
                Assert.False(Scene.Find("Menu/Welcome").activeSelf);
            }
            Assert.Equal(ads + 1, Advertisement.shown);
        }
    }

    [Fact]
    public void BuyingACarChecksTheMoneyAsksWithThePriceAndAddsTheCarToTheList()
    {
        using (GameServer server = Scene.SignedIn())
        {
            Player player = server.players[0];
            CarsScrollItem empty = Scene.Get<CarsScroll>().grid.GetComponentsInChildren<CarsScrollItem>(true).First(i => i.carId == "");
            Core.user["gold"] = 4;
            empty.OnClick();
            Assert.Equal("Not enough currency", Scene.Message);
            // With 4 gold, the 10-gold price is short by 6, and the dialog shows that shortfall;
            // the silver row is hidden.
            Assert.Equal("6", Scene.Get<Text>("Popups/Confirm/Gold/Text").text);
            Assert.False(Scene.Find("Popups/Confirm/Silver").activeSelf);
            Scene.Get<ConfirmPanel>().Ok();

            Core.user["gold"] = 50;
            empty.OnClick();
            // With 50 gold, the dialog shows the full price of 10 gold and 500 silver; after
            // buying, the server and the label both hold 50 − 10 = 40.
            Assert.Equal("Buy a new car?", Scene.Message);
            Assert.Equal("10", Scene.Get<Text>("Popups/Confirm/Gold/Text").text);
            Assert.Equal("500", Scene.Get<Text>("Popups/Confirm/Silver/Text").text);
            Scene.Yes();
            Scene.StepUntil(() => Core.cars.Count == 2);
            Scene.Step(2);
            Assert.Equal(2, player.cars.Count);
            Assert.Equal(40, player.gold);
            Assert.Equal("40", Scene.Get<Text>("Menu/Gold").text);
            var items = Scene.Get<CarsScroll>().grid.GetComponentsInChildren<CarsScrollItem>(true);
            // The list keeps an empty slot with car id "", the one clicked to buy, so two real
            // cars plus that slot remain.
            Assert.Equal(2, items.Count(i => i.carId != ""));
        }
    }

    [Fact]
    public void TheCarListShowsEveryCarPaddedMovesItsWindowAndSwitchesTheHangarToTheCarClicked()
    {
        using (GameServer server = Scene.SignedIn())
        {
            Player player = server.players[0];
            // Three more start cars make four; 1_3 gets a title and an empty part list, and later
            // shows level "2 lvl".
            for (int i = 0; i < 3; i++) server.AddCar(player, server.Lab["start"]);
            player.cars[player.id + "_3"]["title"] = "Third";
            player.cars[player.id + "_3"]["car"]["h"] = LitJson.JsonMapper.ToObject("[]");
            Scene.Relogin();

            var scroll = Scene.Get<CarsScroll>();
            CarsScrollItem[] items = scroll.grid.GetComponentsInChildren<CarsScrollItem>(true);
            // Four cars in id order plus the empty buy slot make five items, three of them visible
            // at a time.
            Assert.Equal(new[] { "1_1", "1_2", "1_3", "1_4", "" }, items.Select(i => i.carId));
            Scene.StepUntil(() => items[2].vehicle.constructed);
            Assert.Equal("Third", items[2].title.text);
            Assert.NotNull(items[2].vehicle.body);
            Assert.Equal(new[] { true, true, true, false, false }, items.Select(i => i.gameObject.activeSelf));
            // Up moves the window toward the end: from items 0–2 it reaches 2–4 after two calls,
            // the third call does nothing, and one Down steps back to 1–3.
            scroll.Up();
            scroll.Up();
            scroll.Up();
            Assert.Equal(new[] { false, false, true, true, true }, items.Select(i => i.gameObject.activeSelf));
            scroll.Down();
            Assert.Equal(new[] { false, true, true, true, false }, items.Select(i => i.gameObject.activeSelf));

            // An unsaved rename of the current car is saved to 1_1 before the hangar switches to
            // 1_3, which then shows its own title and level and is marked selected.
            Hangar.self.editingVehicleTitle.text = "Renamed";
            Hangar.self.SetCarEdited(true);
            items[2].OnClick();
            Scene.StepUntil(() => Hangar.SelectedCarID == "1_3");
            Assert.Equal("Renamed", player.cars["1_1"]["title"].ToString());
            Assert.Equal("Third", Hangar.self.editingVehicleTitle.text);
            Scene.StepUntil(() => Hangar.self.carLevel.text == "2 lvl");
            Assert.True(items[2].backSelected.activeSelf);
            Assert.False(items[0].backSelected.activeSelf);
        }
    }
}
