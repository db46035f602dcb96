// Part of the stand-in for the Unity engine: a renderer holding its material (nothing is drawn).
using System;

namespace UnityEngine;

public class Renderer : Component
{
    public bool enabled = true;
    private Material shared;
    [NonSerialized] private bool owned;

    // As in Unity, the first read gives this renderer its own copy of a shared material.
    public Material material
    {
        get
        {
            if (!owned && shared != null)
            {
                shared = (Material)Instantiate(shared);
            }
            owned = true;
            return shared;
        }
        set
        {
            shared = value;
            owned = true;
        }
    }
}
