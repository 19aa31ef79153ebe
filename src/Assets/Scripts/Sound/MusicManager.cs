using UnityEngine;

// Plays the game's music: the clips in Resources/Music one after another, round and round, on two voices so that each
// track crossfades into the next. The volume is the settings' music volume; SetMusicVolume changes it at once.
public class MusicManager
{
    private const float crossfadeSeconds = 4f;

    private readonly AudioClip[] tracks;
    private readonly AudioSource[] voices = new AudioSource[2];
    private int currentVoice;
    private int nextTrack;
    private float currentTrackTime; // seconds played of the current voice's track
    private float fade = 1f;        // how far the current voice has faded in, 0 to 1; the other fades out
    private float musicVolume;

    public MusicManager()
    {
        tracks = Resources.LoadAll<AudioClip>("Music");
        var holder = new GameObject("Music");
        for (int i = 0; i < voices.Length; i++)
        {
            voices[i] = holder.AddComponent<AudioSource>();
            voices[i].spatialBlend = 0f;
            voices[i].priority = 0;
        }
        musicVolume = PiperMain.p.settings.musicVolume;
    }

    public void SetMusicVolume(float volume)
    {
        musicVolume = volume;
        applyVolumes();
    }

    public void doUpdate()
    {
        if (tracks.Length == 0)
        {
            return;
        }

        currentTrackTime += Time.deltaTime;
        var current = voices[currentVoice];
        if (current.clip == null || currentTrackTime >= current.clip.length - crossfadeSeconds)
        {
            startNextTrack();
        }

        fade = Mathf.Min(1f, fade + Time.deltaTime / crossfadeSeconds);
        if (fade >= 1f)
        {
            voices[1 - currentVoice].Stop();
        }
        applyVolumes();
    }

    private void startNextTrack()
    {
        currentVoice = 1 - currentVoice;
        var voice = voices[currentVoice];
        voice.clip = tracks[nextTrack];
        voice.Play();
        nextTrack = (nextTrack + 1) % tracks.Length;
        currentTrackTime = 0f;
        fade = 0f;
    }

    private void applyVolumes()
    {
        voices[currentVoice].volume = musicVolume * fade;
        voices[1 - currentVoice].volume = musicVolume * (1f - fade);
    }
}
