/*
 * Signs a user in through Facebook, Google Play game services or email and password, and remembers
 * the choice for next launch. Every route builds a JsonData request and sends it with PHP.Request,
 * and login and verification responses go to AutorizeCallback, which stores session data in Core
 * and saves login_service and user_id to PlayerPrefs. TryAutorize reads login_service back to
 * repeat the last successful method. The static self, set in Awake, lets the static entry points
 * reach the scene instance, so Awake must run first. Each route turns the loading indicator on and
 * its failure paths turn it off.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using LitJson;
using UnityEngine;
using UnityEngine.UI;
using VoxelBusters.NativePlugins;

public class LoginPanel : MonoBehaviour
{
    public GameObject[] panels;
    public bool forceGmailEmail;
    public Localization gp_login;

    [Header("Log in")] public InputField logEmail;
    public InputField logPassword;

    [Header("Verify")] public InputField verEmail;
    public InputField verCode;

    [Header("Sing Up")] public InputField singEmail;
    public InputField singName;
    public InputField singPassword;
    public InputField singPasswordRepeat;

    private static LoginPanel self;

    void Awake()
    {
        self = this;
    }

    public void TogglePanels(int num)
    {
        // Only the panel at index num stays active; an index outside the array hides them all.
        for (int i = 0; i < panels.Length; i++) 
        {
            panels[i].SetActive(i == num);
        }
    }

    public static void TryAutorize()
    {
        self.gp_login.SetPhrase("login_gp");
        // -1 means no earlier successful login was saved, or a failed one reset it.
        int service = PlayerPrefs.GetInt("login_service", -1);

        if (service >= 0)
        {
            Core.service = (AuthService) service;

            if (Core.service == AuthService.FaceBook)
            {
                FBLogin();
            }
            else if (Core.service == AuthService.GooglePlay)
            {
                self.GPLogin();
            }
            else if (Core.service == AuthService.Email)
            {
                // Email login is replayed with the address and password saved by Login or Singup.
                Gui.Loading(true, "loading");

                JsonData request = new JsonData();

                string email  = PlayerPrefs.GetString("email");
                string passwd = PlayerPrefs.GetString("pass");
                request["service"] = AuthService.Email.GetString();
                request["user_id"] = email;
                request["pass"] = passwd;
                
                PHP.Request(PHPAction.Login, request, AutorizeCallback, true);
            }
        }
        else
        {
            Gui.LoadingOverlay(false);
            Gui.Loading(false, "loading");
        }
    }

    public void Button_FBLogin(bool isOn)
    {
        if(isOn)
            FBLogin();
    }
    public static void FBLogin()
    {
        Gui.Loading(true, "loading");
        
        if (!FB.IsInitialized)
            FB.Init(FBInitCallback);
        else 
            FBInitCallback();
    }
    static void FBInitCallback()
    {
        if (FB.IsInitialized)
        {
            FB.ActivateApp();

            if (FB.IsLoggedIn)
            {
                string userid = PlayerPrefs.GetString("user_id");
                // An existing Facebook session is reused only when no account was saved or the
                // saved id matches this one with the "fb_" prefix that the comparison adds.
                if (string.IsNullOrEmpty(userid) || ("fb_" + AccessToken.CurrentAccessToken.UserId) == userid)
                    FBAuthCallback(null);
                else//logout current account before login to new one
                {
                    FB.LogOut();
                    Gui.Loading(false, "loading");
                }
            }
            else
            {
                var perms = new List<string>() { "public_profile", "email" };
                FB.LogInWithReadPermissions(perms, FBAuthCallback);
            }
        }
        else
        {
            Gui.Loading(false, "loading");
        }
    }
    private static void FBAuthCallback(ILoginResult result)
    {
        if (FB.IsLoggedIn)
        {
            FB.API("/me?fields=name,email,picture", HttpMethod.GET, FacebookCallback);
        }
        else
        {
            Gui.Loading(false, "loading");
        }
    }
    static void FacebookCallback(IGraphResult result)
    {
        if (result.Error != null)
        {
            Gui.Loading(false, "loading");
            ConfirmPanel.Show(Localization.Get(result.Error), null);
        }
        else
        {
            // TryGetValue leaves these null when Facebook omits the field, e.g. no email
            // permission.
            string name;
            string mail;

            result.ResultDictionary.TryGetValue("name", out name);
            result.ResultDictionary.TryGetValue("email", out mail);

            //Avatar
            string url = string.Empty;
            // Any missing key or failed cast in the picture data is swallowed, leaving url empty
            // so no image field is sent.
            try
            {
                var pic  = result.ResultDictionary["picture"] as Dictionary<string, object>;
                var data = pic["data"] as Dictionary<string, object>;

                bool silhouette;
                data.TryGetValue("is_silhouette", out silhouette);

                // When is_silhouette is absent silhouette stays false, so the url is still used.
                if (!silhouette)
                {
                    url = data["url"] as string;
                }
            }
            catch { }

            JsonData request = new JsonData();
            request["user_id"] = AccessToken.CurrentAccessToken.UserId;
            request["service"] = AuthService.FaceBook.GetString();
            request["name"] = name;
            request["email"] = mail;
            if(!string.IsNullOrEmpty(url))
                request["image"] = url;
            request["token"] = AccessToken.CurrentAccessToken.TokenString;

            PHP.Request(PHPAction.Singup, request, AutorizeCallback);
        }
    }
    public void Button_GPLogin(bool isOn)
    {
        if(isOn)
            GPLogin();
    } 
    public void GPLogin()
    {
        Gui.Loading(true, "loading");
        
        if (!NPBinding.GameServices.LocalUser.IsAuthenticated)
        {
            NPBinding.GameServices.LocalUser.Authenticate(GPAuthCallback);
        }
        else
        {
            // Already authenticated but without an identifier: sign out and authenticate again
            // through GPSingOutCallback.
            if (string.IsNullOrEmpty(NPBinding.GameServices.LocalUser.Identifier))
            {
                NPBinding.GameServices.LocalUser.SignOut(GPSingOutCallback);
            }
            else
            {
                GPAuthCallback(true, string.Empty);
            }
        }
    }
    void GPSingOutCallback(bool result, string _error)
    {
        if (result)
        {
            NPBinding.GameServices.LocalUser.Authenticate(GPAuthCallback);
        }
        else
        {
            Gui.Loading(false, "loading");
            ConfirmPanel.Show(Localization.Get("cant_feth_account"), null);
        }
    }
    void GPAuthCallback(bool result, string _error)
    {
        if (!result)
        {
            Gui.Loading(false, "loading");
            ConfirmPanel.Show(Localization.Get("gp_auth_failed"), null);
        }
        else
        {
            JsonData request = new JsonData();
            request["user_id"] = NPBinding.GameServices.LocalUser.Identifier;
            request["service"] = AuthService.GooglePlay.GetString();
            request["name"] = NPBinding.GameServices.LocalUser.Alias;
            // Google Play gives no email here, so an empty string is sent.
            request["email"] = string.Empty;

            PHP.Request(PHPAction.Singup, request, AutorizeCallback);
        }
    }
    
    public void Login()
    {
        string email = logEmail.text.Trim();
        string passwd = logPassword.text.Trim();

        if(string.IsNullOrEmpty(email))
        {
            ConfirmPanel.Show(Localization.Get("email_empty"), null);
            return;
        }
        if(string.IsNullOrEmpty(passwd))
        {
            ConfirmPanel.Show(Localization.Get("pass_empty"), null);
            return;
        }

        Gui.Loading(true, "loading");

        JsonData request = new JsonData();
        request["user_id"] = email;
        request["service"] = AuthService.Email.GetString();
        request["pass"] = passwd;

        // Saved before the server replies so TryAutorize can repeat the login; a failed reply
        // wipes them in AutorizeCallback.
        PlayerPrefs.SetString("email", email);
        PlayerPrefs.SetString("pass", passwd);

        PHP.Request(PHPAction.Login, request, AutorizeCallback);
    }
    public void Verify()
    {
        string email = verEmail.text.Trim();
        string code = verCode.text.Trim();

        if(string.IsNullOrEmpty(email))
        {
            ConfirmPanel.Show(Localization.Get("email_empty"), null);
            return;
        }
        if(string.IsNullOrEmpty(code))
        {
            ConfirmPanel.Show(Localization.Get("code_empty"), null);
            return;
        }

        // Unlike Login, no loading indicator is shown before this request.
        JsonData request = new JsonData();
        request["user_id"] = email;
        request["code"] = code;

        PHP.Request(PHPAction.Regcode, request, AutorizeCallback);
    }
    public void Singup()
    {
        string email = singEmail.text.Trim();
        // The trimmed address is written back so SingupCallback can copy it into the verify form.
        singEmail.text = email;

        if(!Utils.IsValidEmail(email))
        {
            ConfirmPanel.Show(Localization.Get("invalid_email"), null);
            return;
        }
        
        string passwd = singPassword.text.Trim();
        if(string.IsNullOrEmpty(passwd))
        {
            ConfirmPanel.Show(Localization.Get("pass_empty"), null);
            return;
        }
        if(passwd != singPasswordRepeat.text.Trim())
        {
            ConfirmPanel.Show(Localization.Get("pass_match_error"), null);
            return;
        }

        string _name = singName.text.Trim();
        if(string.IsNullOrEmpty(_name))
        {
            ConfirmPanel.Show(Localization.Get("name_empty"), null);
            return;
        }

        JsonData request = new JsonData();
        request["service"] = AuthService.Email.GetString();
        request["user_id"] = email;
        request["email"] = email;
        request["pass"] = passwd;
        request["name"] = _name;

        PlayerPrefs.SetString("email", email);
        PlayerPrefs.SetString("pass", passwd);

        // Validation stops at the first failing check in order: email format, password empty,
        // passwords not matching, name empty.
        PHP.Request(PHPAction.Singup, request, SingupCallback);
    }
    void SingupCallback(JsonData data)
    {
        if (PHP.IsSuccess(data))
        {
            object verification = 0;
            // A "verification" key means the account needs a code, so the verify panel (index 1)
            // opens with the email filled in; otherwise the reply is treated as a finished login.
            // A failed reply does nothing here.
            if (data.TryGet("verification", ref verification))
            {
                TogglePanels(1);
                verEmail.text = singEmail.text;
            }
            else
            {
                AutorizeCallback(data);
            }
        }
    }

    private static void AutorizeCallback(JsonData data)
    {
        if (PHP.IsSuccess(data))
        {
            Core.authData = data;
            Core.sessionID = data["i"].ToString();
            // Difference between local and server time, e.g. local 1000 and server "t" 990 give
            // 10.
            Core.timeDiff = Utils.GetTimeStamp() - (int)data["t"];
            AuthService res;
            // The stored service comes from the server's user data, not from the route used, so
            // TryAutorize replays what the server reported.
            Utils.GetService(Core.user["service"].ToString(), out res);
            Core.service = res;
            PlayerPrefs.SetInt("login_service", (int)Core.service);
            PlayerPrefs.SetString("user_id", Core.userID);
            Core.OnAutorize();
        }
        else
        {
            PlayerPrefs.SetInt("login_service", -1);
            PlayerPrefs.SetString("user_id", string.Empty);
            PlayerPrefs.SetString("pass", string.Empty);
            // DeleteAll clears every PlayerPrefs key, including ones outside login, so the next
            // TryAutorize finds login_service missing and takes the -1 path.
            PlayerPrefs.DeleteAll();

            Gui.Loading(false, "loading");
        }
        // Flushes the PlayerPrefs writes from either branch to disk.
        PlayerPrefs.Save();
    }
}
