// Part of the stand-in for the Unity engine: game time, advanced by the host.
namespace UnityEngine;

public static class Time
{
    public static float time { get; internal set; }
    public static float deltaTime { get; internal set; }
    public static float smoothDeltaTime { get; internal set; }
}
