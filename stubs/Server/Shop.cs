// Stand-in for the game's server: rewards for watched ads and the check of a store receipt before crediting it.
// It reaches no store, so it refuses every receipt unless a test puts in a check of its own.
using System;
using System.Collections.Generic;
using LitJson;

namespace GameServerStandIn
{
    public partial class GameServer
    {
        readonly HashSet<string> orders = new HashSet<string>();

        /// <summary>
        /// The store's check of a receipt: none is reached here, so every receipt is refused.
        /// </summary>
        public Func<JsonData, bool> verifyReceipt = receipt => false;

        void RegisterShop()
        {
            actions["shop/reward"] = req =>
            {
                bool gold = req.d.ContainsKey("gold") && (bool)req.d["gold"];
                if (gold) req.player.gold += (int)Configs["configs"]["gold_for_ad"];
                else req.player.silver += (int)Configs["configs"]["silver_for_ad"];
                return Money(req.player);
            };
            actions["shop/check"] = Check;
        }

        JsonData Money(Player p)
        {
            JsonData r = Ok();
            r["gold"] = p.gold;
            r["silver"] = p.silver;
            return r;
        }

        /// <summary>
        /// A receipt {"productId": "app.id.product", "orderId"} that the store confirms is credited once: the
        /// product's count and bonus in gold or silver, as its id says.
        /// </summary>
        JsonData Check(Request req)
        {
            JsonData receipt;
            try { receipt = JsonMapper.ToObject(Str(req.d, "receipt") ?? ""); }
            catch { return Error("error_purchase"); }
            string product = Str(receipt, "productId"), order = Str(receipt, "orderId");
            if (product == null || order == null || orders.Contains(order) || !verifyReceipt(receipt)) return Error("error_purchase");
            string id = product.Substring(product.LastIndexOf('.') + 1);
            JsonData products = Configs["configs"]["products"];
            if (!products.ContainsKey(id)) return Error("no_product");
            orders.Add(order);
            int amount = (int)products[id][1] + (int)products[id][2];
            if (id.StartsWith("gold")) req.player.gold += amount;
            else req.player.silver += amount;
            return Money(req.player);
        }
    }
}
