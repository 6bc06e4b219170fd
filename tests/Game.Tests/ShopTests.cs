/*
 * Signs a fresh player in against the test GameServer and drives the shop's ProductPanel objects.
 * It reads the labels of the gold and silver grids, and runs purchases through a replaced
 * NPBinding.Billing store and the server's receipt check. It also plays a rewarded ad and its
 * skipped, failed and not-ready outcomes. Each balance is checked both on the server in
 * server.players[0] and in the menu labels, so a credit must reach both. Static store and ad state
 * that a test changes is put back in finally blocks, because Scene.Reset does not restore it.
 */
using System.Linq;
using System.Reflection;
using GameServerStandIn;
using UnityEngine;
using UnityEngine.Advertisements;
using VoxelBusters.NativePlugins;
using Xunit;

public class ShopTests
{
    /// <summary>A store that takes the money: every purchase ends PURCHASED with a receipt (tests only).</summary>
    class PaidBilling : Billing
    {
        /// <summary>
        /// Completes every purchase at once through FinishPurchase, and the receipt always carries
        /// the same order id, so a second purchase sends a receipt the server has already seen.
        /// </summary>
        public override void BuyProduct(BillingProduct product) =>
            FinishPurchase(new BillingTransaction(product.ProductIdentifier, eBillingTransactionState.PURCHASED,
                "{\"productId\": \"" + product.ProductIdentifier + "\", \"orderId\": \"order-1\"}", null));
    }

    /// <summary>
    /// Gets every ProductPanel under Menu/Shop/&lt;grid&gt;, hidden ones too, in hierarchy order.
    /// In both grids index 0 is the free ad offer and index 1 is the paid product, as the first
    /// test asserts.
    /// </summary>
    static ProductPanel[] Panels(string grid) => Scene.Get<Transform>("Menu/Shop/" + grid).GetComponentsInChildren<ProductPanel>(true);

    [Fact]
    public void TheShopListsTheAdOffersAndTheProductsAtTheConfigsPrices()
    {
        using (GameServer server = Scene.SignedIn())
        {
            ProductPanel[] gold = Panels("Gold"), silver = Panels("Silver");
            Assert.Equal(new[] { "Free", "0.99 $" }, gold.Select(p => p.price.text));
            // In the gold grid the ad gives 5 gold and the paid product gives 100.
            Assert.Equal(new[] { "5", "100" }, gold.Select(p => p.count.text));
            Assert.Equal(new[] { "Free", "0.99 $" }, silver.Select(p => p.price.text));
            Assert.Equal("+100", silver[1].bonus.text);
            Assert.True(silver[1].action.activeSelf);
            Assert.False(gold[1].bonus.gameObject.activeSelf);
        }
    }

    [Fact]
    public void APurchaseFailsUnpaidAndAPaidOneIsCheckedAndCreditedOnce()
    {
        using (GameServer server = Scene.SignedIn())
        {
            Billing store = NPBinding.Billing;
            // A new player starts with 50 gold, and a credited buy of this 100-gold product takes
            // it to 50 + 100 = 150.
            ProductPanel gold = Panels("Gold")[1];
            // The default store does not complete the purchase, so nothing is credited and the
            // pop-up reports failure.
            gold.Buy();
            Scene.StepUntil(() => Scene.Message != "");
            Assert.Equal("The purchase failed", Scene.Message);
            Assert.Equal(50, server.players[0].gold);
            Scene.Yes();
            NPBinding.Billing = new PaidBilling();
            try
            {
                // With a paying store the server still refuses the receipt until verifyReceipt is
                // set to accept it.
                gold.Buy();
                Scene.StepUntil(() => Scene.Message != "");
                Assert.Equal("The purchase failed", Scene.Message);
                Assert.Equal(50, server.players[0].gold);
                Scene.Yes();
                server.verifyReceipt = receipt => true;
                gold.Buy();
                Scene.StepUntil(() => Scene.Message != "");
                Assert.Equal("Thank you for the purchase", Scene.Message);
                Assert.Equal(150, server.players[0].gold);
                Assert.Equal("150", Scene.Get<UnityEngine.UI.Text>("Menu/Gold").text);
                Scene.Yes();
                // This sends the same order id as the purchase that was already credited, so the
                // test expects a refusal and gold staying at 150.
                gold.Buy();
                Scene.StepUntil(() => Scene.Message != "");
                Assert.Equal("The purchase failed", Scene.Message);
                Assert.Equal(150, server.players[0].gold);
            }
            finally
            {
                NPBinding.Billing = store;
            }
        }
    }

    [Fact]
    public void AWatchedAdIsRewardedAndSkippedFailedOrMissingAdsSaySo()
    {
        using (GameServer server = Scene.SignedIn())
        {
            ProductPanel silverAd = Panels("Silver")[0];
            silverAd.Buy();
            // The silver ad adds 100 to the starting 1000. The server balance is awaited first,
            // then the menu label is awaited separately.
            Scene.StepUntil(() => server.players[0].silver == 1100);
            Scene.StepUntil(() => Scene.Get<UnityEngine.UI.Text>("Menu/Silver").text == "1100");

            // HandleAdsResult is non-public, so it is reached through reflection to feed it the
            // results the ad service would report.
            MethodInfo handle = typeof(ProductPanel).GetMethod("HandleAdsResult", BindingFlags.Instance | BindingFlags.NonPublic);
            handle.Invoke(silverAd, new object[] { ShowResult.Skipped });
            Assert.Equal("The ad was skipped", Scene.Message);
            handle.Invoke(silverAd, new object[] { ShowResult.Failed });
            Assert.Equal("The ad failed", Scene.Message);
            Scene.Yes();

            PropertyInfo ready = typeof(Advertisement).GetProperty("isInitialized");
            // With the ad service marked uninitialized the panel has no ad to show. The message is
            // given a 30-second wait instead of the default 15.
            ready.SetValue(null, false);
            try
            {
                silverAd.Buy();
                Scene.StepUntil(() => Scene.Message != "", 30);
                Assert.Equal("No ad is ready", Scene.Message);
            }
            finally
            {
                ready.SetValue(null, true);
            }
        }
    }
}
