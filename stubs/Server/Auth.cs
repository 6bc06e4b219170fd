// Stand-in for the game's server: sign-up, e-mail verification and login, sessions and the periodic update.
using System;
using System.Linq;
using LitJson;

namespace GameServerStandIn
{
    public partial class GameServer
    {
        void RegisterAuth()
        {
            actions["auth/singup"] = SignUp;
            actions["auth/confirm"] = Confirm;
            actions["auth/login"] = Login;
            actions["game/get_updates"] = Updates;
            actions["game/set_state"] = req => { req.player.state = Str(req.d, "in") ?? "menu"; return Ok(); };
        }

        Player Find(string service, string login) => players.FirstOrDefault(p => p.service == service && p.login == login);

        /// <summary>E-mail: a new unverified player and a code to confirm (printed as if mailed). Facebook and Google Play: signed in at once.</summary>
        JsonData SignUp(Request req)
        {
            string service = Str(req.d, "service"), login = Str(req.d, "user_id");
            if (string.IsNullOrEmpty(service) || string.IsNullOrEmpty(login)) return Error("er_bad_request");
            Player p = Find(service, login);
            if (service == "email")
            {
                if (p != null && p.verified) return Error("email_taken");
                p = p ?? NewPlayer(service, login);
                p.email = Str(req.d, "email");
                p.pass = Str(req.d, "pass");
                p.name = Str(req.d, "name");
                p.code = random.Next(100000, 1000000).ToString();
                string letter = "Verification code for " + p.email + ": " + p.code;
                mail.Add(letter);
                Console.WriteLine(letter);
                JsonData r = Ok();
                r["verification"] = 1;
                return r;
            }
            p = p ?? NewPlayer(service, login);
            p.verified = true;
            p.name = p.name ?? Str(req.d, "name") ?? login;
            p.email = Str(req.d, "email");
            return SignedIn(p);
        }

        JsonData Confirm(Request req)
        {
            Player p = Find("email", Str(req.d, "user_id"));
            if (p == null || p.code == null || p.code != Str(req.d, "code")) return Error("wrong_code");
            p.verified = true;
            p.code = null;
            return SignedIn(p);
        }

        JsonData Login(Request req)
        {
            Player p = Find(Str(req.d, "service") ?? "email", Str(req.d, "user_id"));
            if (p == null || p.pass != Str(req.d, "pass")) return Error("wrong_login");
            if (!p.verified) return Error("not_verified");
            return SignedIn(p);
        }

        Player NewPlayer(string service, string login)
        {
            var p = new Player
            {
                id = (players.Count + 1).ToString(),
                service = service,
                login = login,
                gold = (int)Configs["start_gold"],
                silver = (int)Configs["start_silver"],
            };
            AddCar(p, Lab["start"]);
            players.Add(p);
            return p;
        }

        /// <summary>A new car of the player made of the given parts, rated by their lab ratings.</summary>
        public JsonData AddCar(Player p, JsonData parts)
        {
            string id = p.id + "_" + p.nextCar++;
            var car = new JsonData();
            car["id"] = id;
            car["title"] = "Car " + (p.cars.Count + 1);
            car["car"] = JsonMapper.ToObject(parts.ToJson());
            car["settings"] = Player.Obj();
            car["details"] = Player.Obj();
            car["purchases"] = Player.Obj();
            car["purchases"]["flag"] = Configs["default_flag"];
            car["rating"] = Rating(car["car"]);
            car["mmr"] = (int)Configs["start_mmr"];
            car["wins"] = 0;
            car["bot_wins"] = 0;
            p.cars[id] = car;
            return car;
        }

        /// <summary>The sum of the lab ratings of a car's body and parts.</summary>
        public int Rating(JsonData car)
        {
            int sum = 0;
            foreach (string part in new[] { car["b"].ToString() }.Concat(car["h"].Keys.Select(k => car["h"][k].ToString())))
            {
                string key = LabKey(part);
                if (key != null) sum += (int)Lab["data"][key]["r"];
            }
            return sum;
        }

        /// <summary>The lab key of a part's name ("gun_2" is level 2 of "gun").</summary>
        public string LabKey(string part)
        {
            if (Lab["data"].ContainsKey(part)) return part;
            int cut = part.LastIndexOf('_');
            return cut > 0 && Lab["data"].ContainsKey(part.Substring(0, cut)) ? part.Substring(0, cut) : null;
        }

        JsonData SignedIn(Player p)
        {
            p.session = Guid.NewGuid().ToString("N");
            p.state = "menu";
            JsonData r = Ok();
            r["i"] = p.session;
            r["t"] = Now;
            r["user"] = p.User();
            r["cars"] = p.cars;
            r["configs"] = Configs["configs"];
            return r;
        }

        JsonData Updates(Request req)
        {
            JsonData r = Money(req.player);
            r["version"] = GameVersion;
            if (req.d.ContainsKey("chat")) r["chat"] = ChatCheck(req.player, req.d["chat"]);
            r["messages"] = NewMessages(req.player);
            return r;
        }
    }
}
