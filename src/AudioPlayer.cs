/*
 * Keeps the sound-effect and vibration switches in PlayerPrefs, both on when never set, and plays
 * clips loaded from Resources/Sounds. Playing and vibrating each check their switch first, so
 * turning one off silences later calls but leaves sources that are already playing untouched.
 */
using System.Collections.Generic;
using UnityEngine;

public class AudioPlayer : UnitySingleton<AudioPlayer>
{
    private List<AudioSource> sources = new List<AudioSource>();

    public bool IsEffectOn()
    {
        return PlayerPrefs.GetInt("effect_on", 1) == 1;
    }

    public void SetEffectOn(bool on)
    {
        PlayerPrefs.SetInt("effect_on", on ? 1 : 0);
    }

    public bool IsVibrateOn()
    {
        return PlayerPrefs.GetInt("vibrate_on", 1) == 1;
    }

    public void SetVibrateOn(bool on)
    {
        PlayerPrefs.SetInt("vibrate_on", on ? 1 : 0);
    }

    public void PlayEffectByKey(string key, bool loop = false)
    {
        if (!IsEffectOn())
        {
            return;
        }
        // Each call adds a new AudioSource that stays on the object until ClearAll stops and
        // destroys the tracked ones.
        var source = gameObject.AddComponent<AudioSource>();
        source.clip = Resources.Load<AudioClip>("Sounds/" + key);
        source.loop = loop;
        source.Play();
        sources.Add(source);
    }

    public void ClearAll()
    {
        foreach (var source in sources)
        {
            if (source != null)
            {
                source.Stop();
                Destroy(source);
            }
        }
        sources.Clear();
    }

    public void Vibrate(string type)
    {
        VibrateShort();
    }

    public void VibrateShort()
    {
        if (IsVibrateOn())
        {
            Handheld.Vibrate();
        }
    }
}
