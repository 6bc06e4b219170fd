/*
 * The scene's interface root: the loading indicator with its text, the overlay that covers the
 * screen while signing in, the sign-in and menu screens, and the canvas that damage numbers go under.
 */
using UnityEngine;

public class Gui : MonoBehaviour
{
    public static Gui self;
    public static Canvas canvas;

    public Canvas mainCanvas;
    public GameObject loading;
    public Localization loadingText;
    public GameObject loadingOverlay;
    public GameObject loginScreen;
    public GameObject menuScreen;

    void Awake()
    {
        self = this;
        canvas = mainCanvas;
    }

    public static void Loading(bool state = true, string text = null)
    {
        if (!self || !self.loading)
        {
            return;
        }
        self.loading.SetActive(state);
        if (!state)
        {
            LoadingOverlay(false);
        }
        if (self.loadingText)
        {
            self.loadingText.SetPhrase(state && text != null ? text : string.Empty);
        }
    }

    public static void LoadingOverlay(bool state)
    {
        if (self && self.loadingOverlay)
        {
            self.loadingOverlay.SetActive(state);
        }
    }

    /// <summary>
    /// The menu once signed in, the sign-in screen before.
    /// </summary>
    public static void ShowMenu(bool state)
    {
        if (!self)
        {
            return;
        }
        if (self.loginScreen)
        {
            self.loginScreen.SetActive(!state);
        }
        if (self.menuScreen)
        {
            self.menuScreen.SetActive(state);
        }
    }
}
