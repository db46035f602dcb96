// Part of the stand-in for the Unity engine: a component that can be enabled and disabled.
namespace UnityEngine;

public class Behaviour : Component
{
    public bool enabled = true;
}
