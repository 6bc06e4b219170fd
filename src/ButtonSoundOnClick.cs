/*
 * Plays the shared button sound through SoundManager each time this UI object is clicked.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ButtonSoundOnClick : MonoBehaviour, IPointerClickHandler
{
    public void OnPointerClick(PointerEventData eventData)
    {
        SoundManager.PlayButtonSound();
    }
}
