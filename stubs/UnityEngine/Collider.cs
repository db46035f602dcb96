// Part of the stand-in for the Unity engine: a collider, tested as a box in its transform's space.
using System;

namespace UnityEngine;

public class Collider : Component
{
    public bool enabled = true;

    /// <summary>
    /// A collider type that sets no size is tested as a unit cube at its transform; Unity shapes
    /// each collider from its own settings or mesh.
    /// </summary>
    internal virtual Vector3 Center => Vector3.zero;
    internal virtual Vector3 Size => Vector3.one;

    public Bounds bounds
    {
        get
        {
            var result = new Bounds(transform.TransformPoint(Center), Vector3.zero);
            for (var i = 0; i < 8; i++)
            {
                var corner = new Vector3((i & 1) - 0.5f, ((i >> 1) & 1) - 0.5f, ((i >> 2) & 1) - 0.5f);
                result.Encapsulate(new Bounds(transform.TransformPoint(Center + Vector3.Scale(Size, corner)), Vector3.zero));
            }
            return result;
        }
    }

    // A ray meets the box where it enters it; one that starts inside meets nothing, as in Unity.
    public bool Raycast(Ray ray, out RaycastHit hit, float maxDistance)
    {
        hit = default;
        if (!enabled || !gameObject.activeInHierarchy)
        {
            return false;
        }
        var origin = transform.InverseTransformPoint(ray.origin) - Center;
        var direction = transform.InverseTransformPoint(ray.origin + ray.direction) - Center - origin;
        float near = float.NegativeInfinity, far = float.PositiveInfinity;
        var normal = Vector3.zero;
        for (var i = 0; i < 3; i++)
        {
            var half = Size[i] * 0.5f;
            if (Math.Abs(direction[i]) < 1e-9f)
            {
                if (Math.Abs(origin[i]) > half)
                {
                    return false;
                }
                continue;
            }
            var enter = (-half - origin[i]) / direction[i];
            var exit = (half - origin[i]) / direction[i];
            var side = -1f;
            if (enter > exit)
            {
                (enter, exit) = (exit, enter);
                side = 1f;
            }
            if (enter > near)
            {
                near = enter;
                normal = Vector3.zero;
                normal[i] = side;
            }
            far = Math.Min(far, exit);
        }
        if (near > far || near < 0f || near > maxDistance)
        {
            return false;
        }
        hit = new RaycastHit { point = ray.origin + ray.direction * near, normal = transform.TransformDirection(normal), distance = near, collider = this };
        return true;
    }
}
