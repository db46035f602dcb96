// Part of the stand-in for the Unity engine: ray casts against every active collider.
using System.Linq;

namespace UnityEngine;

public static class Physics
{
    public static RaycastHit[] RaycastAll(Ray ray, float maxDistance) => GameObject.Active<Collider>()
        .Select(c => c.Raycast(ray, out var hit, maxDistance) ? hit : (RaycastHit?)null)
        .Where(h => h != null)
        .Select(h => h.Value)
        .ToArray();
}
