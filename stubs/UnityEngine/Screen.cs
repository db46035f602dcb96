// Part of the stand-in for the Unity engine: the screen's size; a headless screen reports no dpi.
namespace UnityEngine;

public static class Screen
{
    public static int width { get; private set; } = 800;
    public static int height { get; private set; } = 600;
    public static float dpi => 0f;

    public static void SetResolution(int width, int height, bool fullscreen)
    {
        Screen.width = width;
        Screen.height = height;
    }
}
