/*
 * Persistent audio singleton. Music plays on this object's AudioSource, and each entry in FxSounds
 * gets its own child AudioSource, created in Awake, at the same index. TurnVolume switches both
 * volumes on or off, applies them to the music, saves the setting as "on" or "off" and updates
 * DataManager.soundOn. Effects played afterwards take the current Volume.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SoundManager : MonoBehaviour
{
    private static SoundManager instance = null;
    public static SoundManager Instance
    {
        get
        {
            return instance;
        }
    }

    /// <summary>
    /// A duplicate destroys itself before touching any audio setup.
    /// </summary>
    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(this.gameObject);
            return;
        }

        // Music requires an AudioSource on this same GameObject.
        bgmSource = GetComponent<AudioSource>();

        InitFXSounds();

        DontDestroyOnLoad(this);
    }

    AudioSource bgmSource;

    public AudioClip[] IngameBGMs;

    public AudioClip[] FxSounds;
    private AudioSource[] fxSources;

    public float Volume;
    public float BGMVolume = 0.5f;

    public void TurnVolume(bool on)
    {
        // On means effects at 1 and music at 0.5; off sets both to 0.
        Volume = (on) ? 1.0f : 0.0f;
        BGMVolume = (on) ? 0.5f : 0.0f;

        TurnBGM(on);
        Util.SaveStringData(DataManager.Instance.KEY_SOUND, (on) ? "on" : "off");
        DataManager.Instance.soundOn = on;
    }

    private void TurnBGM(bool on)
    {
        // The new level reaches the music only when a clip is assigned. PlayIngameBGM applies
        // BGMVolume again when it starts a clip.
        if (bgmSource.clip != null)
        {
            bgmSource.volume = BGMVolume;
        }
    }

    public void PlayIngameBGM(int idx)
    {
        // The current music stops first, so an out-of-range index leaves no music playing.
        StopBGM();
        if (idx < 0 || IngameBGMs == null || IngameBGMs.Length <= idx)
        {
            return;
        }
        bgmSource.clip = IngameBGMs[idx];
        bgmSource.loop = true;
        if (bgmSource.clip != null)
        {
            bgmSource.volume = BGMVolume;
            bgmSource.Play();
        }
    }

    public void StopBGM()
    {
        if (bgmSource.clip != null)
        {
            bgmSource.Stop();
        }
    }

    private AudioClip GetBGMClip(string name)
    {
        for (int i = 0; i < IngameBGMs.Length; i++)
        {
            if (IngameBGMs[i].name == name)
            {
                return IngameBGMs[i];
            }
        }
        return null;
    }

    private void InitFXSounds()
    {
        fxSources = new AudioSource[FxSounds.Length];
        GameObject soundObject;
        // Each child is named after its clip and parented here, so it survives scene loads with
        // the manager.
        for (int i = 0; i < FxSounds.Length; i++)
        {
            soundObject = new GameObject();
            soundObject.name = FxSounds[i].name;
            soundObject.AddComponent<AudioSource>();
            fxSources[i] = soundObject.GetComponent<AudioSource>();
            fxSources[i].clip = FxSounds[i];
            soundObject.transform.parent = this.transform;
        }
    }

    private AudioClip GetFxClip(string name)
    {
        for (int i = 0; i < FxSounds.Length; i++)
        {
            if (FxSounds[i].name == name)
            {
                return FxSounds[i];
            }
        }
        return null;
    }

    /// <summary>
    /// idx must be a valid index into FxSounds. Replaying an effect that is still sounding restarts
    /// it instead of overlapping it.
    /// </summary>
    public void PlayFXSound(int idx)
    {
        if (fxSources[idx].isPlaying)
        {
            fxSources[idx].Stop();
        }
        fxSources[idx].volume = Volume;
        fxSources[idx].loop = false;
        fxSources[idx].Play();
    }

    /// <summary>
    /// Plays the source once and stops it after the clip's length in seconds.
    /// </summary>
    IEnumerator FxSoundPlay(AudioSource source)
    {
        if (source.isPlaying)
        {
            source.Stop();
        }
        float wait = source.clip.length;
        source.volume = Volume;
        source.loop = false;
        source.Play();

        yield return new WaitForSeconds(wait);

        source.Stop();
    }

    public void StopAllFxSound()
    {
        // This stops every effect source but leaves the music untouched.
        for (int i = 0; i < fxSources.Length; i++)
        {
            fxSources[i].Stop();
        }
    }
}
