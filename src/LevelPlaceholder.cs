/*
 * Draws a cyan unit wire cube in the editor that follows the object's position, rotation and
 * scale.
 */
using System;
using UnityEngine;

public class LevelPlaceholder : MonoBehaviour
{
    public UnityEngine.Object levelPrefab;

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.cyan;
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.DrawWireCube(Vector3.zero, Vector3.one);
    }
}
