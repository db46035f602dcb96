// Part of the stand-in for the Unity engine: a light; its intensity is held, nothing is lit.
namespace UnityEngine;

public class Light : Behaviour
{
    public float intensity = 1f;
}
