/*
 * Drives the login panel of a booted game against the test GameServer through e-mail sign-up, code
 * verification, e-mail login, the FaceBook and GooglePlay buttons, logout and the automatic
 * sign-in at start. Each test begins from Open, which waits until the boot overlay is hidden
 * before the form gets input. The checks read the pop-up text through Scene.Message and Core's
 * signed-in state. They also read the PlayerPrefs keys login_service, email and pass that the game
 * keeps between runs, and the server's own mail and player lists.
 */
using GameServerStandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SignInTests
{
    /// <summary>
    /// Boots into Main with English chosen, then waits for the Overlay to hide, because the tests
    /// only type into the form after that.
    /// </summary>
    static GameServer Open()
    {
        GameServer server = Scene.Start();
        Scene.StepUntil(() => !Scene.Find("Overlay").activeSelf);
        return server;
    }

    static void Ok() => Scene.Get<ConfirmPanel>().Ok();

    [Fact]
    public void SignUpByEmailChecksTheFormThenAsksForTheMailedCode()
    {
        using (GameServer server = Open())
        {
            var login = Scene.Get<LoginPanel>();
            // Panel 2 is the sign-up form, as the field paths that follow show.
            login.TogglePanels(2);
            Scene.Type("Login/SignUp/Email", "not an email");
            // The checks run in a fixed order: e-mail format, password present, passwords equal,
            // name present. Each new message replaces the open one, so the test does not always
            // close the pop-up before the next try.
            login.Singup();
            Assert.Equal("The email is not valid", Scene.Message);
            Ok();
            Scene.Type("Login/SignUp/Email", " ann@example.com ");
            login.Singup();
            Assert.Equal("Enter the password", Scene.Message);
            Scene.Type("Login/SignUp/Password", "secret");
            Scene.Type("Login/SignUp/Repeat", "other");
            login.Singup();
            Assert.Equal("The passwords differ", Scene.Message);
            Scene.Type("Login/SignUp/Repeat", "secret");
            login.Singup();
            Assert.Equal("Enter a name", Scene.Message);
            Ok();

            Scene.Type("Login/SignUp/Name", "Ann");
            login.Singup();
            // The server reply arrives over the frame loop, so the test steps until the Verify
            // form appears instead of asserting at once.
            Scene.StepUntil(() => Scene.Find("Login/Verify").activeSelf);
            Assert.Equal("ann@example.com", Scene.Get<InputField>("Login/Verify/Email").text);
            Assert.False(Scene.Find("Login/SignUp").activeSelf);
            Assert.Contains("ann@example.com", server.mail[0]);
            // Sign-up alone does not sign in; only a verified code does.
            Assert.False(Core.isAuthorized);
        }
    }

    [Fact]
    public void VerifyRefusesEmptyFieldsAndAWrongCodeAndTheRightCodeSignsIn()
    {
        using (GameServer server = Open())
        {
            var login = Scene.Get<LoginPanel>();
            login.TogglePanels(2);
            Scene.Type("Login/SignUp/Email", "bob@example.com");
            Scene.Type("Login/SignUp/Name", "Bob");
            Scene.Type("Login/SignUp/Password", "pw");
            Scene.Type("Login/SignUp/Repeat", "pw");
            login.Singup();
            Scene.StepUntil(() => Scene.Find("Login/Verify").activeSelf);

            // Verify checks the e-mail field before the code, and neither check needs the server.
            Scene.Type("Login/Verify/Email", "");
            login.Verify();
            Assert.Equal("Enter the email", Scene.Message);
            Scene.Type("Login/Verify/Email", "bob@example.com");
            login.Verify();
            Assert.Equal("Enter the code", Scene.Message);
            Ok();
            Scene.Type("Login/Verify/Code", "000");
            login.Verify();
            Scene.StepUntil(() => Scene.Message != "");
            Assert.Equal("Wrong code", Scene.Message);
            Ok();

            // The code is the last space-separated word of the first mail the server sent.
            Scene.Type("Login/Verify/Code", server.mail[0].Split(' ')[^1]);
            login.Verify();
            Scene.StepUntil(() => Scene.Find("Menu").activeSelf);
            // Core.user now holds the name given at sign-up.
            Assert.Equal("Bob", Core.user["name"].ToString());
            Assert.False(Scene.Find("Login").activeSelf);
        }
    }

    [Fact]
    public void LogInByEmailChecksTheFormClearsAWrongLoginAndKeepsTheRightOne()
    {
        using (GameServer server = Open())
        {
            // A full sign-up followed by logout leaves an account on the server and the login form
            // showing.
            Scene.SignUp(server, "cat@example.com", "meow", "Cat");
            Scene.Get<Profile>().Logout();
            Scene.StepUntil(() => Scene.root && Scene.Find("Login").activeSelf && !Scene.Find("Overlay").activeSelf);
            var login = Scene.Get<LoginPanel>();

            // Empty-field checks are local, so their message is there without stepping. Only the
            // wrong password needs the server's reply, hence the StepUntil below.
            login.Login();
            Assert.Equal("Enter the email", Scene.Message);
            Scene.Type("Login/LogIn/Email", "cat@example.com");
            login.Login();
            Assert.Equal("Enter the password", Scene.Message);
            Ok();
            Scene.Type("Login/LogIn/Password", "woof");
            login.Login();
            Scene.StepUntil(() => Scene.Message != "");
            Assert.Equal("Wrong email or password", Scene.Message);
            // A refused login stores neither the service nor the e-mail.
            Assert.Equal(-1, PlayerPrefs.GetInt("login_service", -1));
            Assert.False(PlayerPrefs.HasKey("email"));
            Ok();

            Scene.Type("Login/LogIn/Password", "meow");
            login.Login();
            Scene.StepUntil(() => Scene.Find("Menu").activeSelf);
            Scene.Settle();
            // Only a successful login keeps the service, e-mail and password, which a later start
            // reads to sign in again.
            Assert.Equal((int)AuthService.Email, PlayerPrefs.GetInt("login_service", -1));
            Assert.Equal("cat@example.com", PlayerPrefs.GetString("email"));
            Assert.Equal("meow", PlayerPrefs.GetString("pass"));
            Assert.Equal("Cat", Scene.Get<InputField>("Menu/Profile/Nickname").text);
            // A new account starts with 50 gold and 1000 silver.
            Assert.Equal("50", Scene.Get<Text>("Menu/Gold").text);
            Assert.Equal("1000", Scene.Get<Text>("Menu/Silver").text);
        }
    }

    [Fact]
    public void AtStartTheKeptServiceSignsInAgainAndWithNoneTheLoginPanelStays()
    {
        using (GameServer server = Open())
        {
            Assert.True(Scene.Find("Login").activeSelf);
            Assert.False(Core.isAuthorized);

            Scene.SignUp(server, "dan@example.com", "pw", "Dan");
            // The e-mail account's id is kept so the end of the test can show that the e-mail
            // sign-in returned to the same player.
            string id = Core.userID;
            foreach (AuthService service in new[] { AuthService.Email, AuthService.FaceBook, AuthService.GooglePlay })
            {
                // Clearing the session makes the reload of Main sign in from the kept
                // login_service alone, as a fresh start would.
                Core.authData = null;
                Core.sessionID = null;
                PlayerPrefs.SetInt("login_service", (int)service);
                Scene.Load("Main");
                Scene.StepUntil(() => Core.isAuthorized && Scene.Find("Menu").activeSelf);
                Assert.Equal(service, Core.service);
            }
            Assert.Equal(id, server.players.Find(p => p.service == "email").id);
            // The e-mail account plus one new player each from the FaceBook and GooglePlay
            // services makes 3.
            Assert.Equal(3, server.players.Count);
        }
    }

    [Fact]
    public void FacebookAndGooglePlayButtonsSignInThroughTheirServices()
    {
        using (GameServer server = Open())
        {
            Scene.Get<LoginPanel>().Button_FBLogin(true);
            Scene.StepUntil(() => Core.isAuthorized);
            Assert.Equal(AuthService.FaceBook, Core.service);
            // The test expects the FaceBook account to carry the user name of the account running
            // the tests.
            Assert.Equal(System.Environment.UserName, Core.user["name"].ToString());

            Scene.Get<Profile>().Logout();
            Scene.StepUntil(() => Scene.root && Scene.Find("Login").activeSelf && !Scene.Find("Overlay").activeSelf);
            Scene.Get<LoginPanel>().Button_GPLogin(true);
            Scene.StepUntil(() => Core.isAuthorized);
            Assert.Equal(AuthService.GooglePlay, Core.service);
            // A button sign-in also keeps its service for the next start.
            Assert.Equal((int)AuthService.GooglePlay, PlayerPrefs.GetInt("login_service", -1));
        }
    }

    [Fact]
    public void LoggingOutFromTheProfileForgetsTheServiceAndShowsTheLoginPanel()
    {
        using (GameServer server = Open())
        {
            Scene.SignUp(server, "eve@example.com");
            Scene.Get<Profile>().Logout();
            Scene.StepUntil(() => Scene.root && Scene.Find("Login").activeSelf && !Scene.Find("Overlay").activeSelf);
            Assert.False(Core.isAuthorized);
            // Logout removes the kept service, so a later start would stay on the login panel.
            Assert.Equal(-1, PlayerPrefs.GetInt("login_service", -1));
            Assert.False(Scene.Find("Menu").activeSelf);

            Scene.Get<LoginPanel>().Button_FBLogin(true);
            Scene.StepUntil(() => Core.isAuthorized && Hangar.self.editingVehicle.constructed);
            // After signing in with a new account the hangar selects that player's first car, id
            // <userID>_1, builds it and shows its title.
            Assert.Equal(Core.userID + "_1", Hangar.SelectedCarID);
            Assert.Equal(Core.cars[Hangar.SelectedCarID]["title"].ToString(), Hangar.self.editingVehicleTitle.text);
            Assert.NotNull(Hangar.self.editingVehicle.body);
        }
    }

    [Fact]
    public void AKeptLoginThatTheServerRefusesAtStartLeavesTheLoginFormUsable()
    {
        using (GameServer server = Open())
        {
            Scene.SignUp(server, "fay@example.com", "pw", "Fay");
            Core.authData = null;
            // A stored password that no longer matches makes the automatic login at start fail.
            PlayerPrefs.SetString("pass", "old");
            Scene.Load("Main");
            Scene.StepUntil(() => Scene.Message != "");
            Assert.Equal("Wrong email or password", Scene.Message);
            Ok();
            // The overlay is hidden after the refusal, so the login form below takes input again.
            Assert.False(Scene.Find("Overlay").activeSelf);

            Scene.Type("Login/LogIn/Email", "fay@example.com");
            Scene.Type("Login/LogIn/Password", "pw");
            Scene.Get<LoginPanel>().Login();
            Scene.StepUntil(() => Core.isAuthorized && Scene.Find("Menu").activeSelf);
        }
    }
}
