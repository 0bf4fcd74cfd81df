/*
 * Plays 88 piano samples with Unity audio components. Init adds sixteen AudioSources next to the
 * host's AudioListener. LoadResource downloads each sample into effAudioClip one at a time in a
 * coroutine. Play hands each note to the next source in turn and records its index, and Miss plays
 * a cluster around that index.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class IOSAudioPlay : BaseAudioPlay
{
    AudioClip[] effAudioClip;

    MonoBehaviour attachMonoBehaviour;
    AudioListener audioListener;

    List<AudioSource> listAudioSource = new List<AudioSource>();
    int indexPlayAudioSource = -1;

    int lastPlayAudioClipIdx = -1;

    public override void Init(MonoBehaviour attachMonoBehaviour)
    {
        // Without a host nothing is set up, and LoadResource then returns early as well.
        if( null == attachMonoBehaviour )
            return;
         
        this.attachMonoBehaviour = attachMonoBehaviour;

        this.audioListener = attachMonoBehaviour.gameObject.GetComponent<AudioListener>();
        if( null == this.audioListener )
            this.audioListener = attachMonoBehaviour.gameObject.AddComponent<AudioListener>();

        for( int i = 0; i < 16; ++i )
        {
            AudioSource audioSource = audioListener.gameObject.AddComponent<AudioSource>();
            audioSource.priority = 0; // 낮은 숫자가 높은 우선권.
            
            listAudioSource.Add(audioSource);
        }
    }

    public override void LoadResource()
    {
        if( null == attachMonoBehaviour )
            return;

        attachMonoBehaviour.StartCoroutine(this.InitResource());
    }

    public override void UnloadResource()
    {
        for( int i = 0; i < this.effAudioClip.Length; ++i)
        {
            AudioClip audioClip = effAudioClip[i];
            UnityEngine.GameObject.Destroy(audioClip);

            this.effAudioClip[i] = null;
        }
    }

    IEnumerator InitResource()
    {
        this.effAudioClip = new AudioClip[88];
        for (int i = 0; i < effAudioClip.Length; ++i)
        {
            // Loads from the Raw folder under the data path as a file URL; index i names file
            // i+33, so 0 gives p_033.mp3.
            string path = "file://" + Application.dataPath + "/Raw/piano/p_" + (i + 33).ToString("000") + ".mp3";
            WWW www = new WWW(path);
            yield return www;

            // A failed download leaves its entry null, which Play skips, and loading moves on to
            // the next file.
            if (null != www.error)
                continue;

            effAudioClip[i] = www.GetAudioClip(false, false);
            effAudioClip[i].LoadAudioData();
        }
    }
    
    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

    public override void Play(int arrIdx, float volume, float pitch)
    {
        if( (0 > arrIdx) || (arrIdx >= this.effAudioClip.Length) )
        {
            return;
        }

        // The index is recorded even when the clip is missing or the listener is disabled, so Miss
        // still centres on it.
        this.lastPlayAudioClipIdx = arrIdx;

        AudioClip clip = this.effAudioClip[arrIdx];
        if( null == clip )
            return;

        if( 
            (null != this.audioListener) &&
            (true == this.audioListener.enabled) )
        {
            // indexPlayAudioSource starts at -1 and only grows, so the modulo takes the sources in
            // turn: the first note uses source 0, and the seventeenth wraps back to 0.
            int idx = (this.indexPlayAudioSource + 1) % this.listAudioSource.Count;
            AudioSource audioSource = this.listAudioSource[idx];

            audioSource.pitch = pitch;
            audioSource.PlayOneShot(clip, volume);
            audioSource.time = 0.01f; // 일부 안드로이드 단말에서 간헐적으로 노트 플레이가 안됨.

            this.indexPlayAudioSource += 1;
        }
    }

    public override void Miss()
    {
        if( Singleton<GameManager>.Instance.EnableMusic == false )
            return;

        if( 0 > this.lastPlayAudioClipIdx )
        {
            this.lastPlayAudioClipIdx = this.effAudioClip.Length / 2;
        }

        // Same cluster as the Android player: last note 40 plays indices 35 to 44, with endIdx
        // itself left out.
        int startIdx = Math.Max(0, this.lastPlayAudioClipIdx - 5);
        int endIdx = Math.Min(this.effAudioClip.Length - 1, this.lastPlayAudioClipIdx + 5);

        // the cluster is played round the last note, which stays the centre of the next one
        int lastIdx = this.lastPlayAudioClipIdx;
        for( int i = startIdx; i < endIdx; ++i )
        {
            this.Play(i, 0.6f, 1.0f);
        }
        this.lastPlayAudioClipIdx = lastIdx;
    }
}
