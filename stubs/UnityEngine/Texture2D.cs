// Part of the stand-in for the Unity engine: a texture (a blank asset here).
namespace UnityEngine;

public class Texture2D : Object
{
}
