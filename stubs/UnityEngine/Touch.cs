// Part of the stand-in for the Unity engine: one finger on the screen.
namespace UnityEngine;

public struct Touch
{
    public int fingerId, tapCount;
    public Vector2 position, deltaPosition;
    public float deltaTime;
    public TouchPhase phase;
}
