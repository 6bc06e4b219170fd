// Stand-in for the game's server: the player's nickname and avatar, and the ratings of every player's cars.
using System.Collections.Generic;
using System.Linq;
using LitJson;

namespace GameServerStandIn
{
    public partial class GameServer
    {
        void RegisterProfile()
        {
            actions["save/nickname"] = req =>
            {
                string name = Str(req.d, "name")?.Trim();
                if (string.IsNullOrEmpty(name)) return Error("name_empty");
                req.player.name = name;
                return Ok();
            };
            actions["save/avatar"] = req =>
            {
                if (!req.files.TryGetValue("avatar", out byte[] png) || png.Length == 0) return Error("er_bad_request");
                req.player.avatar = png;
                return Ok();
            };
            actions["game/get_mmr_list"] = Ratings;
        }

        /// <summary>Every car by rating (mmr), highest first; with a flag, only the cars carrying it. A page of
        /// l rows, s pages from the one holding the player's car, and that car's places.</summary>
        JsonData Ratings(Request req)
        {
            string carId = Str(req.d, "car");
            string flag = req.d.ContainsKey("flag") && req.d["flag"].IsString ? (string)req.d["flag"] : null;
            int size = req.d.ContainsKey("l") ? (int)req.d["l"] : 10, page = req.d.ContainsKey("s") ? (int)req.d["s"] : 0;
            var all = players.SelectMany(p => p.cars.Keys.Cast<string>().Select(k => (player: p, car: p.cars[k])))
                .OrderByDescending(c => (int)c.car["mmr"]).ThenBy(c => c.car["id"].ToString()).ToList();
            var local = all.Where(c => flag != null && c.car["purchases"].ContainsKey("flag") && c.car["purchases"]["flag"].ToString() == flag).ToList();
            var list = flag != null ? local : all;
            int Place(List<(Player player, JsonData car)> l) => l.FindIndex(c => c.car["id"].ToString() == carId);
            int own = System.Math.Max(Place(list), 0);
            int start = System.Math.Max(0, (own / size + page) * size);
            JsonData rows = new JsonData();
            rows.SetJsonType(JsonType.Array);
            for (int i = start; i < list.Count && i < start + size; i++)
            {
                var row = new JsonData();
                row["r"] = i;
                row["name"] = list[i].player.name;
                row["mmr"] = list[i].car["mmr"];
                rows.Add(row);
            }
            JsonData r = Ok();
            r["mmr"] = new JsonData();
            r["mmr"]["global"] = Place(all);
            r["mmr"]["local"] = Place(local);
            r["ratings"] = rows;
            return r;
        }
    }
}
