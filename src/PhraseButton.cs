/*
 * One button of the phrase menu: it is labelled with the phrase's emotion key, and a click sends
 * the phrase through PhrasesMenu.Talk.
 */
using UnityEngine;

public class PhraseButton : MonoBehaviour
{
    public Localization text;

    Driver.Phrase phrase;

    public void Init(Driver.Phrase phrase)
    {
        this.phrase = phrase;
        text.SetPhrase(phrase.emotion.ToString());
    }

    public void Click()
    {
        PhrasesMenu.Talk(phrase.key);
    }
}
