// Part of the stand-in for the Unity engine: logging to standard output; debug drawing does nothing.
using System;

namespace UnityEngine;

public static class Debug
{
    public static void Log(object message) => Console.WriteLine(message);

    public static void DrawRay(Vector3 start, Vector3 direction, Color color, float duration)
    {
    }
}
