/*
 * Static helpers that measure the screen in world units through the GUI camera, merge the bounds
 * of a transform's child colliders, find the dominant axis or sign of a vector, pick random array
 * entries and read the saved game mode.
 */
using System.Collections.Generic;
using UnityEngine;

public static class Utils
{
    // Distance in front of the GUI camera at which its view is measured.
    private const float guiDistance = 10f;

    public static float DPI
    {
        // Screen.dpi is 0 when the platform cannot report it, so any non-positive value falls back
        // to 160.
        get { return Screen.dpi > 0f ? Screen.dpi : 160f; }
    }

    public static Vector3 ScreenTopRight
    {
        get { return GuiPoint(Screen.width, Screen.height); }
    }

    public static float ScreenWidth
    {
        // Width in world units on the plane 10 units in front of the GUI camera; with a
        // perspective camera this grows with that distance.
        get { return Vector3.Distance(GuiPoint(0f, 0f), GuiPoint(Screen.width, 0f)); }
    }

    public static float ScreenHeight
    {
        get { return Vector3.Distance(GuiPoint(0f, 0f), GuiPoint(0f, Screen.height)); }
    }

    private static Vector3 GuiPoint(float x, float y)
    {
        // Needs an active object named GuiCamera that has a camera, and looks it up by name on
        // every call.
        return GameObject.Find("GuiCamera").camera.ScreenToWorldPoint(new Vector3(x, y, guiDistance));
    }

    public static T LoadResource<T>(string path) where T : Object
    {
        return Resources.Load<T>(path);
    }

    public static Bounds GetBounds(Transform transform)
    {
        var colliders = transform.GetComponentsInChildren<Collider>();
        // The first collider seeds the box, so the transform or a child must have a collider, or
        // indexing an empty array throws; encapsulating that first collider again in the loop
        // leaves the box unchanged.
        var bounds = colliders[0].bounds;
        foreach (var collider in colliders)
        {
            bounds.Encapsulate(collider.bounds);
        }
        return bounds;
    }

    public static List<Axes> GetValidAxes(Vector3 stepAngles)
    {
        var axes = new List<Axes>();
        for (var i = 0; i < 3; i++)
        {
            // Only strictly positive step angles count; each kept index i becomes the Axes value
            // i.
            if (stepAngles[i] > 0f)
            {
                axes.Add((Axes)i);
            }
        }
        return axes;
    }

    public static T GetRandom<T>(T[] array)
    {
        // With int bounds Random.Range excludes the maximum, so every index can be picked; an
        // empty array throws.
        return array[Random.Range(0, array.Length)];
    }

    public static GameModes GetGameMode()
    {
        // Gives the Axes-free value 0 cast to GameModes when no mode has been saved.
        return (GameModes)PlayerPrefs.GetInt("GameMode", 0);
    }

    public static Axes GetAxis(this Vector3 vector)
    {
        var axis = Axes.None;
        var max = 0f;
        for (var i = 0; i < 3; i++)
        {
            // Strict > keeps the lowest index on a tie and leaves None for a zero vector; for
            // example, (2, -5, 5) picks index 1, since 5 is not greater than 5.
            if (Mathf.Abs(vector[i]) > max)
            {
                max = Mathf.Abs(vector[i]);
                axis = (Axes)i;
            }
        }
        return axis;
    }

    public static Directions GetDirection(this Vector3 vector)
    {
        var axis = vector.GetAxis();
        // A zero vector (None) and a negative dominant component both give Backward.
        return axis != Axes.None && vector[(int)axis] > 0f ? Directions.Forward : Directions.Backward;
    }

    public static Vector3 Generalize(this Vector3 vector)
    {
        var axis = vector.GetAxis();
        // Keeps only the dominant component with its sign, along that axis's unit vector; a zero
        // vector gives zero.
        return axis == Axes.None ? Vector3.zero : axis.GetVector3() * vector[(int)axis];
    }

    public static Vector3 GetVector3(this Axes axis)
    {
        return axis == Axes.X ? Vector3.right : axis == Axes.Y ? Vector3.up : axis == Axes.Z ? Vector3.forward : Vector3.zero;
    }
}
