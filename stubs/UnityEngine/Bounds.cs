// Part of the stand-in for the Unity engine: an axis-aligned box.
namespace UnityEngine;

public struct Bounds
{
    public Vector3 center, size;

    public Bounds(Vector3 center, Vector3 size)
    {
        this.center = center;
        this.size = size;
    }

    public Vector3 min => center - size * 0.5f;
    public Vector3 max => center + size * 0.5f;

    public void Encapsulate(Bounds other)
    {
        Vector3 low = min, high = max;
        for (var i = 0; i < 3; i++)
        {
            low[i] = Mathf.Min(low[i], other.min[i]);
            high[i] = System.Math.Max(high[i], other.max[i]);
        }
        center = (low + high) * 0.5f;
        size = high - low;
    }
}
