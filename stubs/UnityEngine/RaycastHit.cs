// Part of the stand-in for the Unity engine: where a ray met a collider.
namespace UnityEngine;

public struct RaycastHit
{
    public Vector3 point, normal;
    public float distance;
    public Collider collider;

    public Transform transform => collider.transform;
}
