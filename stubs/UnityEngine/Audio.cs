// Stand-in for the Unity engine's audio: a clip has a length and a source plays it for that long.
// No sound is made.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }

        public float length => frequency > 0 ? (float) samples / frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip {name = name, samples = lengthSamples, channels = channels, frequency = frequency};
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public float spatialBlend;
        public float dopplerLevel = 1f;
        public float minDistance = 1f;
        public float maxDistance = 500f;

        private bool _playing;
        private float _startTime;
        private readonly List<(AudioClip clip, float end)> _oneShots = new List<(AudioClip, float)>();

        /// <summary>
        /// The clips started with PlayOneShot, in order.
        /// </summary>
        internal readonly List<AudioClip> oneShotsPlayed = new List<AudioClip>();

        /// <summary>
        /// The end times ignore pitch, unlike Unity, where a pitch of 2 ends the clip in half its
        /// length.
        /// </summary>
        public bool isPlaying =>
            (_playing && clip != null && (loop || Time.time < _startTime + clip.length)) ||
            _oneShots.Exists(x => Time.time < x.end);

        public void Play()
        {
            _playing = true;
            _startTime = Time.time;
        }

        public void Pause() => _playing = false;

        public void Stop()
        {
            _playing = false;
            _oneShots.Clear();
        }

        public void PlayOneShot(AudioClip shot)
        {
            // A null clip throws here, where Unity logs an error and plays nothing.
            _oneShots.Add((shot, Time.time + shot.length));
            oneShotsPlayed.Add(shot);
        }
    }
}
