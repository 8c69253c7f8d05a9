// Stand-in for the engine's audio: a source plays for its clip's length; nothing is heard. The
// audio filters' output is handed to the host (Host.OnAudio).
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; private set; }

        /// <summary>A blank clip of that many samples.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = (float)lengthSamples / frequency };
        }
    }

    public class AudioSource : Behaviour
    {
        private float? _playedAt;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }

        public bool isPlaying => clip != null && _playedAt.HasValue && (loop || Time.time < _playedAt.Value + clip.length / Mathf.Abs(pitch));

        public void Play() => _playedAt = Time.time;
    }

    public static class AudioSettings
    {
        public static int outputSampleRate => 48000;
    }
}
