/*
 * Pools AudioSource objects to play named one-shot sounds that are loaded once at construction.
 * playOnce() first caps the number of live voices, evicting a live source with a numerically
 * higher priority when needed. It then reuses a pooled source or creates one, parents it under the
 * game's live-list object and plays it. doUpdate() must be called regularly so that sources that
 * have stopped playing return to the free list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Steamworks;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;

public class SoundEffectManager
{
    List<AudioSource> freeList = new List<AudioSource>();
    List<AudioSource> liveList = new List<AudioSource>();
    Dictionary<string, SoundEffect> soundEffects = new Dictionary<string, SoundEffect>();

    // allow a few voices unused for introducing new sounds or client jitters
    private const int voiceMargin = 10;

    // allow music manager to run two voices, use one more for the new sound effect
    private const int voicesUsedByMusicManager = 2;

    public SoundEffectManager()
    {
        load("Back", -20f);
        load("Delete", -15f);
        load("Ping", -18f);
        load("PlacePipe", 0f);
        // Loads footstep00 through footstep09; the loop bound reuses voiceMargin, so changing that
        // margin also changes which footstep clips are loaded.
        for (int i = 0; i < voiceMargin; i++)
        {
            load("footstep0" + i, -25f);
        }
    }

    /// <summary>
    /// Moves a live source back to the free list and parks it inactive under the free-list object;
    /// removal shifts later entries down, so callers iterating liveList must not advance their
    /// index after calling it.
    /// </summary>
    private void recycle(int liveIndex)
    {
        var audioSource = liveList[liveIndex];
        liveList.RemoveAt(liveIndex);
        audioSource.Stop();
        freeList.Add(audioSource);
        audioSource.transform.parent = PiperMain.p.game.freeListObject.transform;
        audioSource.gameObject.SetActive(false);
    }

    // this ensures we stay below the number of virtual voices configured
    private bool makeRoomFor(int priority)
    {
        int conf_voices = AudioSettings.GetConfiguration().numVirtualVoices;
        // With, say, 32 virtual voices, max is 32 - 10 - 2 - 1 = 19 live sound effects before
        // eviction starts.
        int max = conf_voices - voiceMargin - voicesUsedByMusicManager - 1;
        if (liveList.Count < max)
        {
            return true;
        }
        // Only a live source whose priority value is strictly greater than the requested one can
        // be evicted, and the highest such value wins; a higher value means less important in
        // Unity, so a request at 128 never displaces another at 128 and is dropped.
        int lowestPriority = priority;
        // find the lowest priority (highest value) in this list
        // recycle the corresponding sound effect to play below this min value
        int maxPriorityIndex = -1;
        for (int liveListIndex = 0; liveListIndex < liveList.Count; liveListIndex++)
        {
            if (liveList[liveListIndex].priority > lowestPriority)
            {
                lowestPriority = liveList[liveListIndex].priority;
                maxPriorityIndex = liveListIndex;
            }
        }
        if (maxPriorityIndex == -1)
        {
            return false;
        }
        recycle(maxPriorityIndex);
        return true;
    }

    public void playOnce(string name, Vector3? position = null, int priority = 128)
    {
        if (!makeRoomFor(priority))
        {
            return;
        }

        SoundEffect sound = soundEffects[name];
        AudioSource audioSource = null;
        // Takes from the end of the free list so that removal does not shift the other elements.
        if (freeList.Count > 0)
        {
            audioSource = freeList[freeList.Count - 1];
            freeList.RemoveAt(freeList.Count - 1);
        }
        else
        {
            // new game object
            var newAudioSource = new GameObject("AudioSource") as GameObject;
            audioSource = newAudioSource.AddComponent<AudioSource>();
        }
        liveList.Add(audioSource);
        audioSource.priority = priority;
        audioSource.gameObject.SetActive(true);
        audioSource.transform.parent = PiperMain.p.game.liveListObject.transform;
        if (position.HasValue)
        {
            audioSource.gameObject.transform.position = position.Value;
            audioSource.spatialBlend = 1f;
        }
        else
        {
            audioSource.gameObject.transform.position = Vector3.zero;
            audioSource.spatialBlend = 0f;
        }
        sound.play(audioSource);
    }

    public void doUpdate()
    {
        // iterate this function while removing entries
        int liveListIndex = 0;
        while (liveListIndex < liveList.Count)
        {
            if (liveList[liveListIndex].isPlaying)
            {
                liveListIndex += 1;
            }
            else
            {
                // stopped, recycle
                recycle(liveListIndex);
            }
        }
    }

    private void load(string name, float volumeAdjustDb)
    {
        SoundEffect sound = SoundEffect.load(name, volumeAdjustDb);
        soundEffects[name] = sound;
    }

}
