// Stand-in for Unity's audio API (AudioSource, AudioClip, AudioListener, AudioLowPassFilter, AudioSettings,
// UnityEngine.Audio.AudioMixer): not Unity's code, written from the game's calls. No sound is made: values are
// kept, and a source counts as playing from Play (or enabling with playOnAwake) until Stop, disabling, or until
// its clip's length has run out.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }

    public static class AudioSettings
    {
        /// <summary>The audio clock in seconds; here the unscaled game time.</summary>
        public static double dspTime => Time.unscaledTime;
    }

    public class AudioClip : Object
    {
        /// <summary>Length in seconds (0 for a placeholder without samples).</summary>
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, length = frequency > 0 ? (float)lengthSamples / frequency : 0f };
    }

    public class AudioListener : Behaviour { }

    public class AudioLowPassFilter : Behaviour
    {
        [field: SerializeField] public float cutoffFrequency { get; set; } = 5000f;
    }

    public class AudioSource : Behaviour
    {
        bool playing;
        double startTime, oneShotUntil;

        [field: SerializeField] public AudioClip clip { get; set; }
        [field: SerializeField] public float volume { get; set; } = 1f;
        [field: SerializeField] public float pitch { get; set; } = 1f;
        [field: SerializeField] public bool loop { get; set; }
        [field: SerializeField] public bool playOnAwake { get; set; } = true;
        [field: SerializeField] public float spatialBlend { get; set; }
        [field: SerializeField] public float minDistance { get; set; } = 1f;
        [field: SerializeField] public float maxDistance { get; set; } = 500f;
        [field: SerializeField] public float dopplerLevel { get; set; } = 1f;
        [field: SerializeField] public float spread { get; set; }
        [field: SerializeField] public AudioRolloffMode rolloffMode { get; set; }
        [field: SerializeField] public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

        double Duration(AudioClip c) => c == null || c.length <= 0f || pitch == 0f ? double.MaxValue : c.length / Math.Abs(pitch);

        public bool isPlaying
        {
            get
            {
                double now = AudioSettings.dspTime;
                if (now < oneShotUntil) return true;
                return playing && (loop || now < startTime + Duration(clip));
            }
        }

        void OnEnable() { if (playOnAwake && clip != null) Play(); }
        void OnDisable() => Stop();

        public void Play() => PlayScheduled(AudioSettings.dspTime);
        public void PlayScheduled(double time) { playing = true; startTime = time; }
        public void Stop() { playing = false; oneShotUntil = 0; }
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip == null) return;
            double d = Duration(clip);
            oneShotUntil = Math.Max(oneShotUntil, d == double.MaxValue ? 0 : AudioSettings.dspTime + d);
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }

    /// <summary>Keeps the exposed parameters that are set.</summary>
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> exposed = new Dictionary<string, float>();

        public bool SetFloat(string name, float value) { exposed[name] = value; return true; }
        public bool GetFloat(string name, out float value) => exposed.TryGetValue(name, out value);
    }
}
