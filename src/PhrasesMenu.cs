/*
 * Radial menu of chat phrases sent in a match. SetPhrases stores the list in static state and
 * builds buttons through the instance registered in Awake, so it needs Awake to have run. Toggle
 * shows or hides the buttons, and Talk closes the menu and sends at most one phrase per
 * talkDelayTime seconds.
 */
using System.Collections.Generic;

using UnityEngine;

public class PhrasesMenu : MonoBehaviour
{
    public PhraseButton buttonPrefab;
    public float radius;
    public Vector2 offset;

    static List<Driver.Phrase> phrases = new List<Driver.Phrase>();
    static PhrasesMenu self;

    List<PhraseButton> buttons = new List<PhraseButton>();

    bool isOpen;
    float lastTalkTime;
    public float talkDelayTime = 5;

    private void Awake()
    {
        self = this;
    }

    public static void SetPhrases(List<Driver.Phrase> newPhrases) {
        phrases = newPhrases;
        self.Init();
    }

    [ContextMenu("Init")]
    public void Init () {
        Vector2 top = new Vector2(0, radius);
        Vector2 bot = new Vector2(0, -radius);

        // The count is one more than the phrases so the ends t=0 and t=1 are skipped; with 3
        // phrases t is 0.25, 0.5 and 0.75, placing buttons 45, 90 and 135 degrees from the top.
        float count = phrases.Count+1;
        for (int i = 1; i < count; i++)
        {
            Vector3 slerped = Vector3.Slerp(top, bot, i / count);
            // Uses the absolute z of the slerped vector as x so every button sits at positive x.
            Vector2 pos = new Vector2(Mathf.Abs(slerped.z), slerped.y);
            PhraseButton instance = Utils.Instantiate(buttonPrefab, transform, false, true, false);
            instance.transform.localPosition = pos + offset;
            instance.Init(phrases[i-1]);
            instance.gameObject.SetActive(false);
            buttons.Add(instance);
        }
    }

    public void SetOpen(bool state)
    {
        isOpen = state;
        foreach (PhraseButton button in buttons)
        {
            button.gameObject.SetActive(state);
        }
    }

    public void Toggle()
    {
        SetOpen(!isOpen);
    }

    public static void Talk(string phrase)
    {
        self.SetOpen(false);
        // lastTalkTime starts at 0, so the first phrase can go only after talkDelayTime seconds of
        // runtime.
        if (Time.realtimeSinceStartup - self.talkDelayTime > self.lastTalkTime)
        {
            self.lastTalkTime = Time.realtimeSinceStartup;
            MatchController.SendPhrase(phrase);
        }
    }
}
