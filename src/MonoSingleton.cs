/*
 * Gives each subclass one shared instance. Instance returns the cached one, else one found in the
 * scene, else a new object made to carry the component.
 */
using UnityEngine;

public class MonoSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<T>();
            }
            if (instance == null)
            {
                instance = new GameObject(typeof(T).Name).AddComponent<T>();
            }
            return instance;
        }
    }

    protected virtual void Awake()
    {
        // Each component of the type that wakes replaces the cache, so the last one to wake wins.
        instance = this as T;
    }
}
