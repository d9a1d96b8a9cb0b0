// Stand-in for Unity's audio (UnityEngine): clips with a length, and sources that play on the
// simulated clock; nothing is heard.
using System.Linq;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length { get; private set; }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    public class AudioListener : Behaviour { }

    public class AudioSource : Behaviour
    {
        float timeValue;
        bool playing;
        double oneShotUntil;
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool mute { get; set; }
        public float time { get => timeValue; set => timeValue = value; }
        public bool isPlaying => playing || Time.now < oneShotUntil;

        public void Play() { if (clip != null) playing = true; }
        public void Stop() { playing = false; timeValue = 0; oneShotUntil = 0; }
        public void PlayOneShot(AudioClip c)
        {
            if (c != null) oneShotUntil = System.Math.Max(oneShotUntil, Time.now + c.length);
        }

        // Advances every playing source by one frame.
        internal static void Tick()
        {
            foreach (var s in Engine.Components<AudioSource>())
            {
                // A source on an inactive object only keeps its place here and still reports
                // isPlaying, while in Unity deactivating the object stops playback.
                if (!s.playing || !s.gameObject.activeInHierarchy || s.clip == null) continue;
                s.timeValue += Time.deltaTime;
                if (s.timeValue < s.clip.length) continue;
                if (s.loop) s.timeValue %= s.clip.length;
                else { s.playing = false; s.timeValue = 0; }
            }
        }
    }
}
