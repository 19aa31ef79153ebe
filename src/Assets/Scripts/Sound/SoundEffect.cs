/*
 * Wraps an audio clip loaded from the Sound resources folder together with a fixed decibel offset;
 * play() adds a per-call offset to it, converts the sum to a linear volume and starts the clip on
 * a caller-supplied AudioSource.
 */
using System;
using System.Runtime.CompilerServices;
using Steamworks;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;

public struct SoundEffect
{
    public float volumeAdjustDb { get; private set; }

    private AudioClip clip;


    public void play(AudioSource audioSource, float volumeAdjustDb = 0f)
    {
        audioSource.clip = clip;
        float v = this.volumeAdjustDb + volumeAdjustDb;
        // At or below -60 dB the source is muted outright; otherwise, for example, -20 dB becomes
        // 10^(-20/20) = 0.1 linear volume.
        if (v <= -60f)
        {
            audioSource.volume = 0f;
        }
        else
        {
            audioSource.volume = SoundEffect.decibelToLinear(v);
        }
        audioSource.Play();
    }

    public static SoundEffect load(string name, float volumeAdjustDb)
    {
        var clip = Resources.Load<AudioClip>("Sound/" + name);
        SUtil.ReleaseAssert(clip != null, "");
        SoundEffect se = new SoundEffect();
        se.clip = clip;
        se.volumeAdjustDb = volumeAdjustDb;
        return se;
    }

    public static float linearToDecibel(float linear)
    {
        float dB = 20.0f * MathF.Log10(linear);
        return dB;
    }

    // Convert dB to linear
    public static float decibelToLinear(float decibel)
    {
        float linear = MathF.Pow(10.0f, decibel / 20.0f);
        return linear;
    }
}
