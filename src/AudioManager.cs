/*
 * Loads a fixed set of audio clips from Resources into an enum-keyed table and plays them through
 * the AudioSource components on a scene object named "AudioSources": index 0 plays background
 * music and index 1 plays one-shot effects. Each play call first checks the matching GameManager
 * setting. It returns silently when that setting is off, the source array is missing or too short,
 * or the enum key has no clip. Awake fills both the source array and the clip table, and OnDisable
 * clears the array, so play and stop calls made after that return early.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AudioManager : Singleton<AudioManager>
{
    private AudioSource[] audioSources;

    private Dictionary<RES_TYPE, AudioClip> dicResAudioClip = new Dictionary<RES_TYPE, AudioClip>();

    public enum RES_TYPE
    {
        UNKNOWN = -1,
        INTRO = 0,
        CHEER,
        COIN,
        DIAMOND,
        DISC,
        NEW_BEST,
        BREAK_BEST,
        STAR,
        OPEN_GIFTBOX,
        TAKE_GIFTBOX,
    }

    void Awake()
    {
        // Needs an active object named "AudioSources" in the scene, and the order of the
        // AudioSource components on it decides which one plays music and which plays effects.
        audioSources = GameObject.Find("AudioSources").GetComponents<AudioSource>();

        // The paths are relative to a Resources folder, and UNKNOWN never gets an entry, so
        // requests for it fail the ContainsKey checks and do nothing.
        dicResAudioClip[RES_TYPE.INTRO] = (AudioClip) Resources.Load("Audio/intro", typeof(AudioClip));
        dicResAudioClip[RES_TYPE.CHEER] = (AudioClip) Resources.Load("Audio/cheer", typeof(AudioClip));
        dicResAudioClip[RES_TYPE.COIN] = (AudioClip) Resources.Load("Audio/coin", typeof(AudioClip));
        dicResAudioClip[RES_TYPE.DIAMOND] = (AudioClip) Resources.Load("Audio/diamond", typeof(AudioClip));
        dicResAudioClip[RES_TYPE.DISC] = (AudioClip) Resources.Load("Audio/disc", typeof(AudioClip));
        dicResAudioClip[RES_TYPE.NEW_BEST] = (AudioClip) Resources.Load("Audio/new_best", typeof(AudioClip));
        dicResAudioClip[RES_TYPE.BREAK_BEST] = (AudioClip) Resources.Load("Audio/break_best", typeof(AudioClip));
        dicResAudioClip[RES_TYPE.STAR] = (AudioClip) Resources.Load("Audio/star", typeof(AudioClip));
        dicResAudioClip[RES_TYPE.OPEN_GIFTBOX] = (AudioClip) Resources.Load("Audio/open_giftbox", typeof(AudioClip));
        dicResAudioClip[RES_TYPE.TAKE_GIFTBOX] = (AudioClip) Resources.Load("Audio/take_giftbox", typeof(AudioClip));
    }

    public void Init()
    {
        // Unity does not call Init, so the mute state of sources on listener objects stays
        // unchanged until some caller invokes it.
        EnableEffectSoundAudioSource(Singleton<GameManager>.Instance.EnableSound);
    }

    void Start()
    {
    }

    void OnDisable()
    {
        audioSources = null;
    }
	
    public delegate void OnPlayFinish();
    /// <summary>
    /// Replaces whatever clip source 0 had and restarts it. The finish callback is only scheduled
    /// for a non-looping clip with a callback, timed by the clip length: a 3.5 s clip fires
    /// onPlayFinish about 3.5 s after Play.
    /// </summary>
    public void PlayBGM(RES_TYPE resType, bool looping = true, OnPlayFinish onPlayFinish = null)
    {
        if(!Singleton<GameManager>.Instance.EnableMusic)
        {
            return;
        }

        if (null == audioSources || 0 >= audioSources.Length || null == audioSources[0])
        {
            return;
        }

        if (!dicResAudioClip.ContainsKey(resType))
        {
            return;
        }

        AudioClip audioClip = dicResAudioClip[resType];
        audioSources[0].clip = audioClip;
        audioSources[0].loop = looping;
        audioSources[0].Play();

        // A looping clip never ends on its own, so no callback is scheduled even when one is
        // supplied.
        if (null != onPlayFinish && !looping)
        {
            StartCoroutine(CoroutinePlayFinishBGM(audioClip.length, onPlayFinish));
        }
    }

    public void StopBGM()
    {
        if (null == audioSources || 0 >= audioSources.Length)
        {
            return;
        }

        if(audioSources[0].isPlaying)
        {
            audioSources[0].Stop();
        }
    }

    IEnumerator CoroutinePlayFinishBGM(float clipLength, OnPlayFinish onPlayFinish)
    {
        // The wait uses scaled game time, so changing Time.timeScale stretches or shortens the
        // delay.
        yield return new WaitForSeconds(clipLength);

        if(null != onPlayFinish)
        {
            onPlayFinish();
        }
    }

    /// <summary>
    /// Uses PlayOneShot, so several effects can overlap on the one effect source. The pitch and
    /// volume are written to that shared source and stay in place for later calls.
    /// </summary>
    public void PlayEffectSound(RES_TYPE resType, float pitch = 1f, float volume = 1f)
    {
        if (!Singleton<GameManager>.Instance.EnableSound)
        {
            return;
        }

        // 0 : BGM
        // 1 : Effect
        if (null == audioSources || 1 >= audioSources.Length)
        {
            return;
        }

        if (!dicResAudioClip.ContainsKey(resType))
        {
            return;
        }

        AudioSource audioSource = audioSources[1];
        if(null == audioSource)
        {
            return;
        }

        audioSource.pitch = pitch;
        audioSource.volume = volume;
        audioSource.PlayOneShot(dicResAudioClip[resType]);
    }

    public void StopEffectSound()
    {
        if (null == audioSources || 1 >= audioSources.Length)
        {
            return;
        }

        if (audioSources[1].isPlaying)
        {
            audioSources[1].Stop();
        }
    }

    /// <summary>
    /// Scans the scene's active AudioListeners and adds an AudioSource to any listener object that
    /// lacks one. It then mutes or unmutes that source, and leaves the two sources in audioSources
    /// untouched.
    /// </summary>
    public void EnableEffectSoundAudioSource(bool enable)
    {
        AudioListener[] audioListeners = FindObjectsOfType(typeof(AudioListener)) as AudioListener[];
        foreach(AudioListener audioListener in audioListeners)
        {
            AudioSource soundSource = audioListener.GetComponent<AudioSource>();
            if(null == soundSource)
            {
                soundSource = audioListener.gameObject.AddComponent<AudioSource>();
            }

            soundSource.mute = !enable;
        }
    }
}
