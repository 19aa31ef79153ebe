// Stand-in for UnityEngine's audio: AudioSource keeps its settings and plays a clip for the clip's
// length of game time; nothing is heard. A placeholder AudioClip holds no samples.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; private set; }
    }

    public struct AudioConfiguration
    {
        public int numVirtualVoices;
        public int numRealVoices;
    }

    public static class AudioSettings
    {
        static AudioConfiguration config = new AudioConfiguration { numVirtualVoices = 512, numRealVoices = 32 };
        public static AudioConfiguration GetConfiguration() => config;
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }

    public class AudioSource : Behaviour
    {
        bool playing;
        double startTime;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public int priority { get; set; } = 128;
        public float spatialBlend { get; set; }
        public bool loop { get; set; }

        public bool isPlaying => playing && isActiveAndEnabled && clip != null && (loop || Time.timeAsDouble - startTime < clip.length);

        public void Play()
        {
            playing = true;
            startTime = Time.timeAsDouble;
        }

        public void Stop() => playing = false;
    }
}
