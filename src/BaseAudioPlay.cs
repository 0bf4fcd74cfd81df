/*
 * Audio back end base whose methods all do nothing; platform players override loading, unloading,
 * note playback by index and the miss sound.
 */
using UnityEngine;

public class BaseAudioPlay
{
    public virtual void Init(MonoBehaviour attachMonoBehaviour)
    {
    }

    protected virtual void OnDestroy()
    {
    }

    public virtual void LoadResource()
    {
    }

    public virtual void UnloadResource()
    {
    }

    public virtual void Play(int arrIdx, float volume, float pitch)
    {
    }

    public virtual void Miss() 
    {        
    }
}
