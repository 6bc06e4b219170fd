/*
 * Lets the player cycle through languages. The static Init reaches the instance stored by OnAwake,
 * picks the first language through Next and shows the panel, or shows a notice when there are no
 * languages. Next and Prev wrap around the list, swap the flag sprite and apply the language at
 * once. Select hides the panel and tells Core.
 */
using UnityEngine;
using UnityEngine.UI;

public class PanelLangs : MonoBehaviour, IAwakeable
{
    public Image image;

    static PanelLangs self;

    /// <summary>
    /// Starts at -1 so the first Next call from Init moves it to 0, the first language.
    /// </summary>
    int index = -1;

    public void OnAwake()
    {
        self = this;
    }

    public void OnStart() { }

    public static void Init()
    {
        // Does nothing until OnAwake has stored an instance.
        if (self)
        {
            if (Localization.langs.Count == 0)
            {
                ConfirmPanel.Show("No langs found in localization file");
                return;
            }

            self.Next();
            self.gameObject.SetActive(true);
        }

    }

    public void Next()
    {
        self.index++;
        if (index >= Localization.langs.Count)
        {
            index = 0;
        }

        image.sprite = Resources.Load<Sprite>("Langs/" + Localization.langs[index]);
        Localization.SetLang(Localization.langs[index]);
    }

    public void Prev()
    {
        self.index--;
        if (index < 0)
        {
            // With three languages, stepping back from 0 wraps to 2.
            index = Localization.langs.Count - 1;
        }

        image.sprite = Resources.Load<Sprite>("Langs/" + Localization.langs[index]);
        Localization.SetLang(Localization.langs[index]);
    }

    public void Select()
    {
        Localization.SetLang(Localization.langs[index]);
        gameObject.SetActive(false);
        Core.OnLangSelected();
    }
}
