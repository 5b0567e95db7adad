/*
 * Plays background music through the AudioSource on the same GameObject. Awake publishes the
 * component as the static instance and caches the source. A clip is looked up by name with
 * "_music" appended. Play stops the current track, sets the new clip and volume on the source, and
 * starts it. PlayOnce also stops first, but plays a one-shot and leaves the assigned clip
 * unchanged. Volume sets the source volume, which also scales any one-shot that is playing.
 */
using System;
using UnityEngine;

public class MusicPlayer : MonoBehaviour
{
    [Serializable]
    public class MusicPlayerClip
    {
        public string name;
        public AudioClip clip;
    }

    public static MusicPlayer instance { get; private set; }

    AudioSource source;

    public MusicPlayerClip GetClip(string name)
    {
        var current = new MusicPlayerClip();
        current.clip = AssetManager.GetAudio(name + "_music");
        current.name = name;
        return current;
    }

    void Awake()
    {
        instance = this;
        source = GetComponent<AudioSource>();
    }

    public void Play(string name,float volume)
    {
        source.Stop();
        var current = GetClip(name);

        if (current == null)
        {
            return;
        }

        source.clip = current.clip;
        source.volume = volume;
        source.Play();
    }

    public void PlayOnce(string name, float volume)
    {
        source.Stop();
        var current = GetClip(name);

        if (current == null)
        {
            return;
        }
        source.PlayOneShot(current.clip,volume);
    }

    public void Stop()
    {
        source.Stop();
    }

    public void Volume(float value)
    {
        source.volume = value;
    }
}
