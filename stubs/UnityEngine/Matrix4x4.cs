// Part of the stand-in for the Unity engine: an affine matrix, kept as its columns (only handed to Gizmos).
namespace UnityEngine;

public struct Matrix4x4
{
    public Vector3 column0, column1, column2, column3;
}
