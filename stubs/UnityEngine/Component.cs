// Part of the stand-in for the Unity engine: a part attached to a GameObject.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public class Component : Object
{
    [NonSerialized] internal GameObject owner;
    [NonSerialized] internal bool awoken;
    [NonSerialized] internal bool started;

    public GameObject gameObject => owner;
    public Transform transform => owner.transform;

    public override string name
    {
        get => owner.name;
        set => owner.name = value;
    }

    public string tag
    {
        get => owner.tag;
        set => owner.tag = value;
    }

    public T GetComponent<T>() => owner.GetComponent<T>();

    public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

    public T[] GetComponentsInChildren<T>()
    {
        var found = new List<T>();
        owner.Collect(found);
        return found.ToArray();
    }

    internal override void Kill()
    {
        destroyed = true;
        // Leaving the list at once makes GetComponent miss it within the same frame, unlike in
        // Unity.
        owner.components.Remove(this);
    }
}
