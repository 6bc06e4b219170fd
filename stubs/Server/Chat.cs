// Stand-in for the game's server: the global chat by room, private messages with their read state, ignore lists,
// who is online, and another player's profile.
using System.Collections.Generic;
using System.Linq;
using LitJson;

namespace GameServerStandIn
{
    public partial class GameServer
    {
        public class Message
        {
            public int id, time;
            public string from, to, name, text, room;
            public bool read, delivered;
        }

        public readonly List<Message> global = new List<Message>();
        public readonly List<Message> direct = new List<Message>();
        readonly Dictionary<string, HashSet<string>> ignores = new Dictionary<string, HashSet<string>>();

        HashSet<string> Ignored(Player p) => ignores.TryGetValue(p.id, out var s) ? s : (ignores[p.id] = new HashSet<string>());

        void RegisterChat()
        {
            actions["chat/check"] = req => ChatCheck(req.player, req.d);
            actions["chat/send"] = ChatSend;
            actions["chat/get_data"] = ChatData;
            actions["chat/get_online"] = req =>
            {
                JsonData list = new JsonData();
                list.SetJsonType(JsonType.Array);
                foreach (Player p in players.Where(p => p != req.player && p.session != null && p.state != "offline"))
                {
                    var row = new JsonData();
                    row["id"] = p.id;
                    row["name"] = p.name;
                    row["state"] = p.state;
                    list.Add(row);
                }
                JsonData r = Ok();
                r["players"] = list;
                return r;
            };
            actions["chat/read"] = req => ForContact(req, id => { foreach (Message m in direct.Where(m => m.from == id && m.to == req.player.id)) m.read = true; });
            actions["chat/delete"] = req => ForContact(req, id => direct.RemoveAll(m => (m.from == id && m.to == req.player.id) || (m.to == id && m.from == req.player.id)));
            actions["chat/ignore"] = req => ForContact(req, id => Ignored(req.player).Add(id));
            actions["chat/unignore"] = req => ForContact(req, id => Ignored(req.player).Remove(id));
            actions["chat/profile"] = req =>
            {
                Player p = players.FirstOrDefault(x => x.id == Str(req.d, "id"));
                if (p == null) return Error("er_bad_request");
                JsonData r = Ok();
                r["name"] = p.name;
                r["cars"] = p.cars;
                return r;
            };
        }

        JsonData ForContact(Request req, System.Action<string> change)
        {
            string id = Str(req.d, "id");
            if (id == null) return Error("er_bad_request");
            change(id);
            return Ok();
        }

        /// <summary>The room's messages after the cursor gl (the last ones when it is 0): [name, text] or [name, text, 1] for the player's own.</summary>
        JsonData ChatCheck(Player player, JsonData d)
        {
            string room = Str(d, "room") ?? "main";
            int after = d.ContainsKey("gl") ? (int)d["gl"] : 0;
            var messages = global.Where(m => m.room == room && m.id > after && !Ignored(player).Contains(m.from)).ToList();
            if (after == 0) messages = messages.Skip(System.Math.Max(0, messages.Count - 20)).ToList();
            JsonData list = new JsonData();
            list.SetJsonType(JsonType.Array);
            foreach (Message m in messages)
            {
                var row = new JsonData();
                row.Add(m.name);
                row.Add(m.text);
                if (m.from == player.id) row.Add(1);
                list.Add(row);
            }
            JsonData r = Ok();
            r["room"] = room;
            r["gl"] = global.Where(m => m.room == room).Select(m => m.id).DefaultIfEmpty(after).Max();
            r["global"] = list;
            return r;
        }

        JsonData ChatSend(Request req)
        {
            string text = Str(req.d, "msg")?.Trim();
            if (string.IsNullOrEmpty(text)) return Error("er_bad_request");
            var m = new Message { id = global.Count + direct.Count + 1, time = Now, from = req.player.id, name = req.player.name, text = text };
            string to = Str(req.d, "id");
            if (to == null)
            {
                m.room = Str(req.d, "room") ?? "main";
                global.Add(m);
                return Ok();
            }
            Player target = players.FirstOrDefault(p => p.id == to);
            if (target == null) return Error("er_bad_request");
            m.to = to;
            m.delivered = Ignored(target).Contains(req.player.id);
            m.read = m.delivered;
            direct.Add(m);
            return Ok();
        }

        /// <summary>The player's contacts with their messages and unread counts, and the ignore list.</summary>
        JsonData ChatData(Request req)
        {
            string me = req.player.id;
            JsonData contacts = new JsonData();
            contacts.SetJsonType(JsonType.Array);
            foreach (var group in direct.Where(m => m.from == me || (m.to == me && !Ignored(req.player).Contains(m.from))).GroupBy(m => m.from == me ? m.to : m.from))
            {
                Player other = players.First(p => p.id == group.Key);
                var c = new JsonData();
                c["id"] = other.id;
                c["name"] = other.name;
                c["unread"] = group.Count(m => m.to == me && !m.read);
                c["messages"] = new JsonData();
                c["messages"].SetJsonType(JsonType.Array);
                foreach (Message m in group)
                {
                    var row = new JsonData();
                    row["text"] = m.text;
                    row["in"] = m.to == me;
                    row["time"] = m.time;
                    c["messages"].Add(row);
                    if (m.to == me) m.delivered = true;
                }
                contacts.Add(c);
            }
            JsonData ignored = new JsonData();
            ignored.SetJsonType(JsonType.Array);
            foreach (string id in Ignored(req.player)) ignored.Add(id);
            JsonData r = Ok();
            r["contacts"] = contacts;
            r["ignored"] = ignored;
            return r;
        }

        /// <summary>Private messages not yet handed to the player, for the periodic update.</summary>
        JsonData NewMessages(Player player)
        {
            JsonData list = new JsonData();
            list.SetJsonType(JsonType.Array);
            foreach (Message m in direct.Where(m => m.to == player.id && !m.delivered))
            {
                m.delivered = true;
                var row = new JsonData();
                row["id"] = m.from;
                row["name"] = m.name;
                row["text"] = m.text;
                list.Add(row);
            }
            return list;
        }
    }
}
