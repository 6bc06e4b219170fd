/*
 * Checks the game's smaller UI components one at a time, most of them built by hand in the running
 * Main scene with Scene.Add and Scene.Object rather than loaded from scene data. A test sets the
 * public fields a component reads and steps the frame loop so its start code runs. It then calls
 * the component's methods or sends clicks, and checks the labels, active flags, transforms and
 * PlayerPrefs keys that change. Some tests also use the panels the scene provides, the test
 * GameServer for versions and sign-up, and Photon's connection for the ping meter.
 */
using System.Linq;
using System.Reflection;
using GameServerStandIn;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class UiTests
{
    /// <summary>
    /// Adds the component on a new active top-level object, with the shared default name UI when
    /// the object is only a field filler.
    /// </summary>
    static T Add<T>(string name = "UI") where T : Component => Scene.Add<T>(name);

    [Fact]
    public void SettingsKeepTheSwitchesInThePrefsSwitchLanguageAndGiveUpOrExit()
    {
        using (GameServer server = Scene.Start())
        {
            // Sounds are saved as off before the menu starts, so that toggle must come up off.
            // Music, never saved, comes up on.
            PlayerPrefs.SetInt("sounds", 0);
            // The environment is built inactive and only activated once its parallax list is set,
            // so its start code sees the layer whose fx object SetFX toggles.
            var env = Scene.Add<EnvironmentController>("Environment", null, false);
            var layer = Scene.Add<ParallaxRepeater>("Layer", env.transform);
            layer.width = 10;
            layer.fx = new[] { Scene.Object("Fx", layer.transform) };
            env.parallaxObjects = new System.Collections.Generic.List<ParallaxRepeater> { layer };
            env.gameObject.SetActive(true);
            var music = Scene.Add<AudioSource>("Music");
            music.gameObject.tag = "Music";
            // The settings root stays inactive until every SettingsMenu field is assigned, and is
            // then activated so the menu starts with all of them in place.
            var root = Scene.Add<Awaker>("Settings", null, false);
            var settings = root.gameObject.AddComponent<SettingsMenu>();
            settings.sounds = Scene.Add<Toggle>("Sounds", root.transform);
            settings.music = Scene.Add<Toggle>("Music", root.transform);
            settings.fx = Scene.Add<Toggle>("Fx", root.transform);
            settings.giveUpText = Scene.Add<Text>("GiveUp", root.transform);
            settings.langsPanel = Scene.Object("Langs", root.transform);
            settings.langImage = Scene.Add<Image>("Flag", root.transform);
            root.gameObject.SetActive(true);
            Scene.Step();
            Assert.False(settings.sounds.isOn);
            Assert.True(settings.music.isOn);
            // The flag sprite is named after the current language.
            Assert.Equal("en", settings.langImage.sprite.name);

            // Switching music off mutes the AudioSource tagged Music and saves 0 under the music
            // key.
            settings.SetMusic(false);
            Assert.True(music.mute);
            Assert.Equal(0, PlayerPrefs.GetInt("music"));
            settings.SetFX(false);
            Assert.False(layer.fx[0].activeSelf);
            Assert.Equal(0, PlayerPrefs.GetInt("fx"));

            // NextLang moves from en to ru and loads that dictionary; PrevLang goes back to en.
            settings.NextLang();
            Assert.Equal("ru", Localization.currentLang);
            Assert.Equal("ru", settings.langImage.sprite.name);
            // The ru dictionary is really loaded, not just the language code changed.
            Assert.Equal("Загрузка", Localization.Get("loading"));
            settings.PrevLang();
            Assert.Equal("en", Localization.currentLang);

            // In a battle with a bot, OnStart labels the button Give up and GiveUp asks for
            // confirmation first.
            MatchController.matchWithBot = true;
            var match = Add<MatchController>("Match");
            settings = Add<SettingsMenu>("Settings");
            settings.sounds = settings.music = settings.fx = Add<Toggle>();
            settings.giveUpText = Add<Text>();
            // OnStart is called directly so the label is worked out again for the current match
            // mode.
            settings.OnStart();
            Assert.Equal("Give up", settings.giveUpText.text);
            settings.GiveUp();
            Assert.Equal("Give up the battle?", Scene.Message);
            // Cancelling the confirmation leaves the battle going.
            Scene.Get<ConfirmPanel>().Cancel();
            Assert.True(MatchController.isBattleScene);
            MatchController.matchWithBot = false;
            match.gameObject.SetActive(false);
            // Without a bot the same button reads Exit, and GiveUp leaves at once with no
            // question. It clears isBattleScene, and the login panel shows again because this test
            // never signed in.
            Add<MatchController>("Drive");
            settings.OnStart();
            Assert.Equal("Exit", settings.giveUpText.text);
            settings.GiveUp();
            Assert.False(MatchController.isBattleScene);
            Scene.StepUntil(() => Scene.root && Scene.Find("Login").activeSelf);
        }
    }

    [Fact]
    public void PopUpsConfirmInformNotifyAndShowLoading()
    {
        using (GameServer server = Scene.Start())
        {
            var panel = Scene.Get<ConfirmPanel>();
            int ok = 0;
            // With a plain Action callback the pop-up only informs: just the OK button shows, and
            // Ok runs the callback once and closes the panel.
            ConfirmPanel.Show("Info", () => ok++);
            Assert.True(panel.btnOK.activeSelf);
            Assert.False(panel.btnConfirm.activeSelf);
            panel.Ok();
            Assert.Equal(1, ok);
            Assert.False(panel.gameObject.activeSelf);

            bool? first = null, second = null;
            // A bool callback asks for confirmation, and the two numbers are gold and silver
            // prices. Gold 5 with silver 0 shows the gold icon and hides the silver one, and gold
            // 0 hides the gold icon.
            ConfirmPanel.Show("Sure?", b => first = b, 5, 0);
            Assert.True(panel.gold.activeSelf);
            Assert.False(panel.silver.activeSelf);
            ConfirmPanel.Show("Really?", b => second = b, 0, 7);
            Assert.False(panel.gold.activeSelf);
            // A second Show replaces the first: Cancel answers only the latest callback, with
            // false, and the first callback is never called.
            panel.Cancel();
            Assert.Null(first);
            Assert.False(second);
            ConfirmPanel.Show("Again?", b => second = b);
            panel.Ok();
            Assert.True(second);

            var notice = Scene.Get<NotificationPanel>();
            int clicked = 0;
            NotificationPanel.Show("News", () => clicked++);
            Assert.Equal("News", notice.text.text);
            // A notice clears itself within 10 seconds, and expiry does not run its action.
            Scene.StepUntil(() => notice.text.text == "", 10);
            Assert.Equal(0, clicked);
            NotificationPanel.Show("Drag me", () => clicked++);
            // Dragging dismisses the notice, and a click afterwards runs nothing.
            notice.OnDrag(new PointerEventData());
            Assert.Equal("", notice.text.text);
            notice.OnPointerClick(new PointerEventData());
            Assert.Equal(0, clicked);
            NotificationPanel.Show("Click me", () => clicked++);
            notice.OnPointerClick(new PointerEventData());
            // A click runs the action once and dismisses the notice, so the second click does
            // nothing.
            notice.OnPointerClick(new PointerEventData());
            Assert.Equal(1, clicked);

            // Loading takes a localization key, and the label shows its English text.
            Gui.Loading(true, "loading");
            Assert.True(Gui.self.loading.activeSelf);
            Assert.Equal("Loading", Scene.Get<Text>("Loading/Text").text);
            Gui.Loading(false);
            Assert.False(Gui.self.loading.activeSelf);
        }
    }

    [Fact]
    public void TheVersionLabelShowsANewerServerVersionAndTheMeterShowsFpsAndPing()
    {
        using (GameServer server = Scene.Start())
        {
            var plain = Add<Text>("Version");
            plain.gameObject.AddComponent<GameVersion>();
            Scene.Step();
            Assert.Equal("v0.1", plain.text);
            Scene.SignUp(server, "v@example.com");
            // The server now reports version 2, and GetUpdates asks it for the latest version.
            server.GameVersion = 2;
            MainMenu.GetUpdates();
            Text newer = null;
            // Each try adds a fresh label and steps once, so the label starts after the latest
            // reply. The loop ends when a label shows more than v0.1.
            Scene.StepUntil(() =>
            {
                newer = Add<Text>("Version");
                newer.gameObject.AddComponent<GameVersion>();
                Scene.Step();
                return newer.text != "v0.1";
            });
            // A newer server version is appended in green after the local one.
            Assert.Equal("v0.1 / <color=#00FF00FF>v0.2</color>", newer.text);

            var meter = Add<FPSMeter>("Meter");
            meter.text = Add<Text>();
            meter.pingText = Add<Text>();
            // The ping reading needs a Photon connection, and 15 further frames pass before both
            // meter texts are read.
            PhotonNetwork.ConnectUsingSettings("1");
            Scene.StepUntil(() => PhotonNetwork.connected);
            Scene.Step(15);
            Assert.Equal("fps: 50", meter.text.text);
            Assert.Equal("ping: 30", meter.pingText.text);
        }
    }

    [Fact]
    public void LinksOpenTheirUrlsAndButtonsPlayTheirSound()
    {
        using (GameServer server = Scene.Start())
        {
            var link = Add<ClickLink>("Link");
            link.url = "https://example.com/a";
            Scene.Click(link);
            var byLang = Add<LinkByLang>("ByLang");
            byLang.en = "https://example.com/en";
            byLang.ru = "https://example.com/ru";
            // With English chosen at Start, LinkByLang opens its en address.
            Scene.Click(byLang);
            // Reset does not clear Application.openedUrls, so only the last two entries are
            // compared.
            Assert.Equal(new[] { "https://example.com/a", "https://example.com/en" }, Application.openedUrls.Skip(Application.openedUrls.Count - 2));

            var button = Add<Button>("Button");
            button.gameObject.AddComponent<ButtonSoundOnClick>();
            Scene.Click(button);
            // The click sound may play on any AudioSource, so every source in the scene is
            // searched for the playing button clip.
            Assert.Contains(Object.FindObjectsOfType<AudioSource>(), s => s.isPlaying && s.clip == GameSettings.ButtonClickSound);
        }
    }

    [Fact]
    public void ListAndLayoutHelpersScrollSlideSwitchClampAndLayOut()
    {
        using (GameServer server = Scene.Start())
        {
            var scroll = Add<ScrollRect>("Scroll");
            scroll.content = Add<RectTransform>("Content");
            scroll.viewport = Add<RectTransform>("Viewport");
            // Content 500 wide in a 100-wide viewport leaves 400 to scroll, so one 100 step is 100
            // / 400 = 0.25 of the range.
            scroll.content.sizeDelta = new Vector2(500, 0);
            scroll.viewport.sizeDelta = new Vector2(100, 0);
            var right = Add<ScrollButton>("Right");
            right.scroll = scroll;
            right.moveHorizontal = true;
            right.step = 100;
            Scene.Click(right);
            Assert.Equal(0.25f, scroll.horizontalNormalizedPosition, 3);

            var tabs = Add<RectTransform>("Tabs").gameObject.AddComponent<TabsScroller>();
            tabs.GetComponent<RectTransform>().sizeDelta = new Vector2(200, 100);
            tabs.tabs = Enumerable.Range(0, 3).Select(i => Add<RectTransform>("Tab" + i)).ToList();
            foreach (var t in tabs.tabs) t.SetParent(tabs.transform);
            // One step lets the scroller start with its tabs in place before ShowTab is called.
            Scene.Step();
            // After three quick calls, the tab shown before stays active while the scroller slides
            // to tab 2. It is hidden only once tab 2 rests at zero.
            tabs.ShowTab(0);
            tabs.ShowTab(1);
            tabs.ShowTab(2);
            Assert.True(tabs.tabs[1].gameObject.activeSelf);
            Scene.StepUntil(() => tabs.active == 2 && tabs.tabs[2].anchoredPosition == Vector2.zero);
            Assert.False(tabs.tabs[1].gameObject.activeSelf);

            var toggle = Add<Toggle>("Toggle");
            var switcher = toggle.gameObject.AddComponent<ToggleBackgroundSwitcher>();
            switcher.actives = new[] { Scene.Object("On") };
            switcher.inactives = new[] { Scene.Object("Off") };
            int on = 0;
            switcher.onActive.AddListener(b => on++);
            Scene.Step();
            toggle.isOn = true;
            Assert.True(switcher.actives[0].activeSelf);
            Assert.False(switcher.inactives[0].activeSelf);
            // Turning the toggle on shows the actives, hides the inactives and fires onActive
            // exactly once.
            Assert.Equal(1, on);

            var num = Add<NumInput>("Num");
            num.input = Add<InputField>();
            num.min = 1;
            num.max = 3;
            num.input.text = "9";
            // OnChange clamps the typed 9 to the max of 3. Three Down calls then go 3 to 2 to 1,
            // and the last one stays at the min of 1.
            num.OnChange();
            Assert.Equal(3, num.Value);
            num.Down();
            num.Down();
            num.Down();
            Assert.Equal("1", num.input.text);

            var grid = Add<ObjectsGrid>("Grid");
            grid.size = new Vector2(10, 10);
            grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            grid.constraintValue = 2;
            for (int i = 0; i < 3; i++) Scene.Object("Cell", grid.transform);
            grid.Grid();
            // Cells are 10 by 10 in 2 columns, so child 2 starts row 1 at column 0. Its centre is
            // at x = 10 / 2 = 5 and y = 10 + 10 / 2 = 15.
            Assert.Equal(new Vector3(5, 15, 0), grid.transform.GetChild(2).localPosition);
            grid.spacing = new Vector2(2, 3);
            grid.Grid();
            // Spacing adds 3 to each row step, so y = 10 + 3 + 5 = 18. x stays 5 because column 0
            // has no spacing before it.
            Assert.Equal(new Vector3(5, 18, 0), grid.transform.GetChild(2).localPosition);

            var limiter = Add<BoundsLimiter>("Limiter");
            var sprite = Scene.Add<SpriteRenderer>("Sprite", limiter.transform);
            sprite.sprite = Sprite.Create(new Texture2D(400, 200), new Rect(0, 0, 400, 200), Vector2.zero);
            limiter.minExtents = new Vector2(-1, -1);
            limiter.maxExtents = new Vector2(1, 1);
            limiter.minScale = 0.1f;
            limiter.maxScale = 2;
            // Limit sets the scale from the sprite's bounds and the extents. Moving the object and
            // limiting again leaves the scale at 0.625, so here the position does not change it.
            limiter.Limit();
            Assert.Equal(0.625f, limiter.transform.localScale.x, 3);
            limiter.transform.position = new Vector3(3, 1, 0);
            limiter.Limit();
            Assert.Equal(0.625f, limiter.transform.localScale.x, 3);
        }
    }

    [Fact]
    public void TheMenuShowsTheCustomAdsInTurnEachForItsDurationAndTheButtonOpensTheShownOnesUrl()
    {
        using (GameServer server = Scene.SignedIn())
        {
            var first = Scene.Get<CustomAdPanel>("Menu/Ads/Ad0");
            var second = Scene.Get<CustomAdPanel>("Menu/Ads/Ad1");
            Assert.Equal("New cars in the laboratory!", first.text.text.text);
            Assert.Equal(new Color(1, 0.8f, 0, 1), first.text.text.color);
            // The first ad slides in to the centre before the second one appears.
            Scene.StepUntil(() => first.transform.localPosition == Vector3.zero);

            Scene.StepUntil(() => second.text.text.text == "Join the community!");
            // The time at which the second ad's text shows, used later to measure how long it is
            // shown.
            float shownAt = Time.time;
            // The next ad enters from x = 100 while the shown one leaves to x = -100.
            Assert.Equal(new Vector3(100, 0, 0), second.transform.localPosition);
            Scene.StepUntil(() => second.transform.localPosition == Vector3.zero);
            Assert.Equal(new Vector3(-100, 0, 0), first.transform.localPosition);
            Scene.Click(second);
            // The click opens the URL of the ad that is showing now.
            Assert.Equal("https://example.com/community", Application.openedUrls.Last());

            Scene.StepUntil(() => first.transform.localPosition.x > 0);
            // The first ad begins to come back adDuration seconds after the second appeared, to
            // within one decimal place.
            Assert.Equal(Scene.Get<CustomAds>().ads.adDuration, Time.time - shownAt, 1);
            Assert.Equal("New cars in the laboratory!", first.text.text.text);
        }
    }
}
