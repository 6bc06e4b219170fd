using System;
using System.IO;
using System.Threading;
using GameServerStandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Builds what a scene would hold (Scenes/NAME.json when the game loads NAME) and runs the frame loop.</summary>
public static class Scene
{
    public static GameObject root;

    static Scene()
    {
        SceneManager.sceneLoaded += (scene, mode) =>
        {
            string file = Path.Combine(AppContext.BaseDirectory, "Scenes", scene.name + ".json");
            if (File.Exists(file))
            {
                var prefab = (GameObject)AssetLoader.Load(File.ReadAllText(file), scene.name, typeof(GameObject), n => Resources.Load(n, typeof(UnityEngine.Object)));
                root = UnityEngine.Object.Instantiate(prefab);
                root.name = scene.name;
            }
        };
    }

    /// <summary>A fresh engine, PlayerPrefs and caches in a new folder, and the game's static state cleared.</summary>
    public static void Reset()
    {
        EngineLoop.Reset();
        PhotonNetwork.Reset();
        string folder = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", folder);
        foreach (string name in new[] { "bundles", "loading" })
        {
            object loaded = typeof(BundlesManager).GetField(name, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
            loaded.GetType().GetMethod("Clear").Invoke(loaded, null);
        }
        Localization.langs.Clear();
        Localization.dictionary.Clear();
        Localization.fields.Clear();
        Localization.currentLang = null;
        Core.authData = null;
        Core.sessionID = null;
        MatchController.testMode = MatchController.matchWithBot = MatchController.simulateEnemy = MatchController.isBattleScene = false;
        CameraController.self = null;
        GameVersion.SetVersion(0);
        ((System.Collections.IList)typeof(PHP).GetField("currentRequests", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null)).Clear();
        Hangar.carEdited = false;
        Hangar.SelectedCarID = null;
        Hangar.currentDetails.Clear();
        Debug.errors.Clear();
        root = null;
    }

    /// <summary>Reset, the server stand-in on a free port with GameSettings pointed at it; then, unless told not
    /// to, the game boots as the start does (bundles preloaded) into the Main scene, with a language already chosen
    /// when one is given.</summary>
    public static GameServer Start(string lang = "en", bool boot = true)
    {
        Reset();
        GameServer server = GameServer.Start(0, GameServer.FindBundles(AppContext.BaseDirectory));
        GameSettings.Instance._phpUrl = "http://127.0.0.1:" + server.Port + "/";
        GameSettings.Instance._bundlesUrl = GameSettings.Instance._phpUrl + "bundles/";
        if (lang != null) PlayerPrefs.SetString("lang", lang);
        if (boot)
        {
            SceneManager.LoadNow("Boot");
            Program.CreateFirstScene();
            StepUntil(() => root && root.name == "Main");
            StepUntil(() => Localization.langs.Count > 0);
            Step(3);
        }
        return server;
    }

    /// <summary>Loads the scene as the game does, and waits for its start to settle.</summary>
    public static void Load(string name)
    {
        SceneManager.LoadScene(name);
        StepUntil(() => root && root.name == name && SceneManager.GetActiveScene().name == name);
        Step(3);
    }

    /// <summary>A component of the current scene, inactive ones too.</summary>
    public static T Get<T>(string path = null) where T : Component
    {
        Transform t = path == null ? root.transform : root.transform.Find(path);
        return path == null ? t.GetComponentInChildren<T>(true) : t.GetComponent<T>();
    }

    /// <summary>A new object of the current scene, under the parent, with the component.</summary>
    public static T Add<T>(string name, Transform parent = null, bool active = true) where T : Component
    {
        return Object(name, parent, active).AddComponent<T>();
    }

    public static GameObject Object(string name, Transform parent = null, bool active = true)
    {
        var go = new GameObject(name);
        if (parent) go.transform.SetParent(parent, false);
        go.SetActive(active);
        return go;
    }

    public static GameObject Find(string path) => root.transform.Find(path).gameObject;

    public static void Step(int frames = 1)
    {
        for (int i = 0; i < frames; i++) EngineLoop.Step();
    }

    /// <summary>Steps until the condition holds, letting real replies arrive; fails after the timeout.</summary>
    public static void StepUntil(Func<bool> condition, double seconds = 15)
    {
        DateTime end = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition())
        {
            if (DateTime.UtcNow > end) throw new TimeoutException("Condition not met; errors: " + string.Join("\n", Debug.errors));
            EngineLoop.Step();
            Thread.Sleep(1);
        }
    }

    /// <summary>Waits until the game's pending server requests are answered.</summary>
    public static void Settle()
    {
        StepUntil(() => !PHP.Contains(PHPAction.Login) && !PHP.Contains(PHPAction.Singup) && !PHP.Contains(PHPAction.Regcode) && !(Gui.self && Gui.self.loading.activeSelf));
        Step(2);
    }

    /// <summary>The message the pop-up shows, "" when closed.</summary>
    public static string Message => Get<ConfirmPanel>().gameObject.activeSelf ? Get<ConfirmPanel>().text.text : "";

    public static void Type(string path, string text) => Get<InputField>(path).text = text;

    /// <summary>Signs up by e-mail through the login panel and confirms with the mailed code.</summary>
    public static void SignUp(GameServer server, string email, string pass = "secret", string name = "Tester")
    {
        Get<LoginPanel>().TogglePanels(2);
        Type("Login/SignUp/Email", email);
        Type("Login/SignUp/Name", name);
        Type("Login/SignUp/Password", pass);
        Type("Login/SignUp/Repeat", pass);
        Get<LoginPanel>().Singup();
        StepUntil(() => Find("Login/Verify").activeSelf);
        Type("Login/Verify/Code", server.mail[server.mail.Count - 1].Split(' ')[^1]);
        Get<LoginPanel>().Verify();
        StepUntil(() => Core.isAuthorized);
        Settle();
    }

    /// <summary>Booted, signed up and in the main menu with the hangar showing the first car.</summary>
    public static GameServer SignedIn(string email = "player@example.com")
    {
        GameServer server = Start();
        StepUntil(() => !Find("Overlay").activeSelf);
        SignUp(server, email);
        StepUntil(() => Hangar.self.editingVehicle.constructed);
        Step(3);
        StepUntil(() => Hangar.self.editingVehicle.constructed);
        return server;
    }

    /// <summary>Logs out and in again by e-mail, so the game takes the server's state afresh.</summary>
    public static void Relogin(string email = "player@example.com", string pass = "secret")
    {
        Get<Profile>().Logout();
        StepUntil(() => root && Find("Login").activeSelf && !Find("Overlay").activeSelf);
        Type("Login/LogIn/Email", email);
        Type("Login/LogIn/Password", pass);
        Get<LoginPanel>().Login();
        StepUntil(() => Core.isAuthorized && Hangar.self.editingVehicle.constructed);
        Step(3);
        StepUntil(() => Hangar.self.editingVehicle.constructed);
    }

    public static void Yes() => Get<ConfirmPanel>().Ok();

    /// <summary>A finger put down and lifted at a world point, as the touch screen reports it.</summary>
    public static void Tap(Vector3 world)
    {
        Vector2 screen = Camera.main.WorldToScreenPoint(world);
        Input.touches.Add(new Touch { position = screen, phase = TouchPhase.Began });
        Step();
        Input.touches.Clear();
        Input.touches.Add(new Touch { position = screen, phase = TouchPhase.Ended });
        Step();
        Input.touches.Clear();
    }

    public static void Click(Component c) => UnityEngine.EventSystems.ExecuteEvents.Click(c.gameObject);
}
