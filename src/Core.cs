/*
 * The game's hub, alive across scenes. It holds the signed-in player (authData with user, cars and
 * configs), runs coroutines for static code, starts the Main scene (language, then sign-in), shows
 * the player after sign-in, polls the server for updates and applies what every reply carries.
 */
using System.Collections;
using LitJson;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Core : MonoBehaviour
{
    public static readonly string emptyString = string.Empty;

    public static JsonData authData;
    public static string sessionID;
    public static int timeDiff;
    public static AuthService service;

    static Core self;

    public static JsonData user { get { return authData != null && authData.ContainsKey("user") ? authData["user"] : null; } }
    public static JsonData cars { get { return authData != null && authData.ContainsKey("cars") ? authData["cars"] : null; } }
    public static string userID { get { return user != null ? user["id"].ToString() : null; } }
    public static bool isAuthorized { get { return authData != null && !string.IsNullOrEmpty(sessionID); } }
    public static bool isInternetReachable { get { return System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable(); } }

    void Awake()
    {
        if (self && self != this)
        {
            Destroy(gameObject);
            return;
        }
        self = this;
        DontDestroyOnLoad(gameObject);
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    void OnDestroy()
    {
        if (self == this)
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
        }
    }

    static Core Instance
    {
        get
        {
            if (!self)
            {
                new GameObject("Core").AddComponent<Core>();
            }
            return self;
        }
    }

    public static void Coroutine(IEnumerator routine)
    {
        Instance.StartCoroutine(routine);
    }

    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (scene.name == "Main")
        {
            StartCoroutine(StartMain());
        }
    }

    /// <summary>
    /// Once the scene's scripts are up: the language file, then on first run the language panel,
    /// else the saved sign-in (or the player again when coming back from a battle).
    /// </summary>
    IEnumerator StartMain()
    {
        yield return null;
        if (Localization.langs.Count == 0)
        {
            Localization.Load();
            while (Localization.langs.Count == 0)
            {
                yield return null;
            }
        }
        if (isAuthorized)
        {
            OnAutorize();
        }
        else if (!PlayerPrefs.HasKey("lang"))
        {
            PanelLangs.Init();
        }
        else
        {
            LoginPanel.TryAutorize();
        }
    }

    public static void OnLangSelected()
    {
        LoginPanel.TryAutorize();
    }

    public static void OnAutorize()
    {
        Gui.LoadingOverlay(false);
        Gui.Loading(false);
        Gui.ShowMenu(true);
        MainMenu.SetCurrency();
        Instance.CancelInvoke("RequestUpdates");
        Instance.InvokeRepeating("RequestUpdates", GameSettings.FastUpdateDilation, GameSettings.FastUpdateDilation);
    }

    /// <summary>
    /// The periodic poll: the global chat's cursor goes along, the reply comes back through OnUpdates.
    /// </summary>
    void RequestUpdates()
    {
        if (!isAuthorized || SceneManager.GetActiveScene().name != "Main")
        {
            return;
        }
        JsonData data = new JsonData();
        data.SetJsonType(JsonType.Object);
        if (GlobalChat.self)
        {
            data["chat"] = GlobalChat.GetDataForRequest();
        }
        PHP.Request(PHPAction.Updates, data);
    }

    /// <summary>
    /// Applies to the game whatever a server reply carries: currency, the cars as the server has them, a newer version, chat, private messages, a notice.
    /// </summary>
    public static void OnUpdates(JsonData response)
    {
        if (response == null || !response.IsObject)
        {
            return;
        }
        bool currency = false;
        foreach (string key in new[] { "gold", "silver" })
        {
            if (response.ContainsKey(key) && user != null)
            {
                user[key] = response[key].ToInt();
                currency = true;
            }
        }
        if (currency)
        {
            MainMenu.SetCurrency();
        }
        if (response.ContainsKey("cars") && authData != null)
        {
            authData["cars"] = response["cars"];
        }
        if (response.ContainsKey("version"))
        {
            GameVersion.SetVersion(response["version"].ToInt());
        }
        if (response.ContainsKey("chat") && response["chat"] != null && response["chat"].IsObject)
        {
            GlobalChat.SetMessages(response["chat"]);
        }
        if (response.ContainsKey("messages") && response["messages"] != null && response["messages"].IsArray)
        {
            ChatContacts.OnMessages(response["messages"]);
        }
        if (response.ContainsKey("notice") && response["notice"] != null)
        {
            NotificationPanel.Show(Localization.Get(response["notice"].ToString()));
        }
    }

    public static void OnLogout()
    {
        authData = null;
        sessionID = null;
        PlayerPrefs.Save();
        if (Facebook.Unity.FB.IsLoggedIn)
        {
            Facebook.Unity.FB.LogOut();
        }
        if (PhotonNetwork.connected)
        {
            PhotonNetwork.Disconnect();
        }
        Instance.CancelInvoke("RequestUpdates");
        ChatContacts.Clear();
        Hangar.SelectedCarID = null;
        Hangar.editedCar = null;
        Hangar.carEdited = false;
        Hangar.currentDetails.Clear();
        SceneManager.LoadScene("Main");
    }
}
