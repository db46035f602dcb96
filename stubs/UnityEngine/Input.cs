// Part of the stand-in for the Unity engine: touches and the mouse, fed by the host frame by frame.
using System.Collections.Generic;

namespace UnityEngine;

public static class Input
{
    internal static readonly List<Touch> fed = new List<Touch>();
    internal static bool held, wasHeld;

    public static Vector3 mousePosition { get; internal set; }
    public static int touchCount => fed.Count;
    public static Touch[] touches => fed.ToArray();

    public static Touch GetTouch(int index) => fed[index];

    public static bool GetMouseButton(int button) => button == 0 && held;
    public static bool GetMouseButtonDown(int button) => button == 0 && held && !wasHeld;
    public static bool GetMouseButtonUp(int button) => button == 0 && !held && wasHeld;
}
