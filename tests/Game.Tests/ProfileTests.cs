using System;
using System.IO;
using System.Linq;
using GameServerStandIn;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class ProfileTests
{
    [Fact]
    public void TheProfileSumsTheWinsListsTheCarsInTheLanguageAndScrollsThem()
    {
        using (GameServer server = Scene.SignedIn())
        {
            Player player = server.players[0];
            // Wins are summed over all cars: 3 + 2 = 5 wins and 1 + 4 = 5 bot wins.
            player.cars["1_1"]["wins"] = 3;
            player.cars["1_1"]["bot_wins"] = 1;
            server.AddCar(player, server.Lab["start"])["wins"] = 2;
            server.AddCar(player, server.Lab["start"])["bot_wins"] = 4;
            Scene.Relogin();
            Profile profile = Scene.Get<Profile>();
            Assert.Equal("Tester", profile.nickname.text);
            Assert.Equal("5", profile.victories.text);
            Assert.Equal("5", profile.botWins.text);
            ProfileCar[] cars = profile.container.GetComponentsInChildren<ProfileCar>(true);
            Assert.Equal(3, cars.Length);
            Scene.StepUntil(() => cars[0].vehicle.constructed);
            Assert.Equal("lvl 7", cars[0].level.text);
            Assert.Equal("Rating 1000", cars[0].rating.text);
            // Switching the language relabels the car levels, so the level text changes from "lvl
            // 7" to the Russian form.
            Localization.SetLang("ru");
            Scene.StepUntil(() => cars[0].level.text == "ур 7");

            Assert.Equal(new[] { true, true, false }, cars.Select(c => c.gameObject.activeSelf));
            // Two cars show at a time: the second right scroll stays on the last window, and one
            // left scroll returns to the first.
            profile.CarsScrollRight();
            profile.CarsScrollRight();
            Assert.Equal(new[] { false, true, true }, cars.Select(c => c.gameObject.activeSelf));
            profile.CarsScrollLeft();
            Assert.Equal(new[] { true, true, false }, cars.Select(c => c.gameObject.activeSelf));
        }
    }

    [Fact]
    public void TheNicknameIsTrimmedAndSentOnlyWhenNewAndNotEmpty()
    {
        using (GameServer server = Scene.SignedIn())
        {
            Profile profile = Scene.Get<Profile>();
            // The padded name reaches the server and Photon as "Neo". Then the server name is
            // changed behind the client's back. Neither an all-space name nor "Neo", the name
            // already saved, is sent, so after 20 steps the server still has "Server".
            profile.nickname.text = "  Neo  ";
            profile.SaveNickname();
            Scene.StepUntil(() => server.players[0].name == "Neo");
            Assert.Equal("Neo", PhotonNetwork.player.NickName);
            server.players[0].name = "Server";
            profile.nickname.text = "   ";
            profile.SaveNickname();
            profile.nickname.text = "Neo";
            profile.SaveNickname();
            Scene.Step(20);
            Assert.Equal("Server", server.players[0].name);
        }
    }

    [Fact]
    public void AnAvatarIsPickedCroppedUploadedAndLoadedBackAndAFailedUploadClearsIt()
    {
        using (GameServer server = Scene.SignedIn())
        {
            var picture = new Texture2D(400, 200);
            var pixels = new Color[400 * 200];
            // Builds a 400×200 picture, black in its left half (columns below 200) and white in
            // its right half.
            for (int i = 0; i < pixels.Length; i++) pixels[i] = (i % 400) < 200 ? new Color(0, 0, 0, 1) : Color.white;
            picture.SetPixels(pixels);
            string file = Path.Combine(Application.persistentDataPath, "pick.png");
            File.WriteAllBytes(file, picture.EncodeToPNG());
            Environment.SetEnvironmentVariable("GAME_PICK_IMAGE", file);
            AvatarEditor editor = Scene.Get<AvatarEditor>();
            Profile profile = Scene.Get<Profile>();
            try
            {
                profile.SelectAvatar();
            }
            finally
            {
                Environment.SetEnvironmentVariable("GAME_PICK_IMAGE", null);
            }
            Assert.True(editor.gameObject.activeSelf);
            // The image is scaled to the 150-pixel viewport's height, so 400×200 × 0.75 gives
            // 300×150; at slider 0 the viewport shrinks to 150 × 0.75 = 112.5.
            Assert.Equal(new Vector2(300, 150), editor.image.rectTransform.sizeDelta);
            Assert.Equal(new Vector2(150, 150), editor.viewport.sizeDelta);
            editor.slider.value = 0;
            Assert.Equal(new Vector2(112.5f, 112.5f), editor.viewport.sizeDelta);
            editor.slider.value = 1;
            editor.OnBeginDrag(new PointerEventData { pointerCurrentRaycast = new RaycastResult { gameObject = editor.viewport.gameObject } });
            editor.OnDrag(new PointerEventData { delta = new Vector2(500, 40) });
            editor.OnEndDrag(new PointerEventData());
            // The large drag is clamped: the 150-wide viewport moves at most (300 − 150) / 2 = 75
            // right of centre, and not at all vertically, since the image is exactly 150 high.
            Assert.Equal(new Vector3(75, 0, 0), editor.viewport.localPosition);

            editor.Save();
            var avatar = (Texture2D)profile.avatar.texture;
            Assert.Equal(200, avatar.width);
            // The crop covers the picture's right edge, 150 / 0.75 = 200 source pixels wide, so
            // the avatar is 200 wide and white.
            Assert.Equal(Color.white, avatar.GetPixels(0, 0, 1, 1)[0]);
            Scene.StepUntil(() => server.players[0].avatar != null);
            Scene.Relogin();
            profile = Scene.Get<Profile>();
            editor = Scene.Get<AvatarEditor>();
            Scene.StepUntil(() => profile.avatar.texture);
            Assert.Equal(200, profile.avatar.texture.width);

            // Cancelling an edit clears the avatar. With an expired session, the new avatar shows
            // at once and is cleared when the upload fails.
            editor.Edit(picture, 150, profile.OnAvatartEdited);
            editor.Cancel();
            Assert.Null(profile.avatar.texture);
            editor.Edit(picture, 150, profile.OnAvatartEdited);
            server.players[0].session = "expired";
            editor.Save();
            Assert.NotNull(profile.avatar.texture);
            Scene.StepUntil(() => !profile.avatar.texture);
        }
    }

    [Fact]
    public void CleaningTheCacheDropsTheBundlesAndQuittingCompletelyClearsThePrefs()
    {
        using (GameServer server = Scene.SignedIn())
        {
            server.AddCar(server.players[0], server.Lab["start"]);
            Scene.Relogin();
            string bundles = Path.Combine(Application.temporaryCachePath, "bundles");
            Assert.True(Directory.Exists(bundles));
            // CleanCache removes the bundles folder under the temporary cache path; switching to
            // the second car and relogging afterwards must log no NullReferenceException.
            Scene.Get<Profile>().CleanCache();
            Assert.False(Directory.Exists(bundles));
            Scene.Get<CarsScroll>().grid.GetComponentsInChildren<CarsScrollItem>(true).First(i => i.carId == "1_2").OnClick();
            Scene.StepUntil(() => Hangar.SelectedCarID == "1_2" && Hangar.self.editingVehicle.constructed);
            Scene.Relogin();
            Assert.DoesNotContain(Debug.errors, e => e.Contains("NullReferenceException"));
            Application.quitRequested = false;
            // CompleteQuit requests the quit and deletes the saved login_service preference; the
            // quit flag is reset before and after so no other test sees it.
            Scene.Get<Profile>().CompleteQuit();
            Assert.True(Application.quitRequested);
            Assert.False(PlayerPrefs.HasKey("login_service"));
            Application.quitRequested = false;
        }
    }

    [Fact]
    public void RatingsShowThePagesAroundThePlayerAndTheLocalListOnlyWithAFlag()
    {
        using (GameServer server = Scene.SignedIn())
        {
            for (int i = 0; i < 4; i++)
            {
                var other = new Player { id = "o" + i, name = "Other" + i };
                server.players.Add(other);
                // Adds four other players rated 1100, 1050, 1020 and 950, the even ones flagged ru
                // and the odd ones de. The player's 1000 ranks 4th of 5.
                JsonDataCar(server.AddCar(other, server.Lab["start"]), new[] { 1100, 1050, 1020, 950 }[i], i % 2 == 0 ? "ru" : "de");
            }
            Ratings ratings = Scene.Get<Ratings>();
            ratings.Open();
            Scene.StepUntil(() => ratings.position.text != "-");
            Assert.Equal("1000", ratings.rating.text);
            Assert.Equal("4", ratings.position.text);
            RatingPanel[] rows = ratings.grid.GetComponentsInChildren<RatingPanel>(true);
            // Pages hold three rows. The player's page shows positions 4 and 5 with the player's
            // own row marked, and only paging up is possible.
            Assert.Equal(new[] { "4", "5" }, rows.Select(r => r.position.text));
            Assert.True(rows[0].mine.activeSelf);
            Assert.True(ratings.pageUp.interactable);
            Assert.False(ratings.pageDown.interactable);
            // Paging up loads rows 1 to 3, headed by Other0 at 1100, and disables paging further
            // up.
            ratings.ScrollPage(-1);
            Scene.StepUntil(() => ratings.grid.transform.childCount == 3);
            Assert.False(ratings.pageUp.interactable);
            Assert.Equal("Other0", ratings.grid.GetComponentsInChildren<RatingPanel>(true)[0].playerName.text);

            ratings.SetGlobal(false);
            Scene.StepUntil(() => ratings.position.text != "-");
            // In the local list the player is 3rd, which matches counting only the ru cars at 1100
            // and 1020 above the player's 1000.
            Assert.Equal("3", ratings.position.text);
            // With the flag detail's count set to 1, the local list shows no position and no rows.
            Hangar.currentDetails["flag"].currentCount = 1;
            ratings.SetGlobal(false);
            Assert.Equal("-", ratings.position.text);
            Assert.Equal(0, ratings.grid.transform.childCount);
        }
    }

    /// <summary>
    /// Sets a car's mmr rating and its flag purchase for the ratings test.
    /// </summary>
    static void JsonDataCar(LitJson.JsonData car, int mmr, string flag)
    {
        car["mmr"] = mmr;
        car["purchases"]["flag"] = flag;
    }
}
