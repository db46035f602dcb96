/*
 * Plays music and sound effects through a single looping AudioSource on an object created on first
 * use. Play switches the looping track, and PlayOnce layers a clip over it; both load clips from
 * the Audio resource folder.
 */
using UnityEngine;

public class AudioController : MonoBehaviour
{
    private static AudioController instance;
    private AudioSource source;
    private string track;

    private static AudioController Instance
    {
        get
        {
            // Created lazily on first access to the controller.
            if (instance == null)
            {
                var gameObject = new GameObject("AudioController");
                instance = gameObject.AddComponent<AudioController>();
                instance.source = gameObject.AddComponent<AudioSource>();
                instance.source.loop = true;
            }
            return instance;
        }
    }

    public static void Play(string name)
    {
        var controller = Instance;
        // Asking again for the track already playing does nothing; a stopped track of the same
        // name starts again.
        if (controller.track == name && controller.source.isPlaying)
        {
            return;
        }
        controller.track = name;
        controller.source.clip = Utils.LoadResource<AudioClip>("Audio/" + name);
        controller.source.Play();
    }

    public static void PlayOnce(string name, float volume)
    {
        // PlayOneShot plays over the current track without replacing its clip.
        Instance.source.PlayOneShot(Utils.LoadResource<AudioClip>("Audio/" + name), volume);
    }
}
