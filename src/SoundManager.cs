/*
 * Plays sounds on short-lived sources and keeps the sound and music switches, which start from
 * PlayerPrefs. Music is any source on an object tagged "Music".
 */
using UnityEngine;

public static class SoundManager
{
    static bool SoundsOn { get { return PlayerPrefs.GetInt("sounds", 1) == 1; } }

    public static void PlayButtonSound()
    {
        Play(GameSettings.ButtonClickSound);
    }

    /// <summary>
    /// Starts the clip on a new source, muted while sounds are off; a looping one lives until stopped and destroyed by its owner.
    /// </summary>
    public static AudioSource Play(AudioClip clip, float volume = 1, bool loop = false)
    {
        GameObject go = new GameObject("Sound");
        AudioSource source = go.AddComponent<AudioSource>();
        source.clip = clip;
        source.volume = volume;
        source.loop = loop;
        source.mute = !SoundsOn;
        source.Play();
        if (!loop)
        {
            Object.Destroy(go, clip ? clip.length : 0);
        }
        return source;
    }

    public static void SetSounds(bool state)
    {
        foreach (AudioSource source in Object.FindObjectsOfType<AudioSource>())
        {
            if (source.tag != "Music")
            {
                source.mute = !state;
            }
        }
    }

    public static void SetMusic(bool state)
    {
        foreach (AudioSource source in Object.FindObjectsOfType<AudioSource>())
        {
            if (source.tag == "Music")
            {
                source.mute = !state;
            }
        }
    }
}
