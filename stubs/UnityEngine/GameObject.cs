// Part of the stand-in for the Unity engine: a scene object, its components, activation and cloning.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public sealed class GameObject : Object
{
    internal static readonly List<GameObject> all = new List<GameObject>();
    internal readonly List<Component> components = new List<Component>();

    /// <summary>
    /// Any string is accepted as a tag here; Unity throws for a tag that is not defined in the
    /// project.
    /// </summary>
    public string tag = "Untagged";

    public GameObject(string name = "New Game Object")
    {
        this.name = name;
        transform = new Transform();
        Attach(transform);
        all.Add(this);
    }

    public Transform transform { get; }
    public bool activeSelf { get; private set; } = true;
    public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
    public Renderer renderer => GetComponent<Renderer>();
    public Camera camera => GetComponent<Camera>();

    public static GameObject Find(string name) => all.FirstOrDefault(g => g.name == name && g.activeInHierarchy);

    public static GameObject[] FindGameObjectsWithTag(string tag) => all.Where(g => g.tag == tag && g.activeInHierarchy).ToArray();

    internal static IEnumerable<T> Active<T>() => all.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>());

    public void SetActive(bool value)
    {
        // Only Awake is sent when an object becomes active; OnEnable and OnDisable, which Unity
        // sends, are not sent here.
        activeSelf = value;
        Wake();
    }

    public T AddComponent<T>() where T : Component
    {
        var component = Activator.CreateInstance<T>();
        Attach(component);
        Wake();
        return component;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

    internal void Collect<T>(List<T> found)
    {
        if (!activeInHierarchy)
        {
            return;
        }
        found.AddRange(components.OfType<T>());
        foreach (var child in transform.children)
        {
            child.gameObject.Collect(found);
        }
    }

    private void Attach(Component component)
    {
        component.owner = this;
        components.Add(component);
        Host.components.Add(component);
    }

    // Awake runs once for each component of an object that is active in the hierarchy.
    internal void Wake()
    {
        if (!activeInHierarchy)
        {
            return;
        }
        foreach (var component in components.ToArray())
        {
            if (!component.awoken && !component.destroyed)
            {
                component.awoken = true;
                Host.Send(component, "Awake");
            }
        }
        foreach (var child in transform.children.ToArray())
        {
            child.gameObject.Wake();
        }
    }

    internal override void Kill()
    {
        // The object and its whole subtree read as destroyed at once, not after the current frame
        // as in Unity.
        transform.parent?.children.Remove(transform);
        Release(this);
    }

    private static void Release(GameObject gameObject)
    {
        gameObject.destroyed = true;
        all.Remove(gameObject);
        foreach (var component in gameObject.components)
        {
            component.destroyed = true;
        }
        foreach (var child in gameObject.transform.children)
        {
            Release(child.gameObject);
        }
    }

    internal GameObject CloneTree()
    {
        var map = new Dictionary<object, object>();
        var copy = Copy(this, null, map);
        copy.name = name + "(Clone)";
        foreach (var pair in map)
        {
            if (pair.Key is Component component && !(component is Transform))
            {
                CopyFields(component, pair.Value, map);
            }
        }
        copy.Wake();
        return copy;
    }

    private static GameObject Copy(GameObject source, Transform parent, Dictionary<object, object> map)
    {
        var copy = new GameObject(source.name) { tag = source.tag, activeSelf = source.activeSelf };
        map[source] = copy;
        map[source.transform] = copy.transform;
        copy.transform.Adopt(parent, source.transform);
        foreach (var component in source.components.Where(c => !(c is Transform)))
        {
            var clone = (Component)Activator.CreateInstance(component.GetType());
            copy.Attach(clone);
            map[component] = clone;
        }
        foreach (var child in source.transform.children)
        {
            Copy(child.gameObject, copy.transform, map);
        }
        return copy;
    }

    // Fields are copied as Unity serialises them; references into the cloned hierarchy point at the clones.
    private static void CopyFields(object source, object target, Dictionary<object, object> map)
    {
        // Every instance field without NonSerialized is copied, private ones too, and references
        // outside the cloned tree are shared; Unity copies only the fields it serialises.
        for (var type = source.GetType(); type != typeof(Object); type = type.BaseType)
        {
            foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (!field.IsDefined(typeof(NonSerializedAttribute), false))
                {
                    field.SetValue(target, Remap(field.GetValue(source), map));
                }
            }
        }
    }

    private static object Remap(object value, Dictionary<object, object> map)
    {
        if (value != null && map.TryGetValue(value, out var clone))
        {
            return clone;
        }
        if (value is Array array)
        {
            var copy = (Array)array.Clone();
            for (var i = 0; i < copy.Length; i++)
            {
                copy.SetValue(Remap(array.GetValue(i), map), i);
            }
            return copy;
        }
        return value;
    }
}
