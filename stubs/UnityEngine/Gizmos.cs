// Part of the stand-in for the Unity engine: editor gizmos; the settings are held, nothing is drawn.
namespace UnityEngine;

public static class Gizmos
{
    public static Color color { get; set; }
    public static Matrix4x4 matrix { get; set; }

    public static void DrawLine(Vector3 from, Vector3 to)
    {
    }

    public static void DrawWireCube(Vector3 center, Vector3 size)
    {
    }
}
