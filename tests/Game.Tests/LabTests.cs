using System.Linq;
using GameServerStandIn;
using UnityEngine;
using Xunit;

public class LabTests
{
    static LabItem Item(string key) => Laboratory.GetItem(key);

    /// <summary>Signed in with the car already owning these parts ("count-level-end").</summary>
    static GameServer WithParts(params string[] details)
    {
        // Arguments come in pairs, a part key followed by its value, each written into car 1_1's
        // details before the relogin loads them.
        GameServer server = Scene.SignedIn();
        for (int i = 0; i < details.Length; i += 2) server.players[0].cars["1_1"]["details"][details[i]] = details[i + 1];
        Scene.Relogin();
        return server;
    }

    [Fact]
    public void TheTreeShowsCategoriesItemsAndChildrenAndOpeningABranchPutsThePartInTheHangar()
    {
        using (GameServer server = WithParts("gun2", "1-1-0"))
        {
            // Category 0 has two category groups with one tab each.
            Assert.Equal(2, Laboratory.self.categories[0].categsParent.transform.childCount);
            Assert.Equal(2, Laboratory.self.categories[0].tabs.Count);
            // The owned gun shows count 1 and level "2 lvl".
            Assert.Equal("1", Item("gun").countText.text);
            Assert.Equal("2 lvl", Item("gun").levelText.text);
            // Parts open for research appear as temporary items with a research button and their
            // silver price: 40 for wheel2 and 150 for body2.
            LabItem offered = Item("wheel2");
            Assert.True(offered.temp);
            Assert.Equal("40", offered.priceText.text);
            Assert.True(offered.btnResearch.gameObject.activeSelf);
            Assert.True(Item("body2").temp);
            Assert.Equal("150", Item("body2").priceText.text);
            // A child under the driver item is labelled with the in_development phrase.
            LabItem inDevelopment = Item("driver").childsGrid.GetComponentInChildren<LabItem>(true);
            Assert.Equal("in_development", inDevelopment.toHangarText.phrase);

            // Moving gun2 into the hangar fits it in slot g and stops it being temporary; after
            // saving and relogging, it is still selected there.
            Scene.Click(Item("gun2").btnToHangar);
            Scene.Step(2);
            Assert.False(Item("gun2").temp);
            Assert.Contains(Hangar.self.categories[1].GetComponentsInChildren<HangarItem>(true), i => i.key == "gun2");
            Assert.Equal("gun2", Hangar.editedCar["car"]["h"]["g"].ToString());
            Hangar.self.SaveCar();
            Scene.StepUntil(() => !Hangar.carEdited);
            Scene.Relogin();
            Assert.True(Item("gun2").selected && !Item("gun2").temp);
            Assert.Equal("gun2", Hangar.editedCar["car"]["h"]["g"].ToString());
        }
    }

    [Fact]
    public void ResearchChecksMoneyAndARunningResearchThenRunsAndOpensByItselfOrForGold()
    {
        using (GameServer server = Scene.SignedIn())
        {
            // The balance check uses the client's silver: 10 is below the 40 the research costs.
            // With 1000 it starts, and the server ends at 1000 − 40 = 960.
            Core.user["silver"] = 10;
            Item("wheel2").Research();
            Assert.Equal("Not enough currency", Scene.Message);
            Core.user["silver"] = 1000;
            Item("wheel2").Research();
            Assert.Equal("Start the research?", Scene.Message);
            Assert.Equal("40", Scene.Get<UnityEngine.UI.Text>("Popups/Confirm/Silver/Text").text);
            Scene.Yes();
            Scene.StepUntil(() => Hangar.currentDetails["wheel2"].researched);
            Assert.Equal(960, server.players[0].silver);
            Assert.True(Laboratory.self.researchingDetailPanel.activeSelf);
            // Only one research may run at a time, so a second request is refused while wheel2 is
            // in progress.
            Item("gun2").Research();
            Assert.Equal("Another research is in progress", Scene.Message);
            // wheel2's research opens by itself once its short timer, shown later as 0:00:03, runs
            // out, and the research panel is hidden again.
            Scene.StepUntil(() => Hangar.currentDetails["wheel2"].IsOpened, 8);
            Assert.False(Laboratory.self.researchingDetailPanel.activeSelf);

            Item("gun2").Research();
            Scene.Yes();
            Scene.StepUntil(() => Hangar.currentDetails["gun2"].researched);
            Scene.Step();
            LabItem gun2 = Item("gun2");
            Assert.True(gun2.progress.gameObject.activeSelf);
            // The remaining time starts with 0:00 or 0:01. Finishing early costs 1 gold, the same
            // price the details panel shows beside its finish button.
            Assert.Matches("^0:0[01]:", gun2.researchTime.text);
            Assert.Equal("1", gun2.finishPriceText.text);
            gun2.ShowInfo();
            Scene.StepUntil(() => Scene.Find("Menu/Details").activeSelf);
            Assert.Equal("finish", Scene.Get<Localization>("Menu/Details/Research/Button/Text").phrase);
            Assert.Equal("1", Scene.Get<UnityEngine.UI.Text>("Menu/Details/Research/Gold/Text").text);

            gun2.FinishResearch();
            Assert.Equal("Finish the research now?", Scene.Message);
            Scene.Yes();
            Scene.StepUntil(() => Hangar.currentDetails["gun2"].IsOpened);
            // Finishing for gold leaves 50 − 1 = 49.
            Assert.Equal(49, server.players[0].gold);
        }
    }

    [Fact]
    public void BuyingUpgradingAndSellingApplyTheServersCountsAndLevels()
    {
        using (GameServer server = WithParts("gun2", "1-1-0"))
        {
            // Buying a second gun costs 60 silver, and the server's record becomes "2-1-0", its
            // first field raised from 1.
            Item("gun").Buy();
            Assert.Equal("60", Scene.Get<UnityEngine.UI.Text>("Popups/Confirm/Silver/Text").text);
            Scene.Yes();
            Scene.StepUntil(() => Hangar.currentDetails["gun"].count == 2);
            Assert.Equal("2", Item("gun").countText.text);
            Assert.Equal("2-1-0", server.players[0].cars["1_1"]["details"]["gun"].ToString());

            // Upgrading gun2 from level 1 costs 50 silver and changes its name to gun2_2.
            Item("gun2").Upgrade();
            Assert.Equal("50", Scene.Get<UnityEngine.UI.Text>("Popups/Confirm/Silver/Text").text);
            Scene.Yes();
            Scene.StepUntil(() => Hangar.currentDetails["gun2"].level == 2);
            Assert.Equal("gun2_2", Hangar.currentDetails["gun2"].detailName);

            Item("gun").ShowInfo();
            Scene.StepUntil(() => Scene.Find("Menu/Details").activeSelf);
            NumInput sell = Scene.Get<NumInput>("Menu/Details/Sell/Num");
            sell.input.text = "1";
            // The sell amount is capped at the 2 guns owned: 1 plus two Ups gives 2, and Down
            // brings it back to 1.
            sell.Up();
            sell.Up();
            Assert.Equal("2", sell.input.text);
            sell.Down();
            Scene.Get<LabDetailsPanel>().Sell();
            Assert.Equal("30", Scene.Get<UnityEngine.UI.Text>("Popups/Confirm/Silver/Text").text);
            Scene.Yes();
            Scene.StepUntil(() => Hangar.currentDetails["gun"].count == 1);
            // One gun sells for 30, so silver ends at 1000 − 60 − 50 + 30 = 920 and the count
            // label reads 1/2.
            Assert.Equal(1000 - 60 - 50 + 30, server.players[0].silver);
            Assert.Equal("1/2", Scene.Get<UnityEngine.UI.Text>("Menu/Details/Count/Text").text);
        }
    }

    [Fact]
    public void TheDetailsPanelShowsEachLevelsStatsWithTheCurrentMarkedAndThePrices()
    {
        // gun2 is seeded at level 2 with "1-2-0".
        using (GameServer server = WithParts("gun2", "1-2-0"))
        {
            LabDetailsPanel.Show(Hangar.currentDetails["gun2"]);
            Scene.StepUntil(() => Scene.Find("Menu/Details").activeSelf);
            var lines = Scene.Get<Transform>("Menu/Details/Grid").GetComponentsInChildren<LabDetailsLine>(true);
            LabDetailsLine damage = lines.First(l => l.text.text == "Damage:");
            // Each stat line lists every level's range separated by slashes; the current level's
            // range, 15-19 at level 2, is green and the others are white.
            Assert.Equal("<color=#FFFFFFFF>12-16</color> / <color=#00FF00FF>15-19</color> / <color=#FFFFFFFF>19-23</color>", damage.value.text);
            Assert.True(Scene.Find("Menu/Details/Upgrade").activeSelf);
            // Upgrading from level 2 costs 2 gold and no silver, and the research section is
            // hidden for a part already owned.
            Assert.Equal("2", Scene.Get<UnityEngine.UI.Text>("Menu/Details/Upgrade/Gold/Text").text);
            Assert.False(Scene.Find("Menu/Details/Upgrade/Silver").activeSelf);
            Assert.Equal("1/2", Scene.Get<UnityEngine.UI.Text>("Menu/Details/Count/Text").text);
            Assert.False(Scene.Find("Menu/Details/Research").activeSelf);

            LabDetailsPanel.Show(Hangar.currentDetails["wheel2"]);
            Scene.StepUntil(() => Scene.Find("Menu/Details/Research").activeSelf);
            // For wheel2, which has not been researched, the research section shows the full
            // 3-second time and the 40 silver price.
            Assert.Equal("0:00:03", Scene.Get<UnityEngine.UI.Text>("Menu/Details/Research/AllTime").text);
            Assert.Equal("40", Scene.Get<UnityEngine.UI.Text>("Menu/Details/Research/Silver/Text").text);
        }
    }

    [Fact]
    public void TheFlagIsChangedForItsPriceOrTheDropdownGoesBack()
    {
        using (GameServer server = Scene.SignedIn())
        {
            var dropdown = Laboratory.self.flagsDropdown;
            // Flags are listed as England, Germany and Russia, with Russia at index 2 selected at
            // the start.
            Assert.Equal(new[] { "England", "Germany", "Russia" }, dropdown.options.Select(o => o.text));
            Assert.Equal(2, dropdown.value);
            dropdown.value = 1;
            Assert.Equal("Change the flag?", Scene.Message);
            // Cancelling the confirm puts the dropdown back to its previous value.
            Scene.Get<ConfirmPanel>().Cancel();
            Assert.Equal(2, dropdown.value);

            dropdown.value = 0;
            // England costs 1 gold. Once paid, the car's purchases hold "en", both the car's flag
            // sprite and the hangar's flag icon switch to it, and 49 gold is left.
            Assert.Equal("1", Scene.Get<UnityEngine.UI.Text>("Popups/Confirm/Gold/Text").text);
            Scene.Yes();
            Scene.StepUntil(() => Hangar.currentCarPurchases["flag"].ToString() == "en");
            Assert.Equal("en", Hangar.self.editingVehicle.flag.spriteRenderer.sprite.name);
            Assert.Equal("en", Hangar.flagItem.icon.sprite.name);
            Assert.Equal(49, server.players[0].gold);
        }
    }

    [Fact]
    public void DriverPhrasesAreChosenBoughtAndPlayed()
    {
        using (GameServer server = Scene.SignedIn())
        {
            LabDetailsPanel.Show(Hangar.currentDetails["driver"]);
            Scene.StepUntil(() => Scene.Find("Menu/Details/Phrases").activeSelf);
            Scene.Step();
            var rows = Scene.Get<Transform>("Menu/Details/Phrases").GetComponentsInChildren<LabDetailPhrase>(true);
            // The driver has five phrase rows; every checked row stays toggleable, while haha,
            // bought only below, is locked and shows its price of 20.
            Assert.Equal(5, Scene.Get<Transform>("Menu/Details/Phrases").childCount);
            LabDetailPhrase hello = rows.First(r => r.text.phrase == "hello");
            LabDetailPhrase haha = rows.First(r => r.text.phrase == "haha");
            Assert.True(hello.toggle.isOn);
            Assert.Equal(5, rows.Count(r => r.toggle.isOn));
            Assert.All(rows.Where(r => r.toggle.isOn), r => Assert.True(r.toggle.interactable));
            Assert.False(haha.toggle.interactable);
            Assert.Equal("20", haha.priceText.text);

            // With the chosen phrases cleared, checking hello makes it the first driver phrase in
            // the edited car's settings and marks the car as edited.
            LabDetailsPanel.phrases.Clear();
            hello.Check(true);
            Assert.Equal("hello", Hangar.editedCar["settings"]["phrases"]["driver"][0].ToString());
            Assert.True(Hangar.carEdited);
            hello.Play();
            Assert.True(hello.audioSource.isPlaying);

            haha.Buy();
            Assert.Equal("Buy this phrase?", Scene.Message);
            Scene.Yes();
            // Buying haha adds it to the car's purchased phrases on both the client and the
            // server.
            Scene.StepUntil(() => Hangar.currentCarPurchases["phrases"].Contains("haha"));
            Assert.Contains("haha", server.players[0].cars["1_1"]["purchases"]["phrases"].ToJson());
        }
    }
}
