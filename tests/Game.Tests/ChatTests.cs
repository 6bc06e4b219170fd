using System.Linq;
using GameServerStandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ChatTests
{
    /// <summary>
    /// Adds a second player in the menu state with three start cars: the first with 2 wins and the
    /// second with 3 bot wins, which the profile test reads back.
    /// </summary>
    static Player Friend(GameServer server, string name = "Friend")
    {
        var friend = new Player { id = "f", name = name, session = "s", state = "menu" };
        server.players.Add(friend);
        server.AddCar(friend, server.Lab["start"])["wins"] = 2;
        server.AddCar(friend, server.Lab["start"])["bot_wins"] = 3;
        server.AddCar(friend, server.Lab["start"]);
        return friend;
    }

    static void Says(GameServer server, Player from, string text, string room = null, string to = null)
    {
        // A room puts the message in the global list and no room puts it in the direct list. The
        // id is the combined size of both lists plus one, so ids keep rising while messages are
        // only added.
        var list = room != null ? server.global : server.direct;
        list.Add(new GameServer.Message { id = server.global.Count + server.direct.Count + 1, from = from.id, name = from.name, text = text, room = room, to = to, time = GameServer.Now });
    }

    [Fact]
    public void GlobalChatRoomsCursorSendingAndNewMessagesThroughThePeriodicUpdate()
    {
        using (GameServer server = Scene.SignedIn())
        {
            Player friend = Friend(server);
            Says(server, friend, "old news", "trade");
            Says(server, friend, "hi all", "main");
            GlobalChat chat = Scene.Get<GlobalChat>();
            // Rooms are listed by display name in this order, and Main, index 0, is selected
            // first, so only "hi all" shows while "old news" waits in Trade.
            Assert.Equal(new[] { "Main", "Trade" }, chat.roomsDropdown.options.Select(o => o.text));
            Assert.Equal(0, chat.roomsDropdown.value);

            Scene.StepUntil(() => chat.container.childCount == 1, 20);
            Assert.True(chat.sendButton.interactable);
            Text line = chat.container.GetChild(0).GetComponent<Text>();
            Assert.Equal("Friend: hi all", line.text);
            // Other players' lines are white; the player's own lines are added green at once,
            // before the server has the text.
            Assert.Equal(Color.white, line.color);
            Says(server, friend, "anyone?", "main");
            Scene.StepUntil(() => chat.container.childCount == 2, 20);
            Assert.Equal("Friend: anyone?", chat.lastMessageText.text);

            chat.inputField.text = "  hello  ";
            chat.Send();
            Assert.Equal(3, chat.container.childCount);
            Assert.Equal(Color.green, chat.container.GetChild(2).GetComponent<Text>().color);
            Assert.Equal("", chat.inputField.text);
            // The padded input reaches the server as "hello", so it is trimmed before sending, and
            // the field has already been cleared.
            Scene.StepUntil(() => server.global.Any(m => m.text == "hello" && m.room == "main"));

            chat.roomsDropdown.value = 1;
            Scene.Step(2);
            // Switching to Trade empties the list and disables sending; Send then adds nothing
            // until the room's history arrives.
            Assert.Equal(0, chat.container.childCount);
            Assert.False(chat.sendButton.interactable);
            chat.Send();
            Scene.Step(2);
            Assert.Equal(0, chat.container.childCount);
            Scene.StepUntil(() => chat.container.childCount == 1, 20);
            Assert.Equal("Friend: old news", chat.lastMessageText.text);

            Scene.Relogin();
            chat = Scene.Get<GlobalChat>();
            // The chosen room, index 1, survives a relogin.
            Assert.Equal(1, chat.roomsDropdown.value);
            Scene.StepUntil(() => chat.container.childCount == 1, 20);

            chat.roomsDropdown.value = 0;
            Scene.Load("Main");
            chat = Scene.Get<GlobalChat>();
            // Feeds an update payload straight into Core.OnUpdates, bypassing the server, to check
            // that a pushed message becomes the last line shown.
            Core.OnUpdates(LitJson.JsonMapper.ToObject("{\"chat\": {\"r\": 1, \"room\": \"main\", \"gl\": 9, \"global\": [[\"Friend\", \"late\"]]}}"));
            Assert.Equal("Friend: late", chat.lastMessageText.text);
        }
    }

    [Fact]
    public void PrivateChatContactsReadingSendingIgnoringAndDeleting()
    {
        using (GameServer server = Scene.SignedIn())
        {
            Player me = server.players[0];
            Player friend = Friend(server);
            Says(server, friend, "psst", to: me.id);
            Says(server, friend, "are you there?", to: me.id);
            Scene.Load("Main");
            // The two unread direct messages from one sender make one contact row with a badge of
            // 2.
            Scene.StepUntil(() => Scene.Get<ChatContacts>().contactsContainer.childCount == 1);
            ChatPlayer row = Scene.Get<ChatContacts>().contactsContainer.GetComponentInChildren<ChatPlayer>(true);
            Scene.Step();
            Assert.Equal("Friend", row.nameText.text);
            Assert.Equal("2", row.newMessages.text);

            row.Chat();
            ChatPanel panel = Scene.Get<ChatPanel>();
            Assert.True(panel.gameObject.activeSelf);
            Assert.Equal(2, panel.grid.childCount);
            // Opening the conversation shows both messages and marks them read on the server,
            // which then hides the badge.
            Scene.StepUntil(() => server.direct.All(m => m.read));
            Scene.Step();
            Assert.False(row.newMessages.gameObject.activeSelf);

            Says(server, friend, "hello?", to: me.id);
            Scene.StepUntil(() => panel.grid.childCount == 3, 20);
            panel.input.text = " yes ";
            panel.Send();
            Assert.Equal(4, panel.grid.childCount);
            Scene.StepUntil(() => server.direct.Any(m => m.text == "yes" && m.to == "f"));

            // While the player is ignored, sending is refused with a message instead of posting;
            // Unignore lifts this after confirming.
            panel.Ignore();
            Assert.Equal("Ignore this player?", Scene.Message);
            Scene.Yes();
            Assert.True(ChatContacts.IsIgnored("f"));
            panel.input.text = "still there";
            panel.Send();
            Assert.Equal("You ignore this player", Scene.Message);
            Scene.Yes();
            panel.Unignore();
            Scene.Yes();
            Assert.False(ChatContacts.IsIgnored("f"));

            panel.gameObject.SetActive(false);
            Says(server, friend, "bye", to: me.id);
            // With the panel hidden, a new message counts as unread on the contact again.
            Scene.StepUntil(() => ChatContacts.GetContact("f").unreadMessages == 1, 20);
            row.Chat();
            panel.Delete();
            Scene.Yes();
            Assert.Null(ChatContacts.GetContact("f"));
            Assert.Equal(0, panel.grid.childCount);
            // Deleting removes the contact, empties the panel and has the server drop every
            // message from or to "f".
            Scene.StepUntil(() => !server.direct.Any(m => m.from == "f" || m.to == "f"));
        }
    }

    [Fact]
    public void APlayersProfileFromTheChatShowsTheirWinsAvatarAndCars()
    {
        using (GameServer server = Scene.SignedIn())
        {
            Player friend = Friend(server);
            var png = new Texture2D(8, 8);
            friend.avatar = png.EncodeToPNG();
            ChatProfile.Open("f", "Friend");
            ChatProfile profile = Scene.Get<ChatProfile>();
            // The profile is complete when all three cars are listed and the 8 by 8 avatar has
            // loaded.
            Scene.StepUntil(() => profile.grid.childCount == 3 && profile.avatar.texture);
            Assert.Equal("Friend", profile.username.text);
            Assert.Equal("2", profile.wins.text);
            Assert.Equal("3", profile.bot_wins.text);
            ChatProfileCar[] cars = profile.grid.GetComponentsInChildren<ChatProfileCar>(true);
            Scene.StepUntil(() => cars[0].vehicle.constructed);
            Assert.NotNull(cars[0].vehicle.body);
            // Two cars show at a time; one right scroll moves the window by one car.
            Assert.Equal(new[] { true, true, false }, cars.Select(c => c.gameObject.activeSelf));
            profile.CarsScrollRight();
            Assert.Equal(new[] { false, true, true }, cars.Select(c => c.gameObject.activeSelf));
        }
    }
}
