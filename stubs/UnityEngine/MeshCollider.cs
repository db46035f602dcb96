// Part of the stand-in for the Unity engine: a mesh collider; with no meshes here it is tested as a unit box.
namespace UnityEngine;

public class MeshCollider : Collider
{
}
