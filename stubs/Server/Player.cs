// Stand-in for the game's server: one player as the server keeps it.
using System.Collections.Generic;
using LitJson;

namespace GameServerStandIn
{
    public class Player
    {
        public string id, service, login, email, pass, name, code, session, state = "offline";
        public bool verified;
        public int gold, silver, nextCar = 1;
        public JsonData cars = Obj();
        public byte[] avatar;

        public static JsonData Obj()
        {
            var o = new JsonData();
            o.SetJsonType(JsonType.Object);
            return o;
        }

        public JsonData User()
        {
            var u = new JsonData();
            u["id"] = id;
            u["name"] = name;
            u["service"] = service;
            u["email"] = email ?? "";
            u["gold"] = gold;
            u["silver"] = silver;
            return u;
        }
    }
}
