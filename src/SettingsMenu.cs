/*
 * Settings panel with sound, music and effect toggles saved in PlayerPrefs, a language picker that
 * cycles through Localization.langs, and a give-up button for battles. OnStart reads the saved
 * toggles, which default to on, and shows the current language's flag image; the setters store
 * each choice and apply it at once.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsMenu : MonoBehaviour, IAwakeable
{
    public Toggle sounds;
    public Toggle music;
    public Toggle fx;
    public Text giveUpText;
    public GameObject langsPanel;
    public Image langImage;

    int langIndex = -1;

    public void OnAwake()
    {
    }

    public void OnStart()
    {
        if (giveUpText)
        {
            giveUpText.text = Localization.Get(MatchController.testMode ? "exit_battle" : "give_up");
        }
        sounds.isOn = PlayerPrefs.GetInt("sounds", 1) == 1;
        music.isOn = PlayerPrefs.GetInt("music", 1) == 1;
        fx.isOn = PlayerPrefs.GetInt("fx", 1) == 1;

        if (langsPanel)
        {
            // IndexOf gives -1 when the current language is not listed; the image is then left
            // unset and NextLang starts from index 0.
            langIndex = Localization.langs.IndexOf(Localization.currentLang);
            if (langIndex >= 0 && langIndex < Localization.langs.Count)
            {
                langImage.sprite = Resources.Load<Sprite>("Langs/" + Localization.langs[langIndex]);
            }
        }
    }

    public void NextLang()
    {
        ++langIndex;
        // Wraps past the end; with 3 languages, index 2 goes to 0.
        if (langIndex < 0 || langIndex >= Localization.langs.Count)
        {
            langIndex = 0;
        }
        if (Localization.langs.Count > langIndex)
        {
            langImage.sprite = Resources.Load<Sprite>("Langs/" + Localization.langs[langIndex]);
            Localization.SetLang(Localization.langs[langIndex]);
        }
    }
    public void PrevLang()
    {
        --langIndex;
        if (langIndex < 0 || langIndex >= Localization.langs.Count)
        {
            // Wraps before the start to the last language; with an empty list this is -1, which
            // the guard below skips.
            langIndex = Localization.langs.Count - 1;
        }
        if (langIndex >= 0 && Localization.langs.Count > langIndex)
        {
            langImage.sprite = Resources.Load<Sprite>("Langs/" + Localization.langs[langIndex]);
            Localization.SetLang(Localization.langs[langIndex]);
        }
    }

    public void SetSounds(bool state)
    {
        PlayerPrefs.SetInt("sounds", state ? 1 : 0);
        SoundManager.SetSounds(state);
    }

    public void SetMusic(bool state)
    {
        PlayerPrefs.SetInt("music", state ? 1 : 0);
        SoundManager.SetMusic(state);
    }

    public void SetFX(bool state)
    {
        PlayerPrefs.SetInt("fx", state ? 1 : 0);
        EnvironmentController.SetFX(state);
    }

    public void GiveUp()
    {
        if (MatchController.isBattleScene)
        {
            // Test mode leaves at once; a real match asks for confirmation first.
            if (!MatchController.testMode)
            {
                ConfirmPanel.Show(Localization.Get("confirm_giveup"), GiveUpConfirm);
            }
            else {
                MatchController.self.LeaveMatch();
            }
        }
    }

    public void GiveUpConfirm(bool confirmed)
    {
        // The scene is checked again because the battle may have ended while the dialog was open.
        if (confirmed && MatchController.isBattleScene)
        {
            MatchController.self.LeaveMatch();
        }
    }
}
