/*
 * On click opens the link set for the current localization language, chosen among four fields by
 * the codes ru, en, ch and kor.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class LinkByLang : MonoBehaviour, IPointerClickHandler
{
    /// <summary>
    /// Each field holds the link for one language code; leaving it empty disables the click for
    /// that language.
    /// </summary>
    public string ru, en, ch, kor;

    static Dictionary<string, int> bg;

    public void OnPointerClick(PointerEventData eventData)
    {
        // Any other language code, or an empty field for the matching one, gives the click no
        // effect.
        switch (Localization.currentLang)
        {
            case "ru":
                {
                    if (!string.IsNullOrEmpty(ru))
                    {
                        Application.OpenURL(ru);
                    }
                    break;
                }
            case "en":
                {
                    if (!string.IsNullOrEmpty(en))
                    {
                        Application.OpenURL(en);
                    }
                    break;
                }
            case "ch":
                {
                    if (!string.IsNullOrEmpty(ch))
                    {
                        Application.OpenURL(ch);
                    }
                    break;
                }
            case "kor":
                {
                    if (!string.IsNullOrEmpty(kor))
                    {
                        Application.OpenURL(kor);
                    }
                    break;
                }
        }
    }
}
