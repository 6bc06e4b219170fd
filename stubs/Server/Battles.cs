// Stand-in for the game's server: the player's region, rooms waiting for a battle (bids) kept alive by their owners,
// random matchmaking by rating, and the online counts.
using System.Collections.Generic;
using System.Linq;
using LitJson;

namespace GameServerStandIn
{
    public partial class GameServer
    {
        public class Room
        {
            public int id, rating, updated;
            public string name, region, car;
            public Player owner;
            public bool closed;
        }

        public readonly List<Room> rooms = new List<Room>();
        readonly Dictionary<Player, string> regions = new Dictionary<Player, string>();

        void RegisterBattles()
        {
            actions["game/set_region"] = req => { regions[req.player] = Str(req.d, "r"); return Ok(); };
            actions["game/random"] = Random;
            actions["game/open"] = req => RoomReply(Open(req));
            actions["game/update_room"] = req =>
            {
                Room room = Find(req);
                if (room == null) return Error("connection_timeout");
                room.updated = Now;
                return Ok();
            };
            actions["game/close"] = req =>
            {
                Room room = Find(req);
                if (room != null) room.closed = true;
                return Ok();
            };
            actions["game/get_online"] = req =>
            {
                string region = Str(req.d, "r");
                JsonData r = Ok();
                r["rooms"] = Open().Count();
                r["online"] = players.Count(p => p.session != null);
                r["region"] = regions.Count(x => x.Value == region && x.Key.session != null);
                r["list"] = Bids(req, region);
                return r;
            };
            actions["game/win"] = Win;
            actions["game/get_list"] = req =>
            {
                JsonData r = Ok();
                r["list"] = Bids(req, Str(req.d, "r"));
                return r;
            };
        }

        /// <summary>Rooms still waiting: open, and kept alive within the battle expiration time.</summary>
        IEnumerable<Room> Open() => rooms.Where(x => !x.closed && Now - x.updated <= (int)Configs["room_expiration"]);

        Room Find(Request req) => Open().FirstOrDefault(x => x.id.ToString() == Str(req.d, "id") && x.owner == req.player);

        /// <summary>Other players' waiting rooms of the region, within the rating range of "l" when it is given.</summary>
        JsonData Bids(Request req, string region)
        {
            JsonData list = Player.Obj();
            int range = (int)Configs["configs"]["battle_rating_range"];
            foreach (Room room in Open().Where(x => x.owner != req.player && x.region == region))
            {
                if (req.d.ContainsKey("l") && System.Math.Abs(room.rating - (int)req.d["l"]) > range) continue;
                var bid = new JsonData();
                bid["room"] = room.name;
                bid["name"] = room.owner.name;
                bid["rating"] = room.rating;
                list[room.name] = bid;
            }
            return list;
        }

        Room Open(Request req)
        {
            var room = new Room
            {
                id = rooms.Count + 1,
                name = req.player.id + "_" + (rooms.Count + 1),
                owner = req.player,
                region = Str(req.d, "r"),
                car = Str(req.d, "car"),
                rating = req.d.ContainsKey("rating") ? (int)req.d["rating"] : 0,
                updated = Now,
            };
            rooms.Add(room);
            return room;
        }

        JsonData RoomReply(Room room)
        {
            JsonData r = Ok();
            r["id"] = room.id;
            r["room"] = room.name;
            return r;
        }

        /// <summary>A battle's result for the car: a win counts (against a bot apart) and earns the win silver; the
        /// rating moves by the config's win or loss points.</summary>
        JsonData Win(Request req)
        {
            string carId = Str(req.d, "car");
            if (carId == null || !req.player.cars.ContainsKey(carId)) return Error("er_bad_request");
            JsonData car = req.player.cars[carId];
            bool win = req.d.ContainsKey("win") && (bool)req.d["win"], bot = req.d.ContainsKey("bot") && (bool)req.d["bot"];
            int reward = win ? (int)Configs["configs"]["win_silver"] : 0;
            if (win) car[bot ? "bot_wins" : "wins"] = (int)car[bot ? "bot_wins" : "wins"] + 1;
            car["mmr"] = System.Math.Max(0, (int)car["mmr"] + (win ? (int)Configs["configs"]["mmr_win"] : -(int)Configs["configs"]["mmr_loose"]));
            req.player.silver += reward;
            JsonData r = Money(req.player);
            r["wins"] = car["wins"];
            r["bot_wins"] = car["bot_wins"];
            r["mmr"] = car["mmr"];
            r["reward"] = reward;
            return r;
        }

        /// <summary>Another player's waiting room of the region within the rating range, else a new room of the player's own.</summary>
        JsonData Random(Request req)
        {
            int rating = req.d.ContainsKey("rating") ? (int)req.d["rating"] : 0, range = (int)Configs["configs"]["battle_rating_range"];
            Room other = Open().Where(x => x.owner != req.player && x.region == Str(req.d, "r") && System.Math.Abs(x.rating - rating) <= range)
                .OrderBy(x => System.Math.Abs(x.rating - rating)).FirstOrDefault();
            return RoomReply(other ?? Open(req));
        }
    }
}
