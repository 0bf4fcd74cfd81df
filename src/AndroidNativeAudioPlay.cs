/*
 * Plays 88 piano samples through a Java native audio plugin. Init creates the plugin and a zeroed
 * id table. LoadResource then fills the table in a coroutine on the host behaviour, and Play and
 * Miss sound only the entries already loaded. Play records each index it is given, and Miss uses
 * that index as the centre of its cluster.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class AndroidNativeAudioPlay : BaseAudioPlay
{

    private int[] soundID;
    
    MonoBehaviour attachMonoBehaviour;
    AndroidJavaClass pluginAndroid;
    System.IDisposable disposableResource;

    int lastPlayAudioClipIdx = -1;
    
    void Awake()
    {        
    }

    public override void Init(MonoBehaviour attachMonoBehaviour)
    {
        this.attachMonoBehaviour = attachMonoBehaviour;

        pluginAndroid = new AndroidJavaClass("com.veldaza.nativeaudio.NativeAudioLib");
        pluginAndroid.CallStatic("Init", 8); // 최대 8개의 동시에 플레이 가능한 음원 생성

        // An id of 0 means not loaded yet, and Play skips any id that is not positive, so notes
        // asked for before loading reaches them stay silent.
        soundID = new int[88];
        for( int i = 0; i < soundID.Length; i++ )
            soundID[i] = 0;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

    public override void LoadResource()
    {
        attachMonoBehaviour.StartCoroutine(InitResource(0.01f));
    }

    IEnumerator InitResource(float intervalTime)
    {
        for (int i = 0; i < this.soundID.Length; ++i)
        {
            yield return new WaitForSeconds(intervalTime);

            // Index i names file number i+33 in three digits, so 0 gives p_033.mp3 and 87 gives
            // p_120.mp3.
            string sFilename = "piano/p_" + (i + 33).ToString("000") + ".mp3";
            this.soundID[i] = pluginAndroid.CallStatic<int>("LoadSound", sFilename);
        }
    }

    public override void UnloadResource()
    {
        pluginAndroid.CallStatic("Release");
    }

    public override void Play(int arrIdx, float volume, float pitch)
    {
        if( (this.soundID == null) || (arrIdx < 0) || (arrIdx >= this.soundID.Length) )
        {
            return;
        }

        this.lastPlayAudioClipIdx = arrIdx;

        int sampleID = this.soundID[arrIdx];
        if (sampleID > 0)
        {
            pluginAndroid.CallStatic("Play", sampleID, volume, 1, 1.0f);
        }
    }
    

    public override void Miss()
    {
        if( Singleton<GameManager>.Instance.EnableMusic == false )
            return;

        if( (this.soundID == null) || (soundID.Length <= 0) )
        {
            return;
        }
        
        if( this.lastPlayAudioClipIdx < 0 )
        {
            this.lastPlayAudioClipIdx = this.soundID.Length / 2;
        }
        
        // With last note 40 the loop plays 35 to 44, stopping before endIdx. With last note 86,
        // endIdx is capped at 87, so 81 to 86 play.
        int startIdx = Math.Max(0, this.lastPlayAudioClipIdx - 5);
        int endIdx = Math.Min(this.soundID.Length - 1, this.lastPlayAudioClipIdx + 5);

        // the cluster is played round the last note, which stays the centre of the next one
        int lastIdx = this.lastPlayAudioClipIdx;
        for( int i = startIdx; i < endIdx; ++i )
        {
            this.Play(i, 0.6f, 1.0f);
        }
        this.lastPlayAudioClipIdx = lastIdx;
    }

}
