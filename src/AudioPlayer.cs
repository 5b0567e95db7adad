/*
 * Plays one-shot sound effects through the AudioSource on the same GameObject. Awake publishes the
 * component as the static instance and caches the source. A clip is looked up by name with
 * "_audio" appended, and PlayOneShot lets clips overlap. The stored volume starts at 0 and is used
 * only by PlayButtonClick until Volume is called.
 */
using System;
using UnityEngine;

public class AudioPlayer : MonoBehaviour
{
    [Serializable]
    public class AudioPlayerClip
    {
        //声音资源名
        public string name;

        //声音资源
        public AudioClip clip;
    }
 

    public static AudioPlayer instance { get; private set; }

    AudioSource source;
    float volume;
    AudioPlayerClip GetClip(string name)
    {
        var current = new AudioPlayerClip();
        current.clip = AssetManager.GetAudio(name + "_audio");
        current.name = name;
        return current;
    }

    void Awake()
    {
        instance = this;
        source = GetComponent<AudioSource>();
    }

    public void Play(string name,float volume=1)
    {
        var current = GetClip(name);

        if (current == null)
        {
            return;
        }
        Play(current.clip, volume);
    }

    public void Play(AudioClip clip, float volume)
    {
        source.PlayOneShot(clip, volume);
    }

    public void PlayButtonClick()
    {
        Play("buttonclick", volume);
    }

    public void Volume(float value)
    {
        volume = value;
    }
}
