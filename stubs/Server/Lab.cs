// Stand-in for the game's server: the laboratory's actions on a car's parts (research, finishing it for gold, buying,
// upgrading, selling) and its purchases (flag, phrases), priced and timed from the lab data.
using System;
using LitJson;

namespace GameServerStandIn
{
    public partial class GameServer
    {
        void RegisterLab()
        {
            actions["shop/research_detail"] = req => OnPart(req, Research);
            actions["shop/finish_research"] = req => OnPart(req, FinishResearch);
            actions["shop/buy_detail"] = req => OnPart(req, BuyDetail);
            actions["shop/upgrade_detail"] = req => OnPart(req, Upgrade);
            actions["shop/sell_detail"] = req => OnPart(req, Sell);
            actions["shop/buy_flag"] = BuyFlag;
            actions["shop/buy_phrase"] = BuyPhrase;
        }

        /// <summary>The state of a car's part: count, level and research end (0 when none).</summary>
        class Part
        {
            public int count, level, end;
            public bool researched;
        }

        delegate string PartAction(Request req, JsonData data, Part part);

        /// <summary>Runs the action on the car's part and answers its new count, level and research end.</summary>
        JsonData OnPart(Request req, PartAction action)
        {
            string carId = Str(req.d, "car"), key = Str(req.d, "key");
            if (carId == null || !req.player.cars.ContainsKey(carId) || key == null || !Lab["data"].ContainsKey(key)) return Error("er_bad_request");
            JsonData car = req.player.cars[carId];
            JsonData data = Lab["data"][key];
            var owned = Owned(car, key);
            var part = new Part { count = owned.count, level = owned.level, researched = car["details"].ContainsKey(key) || ((int)data["g"] == 0 && (int)data["s"] == 0) };
            if (car["details"].ContainsKey(key))
            {
                string[] p = car["details"][key].ToString().Split('-');
                part.end = p.Length > 2 && p[2] != "" ? int.Parse(p[2]) : 0;
            }
            string error = action(req, data, part);
            if (error != null) return Error(error);
            car["details"][key] = part.count + "-" + part.level + "-" + part.end;
            JsonData r = Money(req.player);
            r["c"] = part.count;
            r["l"] = part.level;
            r["t"] = part.end;
            return r;
        }

        bool Pay(Player p, int gold, int silver)
        {
            if (p.gold < gold || p.silver < silver) return false;
            p.gold -= gold;
            p.silver -= silver;
            return true;
        }

        string Research(Request req, JsonData data, Part part)
        {
            if (part.researched) return "er_already_researched";
            if (!Pay(req.player, (int)data["g"], (int)data["s"])) return "no_currency";
            part.count = Math.Max((int)data["c"], 1);
            part.level = 1;
            part.end = Now + (int)data["t"];
            return null;
        }

        string FinishResearch(Request req, JsonData data, Part part)
        {
            int left = part.end - Now;
            if (left <= 0) return "er_not_researching";
            int gold = Math.Max(1, (int)Math.Ceiling(left * Num(Configs["configs"]["lab_second"])));
            if (!Pay(req.player, gold, 0)) return "no_currency";
            part.end = 0;
            return null;
        }

        string BuyDetail(Request req, JsonData data, Part part)
        {
            if (!part.researched || part.end > Now) return "er_not_researched";
            if (part.count >= (int)data["m"]) return "er_max_count";
            if (!Pay(req.player, (int)data["bg"], (int)data["bs"])) return "no_currency";
            part.count++;
            return null;
        }

        string Upgrade(Request req, JsonData data, Part part)
        {
            if (!part.researched || part.end > Now) return "er_not_researched";
            if (part.level > data["l"].Count) return "er_max_level";
            JsonData price = data["l"][part.level - 1];
            if (!Pay(req.player, (int)price["g"], (int)price["s"])) return "no_currency";
            part.level++;
            return null;
        }

        /// <summary>Sells some of the parts for the config's share of their price.</summary>
        string Sell(Request req, JsonData data, Part part)
        {
            int n = req.d.ContainsKey("count") ? (int)req.d["count"] : 1;
            if (n < 1 || n > part.count || part.count <= (int)data["c"]) return "cant_sell_detail";
            double share = Num(Configs["configs"]["sell_price"]);
            req.player.gold += (int)Math.Floor((int)data["bg"] * n * share);
            req.player.silver += (int)Math.Floor((int)data["bs"] * n * share);
            part.count -= n;
            return null;
        }

        static double Num(JsonData d) => d.IsDouble ? (double)d : d.IsLong ? (long)d : (int)d;

        JsonData Purchase(Request req, int gold, int silver, Action<JsonData> record)
        {
            string carId = Str(req.d, "car");
            if (carId == null || !req.player.cars.ContainsKey(carId)) return Error("er_bad_request");
            if (!Pay(req.player, gold, silver)) return Error("no_currency");
            record(req.player.cars[carId]["purchases"]);
            return Money(req.player);
        }

        JsonData BuyFlag(Request req) => Purchase(req, (int)Configs["flag_price"], 0, p => p["flag"] = Str(req.d, "key"));

        JsonData BuyPhrase(Request req)
        {
            string key = Str(req.d, "key");
            if (key == null || !Lab["phrases"].ContainsKey(key)) return Error("er_bad_request");
            JsonData price = Lab["phrases"][key];
            return Purchase(req, (int)price["g"], (int)price["s"], p =>
            {
                if (!p.ContainsKey("phrases")) { p["phrases"] = new JsonData(); p["phrases"].SetJsonType(JsonType.Array); }
                p["phrases"].Add(key);
            });
        }
    }
}
