// Stand-in for the Android audio plugin com.veldaza.nativeaudio.NativeAudioLib (reached through
// AndroidJavaClass): LoadSound hands out ids for sample files, Play writes one line naming the
// sample and its volume. There is no sound device.
using System.Collections.Generic;
using UnityEngine;

[JavaClass("com.veldaza.nativeaudio.NativeAudioLib")]
public static class NativeAudioLib
{
    static readonly List<string> sounds = new List<string>();
    static int streams;

    public static void Init(int maxStreams) { lock (sounds) { sounds.Clear(); streams = maxStreams; } }

    public static int LoadSound(string fileName)
    {
        lock (sounds) { sounds.Add(fileName); return sounds.Count; }
    }

    public static void Play(int soundId, float volume, int loop, float rate)
    {
        string name;
        lock (sounds) name = soundId >= 1 && soundId <= sounds.Count ? sounds[soundId - 1] : "?";
        Engine.Output.WriteLine("[audio] NativeAudio.Play " + name + " volume " + volume.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture));
    }

    public static void Release() { lock (sounds) sounds.Clear(); }
}
