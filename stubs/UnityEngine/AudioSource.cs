// Part of the stand-in for the Unity engine: a sound source; it keeps its state, no sound is output.
namespace UnityEngine;

public class AudioSource : Behaviour
{
    public AudioClip clip;
    public bool loop;
    public bool playOnAwake = true;
    public float volume = 1f, pitch = 1f, time;

    public bool isPlaying { get; private set; }

    public void Play() => isPlaying = true;
    public void Pause() => isPlaying = false;
    public void Stop() => isPlaying = false;

    public void PlayOneShot(AudioClip clip, float volumeScale)
    {
    }
}
