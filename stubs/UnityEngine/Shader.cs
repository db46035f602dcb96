// Part of the stand-in for the Unity engine: a shader; its level of detail is held, nothing is drawn.
namespace UnityEngine;

public class Shader : Object
{
    public int maximumLOD;
}
