// Stand-in for Unity's audio (AudioClip, AudioSource, AudioSettings, AudioListener): there is no
// sound device; each play call writes one line to Engine.Output. Not Unity.
using System;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        readonly float m_length;
        internal AudioClip(string name, byte[] data)
        {
            this.name = name;
            // a RIFF/WAVE header gives the length; a blank placeholder has none
            if (data != null && data.Length >= 44 && data[0] == 'R' && data[8] == 'W')
            {
                // Only a WAV-style header sets a length: 88,244 bytes at byteRate 88,200 give
                // (88244 − 44) / 88200 = 1 s. Other data leaves the length at 0, so a non-looping
                // source is not playing right after Play, unlike in Unity, which decodes the clip.
                int byteRate = BitConverter.ToInt32(data, 28);
                if (byteRate > 0) m_length = (data.Length - 44) / (float)byteRate;
            }
        }
        public float length { get { return m_length; } }
        public bool LoadAudioData() { return true; }
    }

    public class AudioSource : Behaviour
    {
        double startTime = -1;
        public AudioClip clip;
        public bool loop;
        public bool mute;
        public float pitch = 1f;
        public float volume = 1f;
        public int priority = 128;
        public float time { get; set; }

        public bool isPlaying
        {
            get { return startTime >= 0 && clip != null && (loop || Engine.time - startTime < clip.length); }
        }
        public void Play()
        {
            startTime = Engine.time;
            Engine.Output.WriteLine("[audio] AudioSource.Play " + (clip == null ? "(none)" : clip.name) + " volume " + volume.ToString("0.00") + (mute ? " muted" : ""));
        }
        public void PlayOneShot(AudioClip oneShot, float volumeScale = 1f)
        {
            Engine.Output.WriteLine("[audio] AudioSource.PlayOneShot " + (oneShot == null ? "(none)" : oneShot.name) + " volume " + (volume * volumeScale).ToString("0.00") + (mute ? " muted" : ""));
        }
        public void Stop() { startTime = -1; }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        /// <summary>
        /// The buffer is always zeroed; Unity fills it with the current spectrum.
        /// </summary>
        public static void GetSpectrumData(float[] samples, int channel, FFTWindow window) { Array.Clear(samples, 0, samples.Length); }
    }

    public struct AudioConfiguration
    {
        public int dspBufferSize;
        public int numRealVoices;
        public int numVirtualVoices;
        public int sampleRate;
    }

    public static class AudioSettings
    {
        static AudioConfiguration config = new AudioConfiguration { dspBufferSize = 1024, numRealVoices = 32, numVirtualVoices = 512, sampleRate = 44100 };
        public static AudioConfiguration GetConfiguration() { return config; }
        public static bool Reset(AudioConfiguration c) { config = c; return true; }
        public static void GetDSPBufferSize(out int bufferLength, out int numBuffers) { bufferLength = config.dspBufferSize; numBuffers = 4; }
        public static double dspTime { get { return Engine.RealTime; } }
        public static int outputSampleRate { get { return config.sampleRate; } }
    }
}
