// Part of the stand-in for the Unity engine: a sound clip (a blank asset here).
namespace UnityEngine;

public class AudioClip : Object
{
}
