// Stand-in for the game's server: saving a car and buying one, checked against the parts and money the player has.
using System.Collections.Generic;
using LitJson;

namespace GameServerStandIn
{
    public partial class GameServer
    {
        void RegisterGarage()
        {
            actions["save/car"] = SaveCar;
            actions["shop/buy_car"] = BuyCar;
        }

        /// <summary>Count and level of a part the car owns: its details entry, else the lab's free count at level 1.</summary>
        public (int count, int level) Owned(JsonData car, string key)
        {
            if (car["details"].ContainsKey(key))
            {
                string[] p = car["details"][key].ToString().Split('-');
                return (int.Parse(p[0]), int.Parse(p[1]));
            }
            JsonData d = Lab["data"][key];
            return (int)d["g"] == 0 && (int)d["s"] == 0 ? ((int)d["c"], 1) : (0, 1);
        }

        /// <summary>True when every part placed is one the car owns, no more of it than it has and at no higher level.</summary>
        bool Valid(JsonData car, JsonData parts)
        {
            var used = new Dictionary<string, int>();
            var names = new List<string> { parts["b"].ToString() };
            foreach (string slot in parts["h"].Keys) names.Add(parts["h"][slot].ToString());
            foreach (string name in names)
            {
                if (name == "0" || name == "") continue;
                string key = LabKey(name);
                if (key == null) return false;
                int level = name == key ? 1 : int.Parse(name.Substring(key.Length + 1));
                used[key] = used.TryGetValue(key, out int n) ? n + 1 : 1;
                var owned = Owned(car, key);
                if (used[key] > owned.count || level > owned.level) return false;
            }
            return true;
        }

        JsonData SaveCar(Request req)
        {
            string id = Str(req.d, "id");
            JsonData r;
            if (id == null || !req.player.cars.ContainsKey(id))
            {
                r = Error("er_bad_request");
            }
            else if (!Valid(req.player.cars[id], req.d["car"]))
            {
                r = Error("details_error");
                r["cars"] = JsonMapper.ToObject(req.player.cars.ToJson());
            }
            else
            {
                JsonData car = req.player.cars[id];
                car["title"] = Str(req.d, "title");
                car["car"] = req.d["car"];
                car["settings"] = req.d["settings"];
                car["rating"] = Rating(car["car"]);
                r = Ok();
                r["rating"] = car["rating"];
            }
            r["id"] = id ?? "";
            return r;
        }

        JsonData BuyCar(Request req)
        {
            JsonData price = Configs["configs"]["car_price"];
            Player p = req.player;
            if (p.gold < (int)price["g"] || p.silver < (int)price["s"]) return Error("no_currency");
            p.gold -= (int)price["g"];
            p.silver -= (int)price["s"];
            JsonData r = Money(p);
            r["car"] = AddCar(p, Lab["start"]);
            return r;
        }
    }
}
