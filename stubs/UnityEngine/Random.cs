// Part of the stand-in for the Unity engine: the random number source, seeded by the host.
namespace UnityEngine;

public static class Random
{
    private static System.Random source = new System.Random();

    public static int seed
    {
        set => source = new System.Random(value);
    }

    public static float value => (float)source.NextDouble();

    public static int Range(int min, int max) => max <= min ? min : source.Next(min, max);

    public static float Range(float min, float max) => min + (max - min) * value;

    public static Vector2 insideUnitCircle
    {
        get
        {
            var angle = value * 2f * Mathf.PI;
            var radius = Mathf.Sqrt(value);
            return new Vector2(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius);
        }
    }
}
