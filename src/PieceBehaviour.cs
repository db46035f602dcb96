/*
 * Caches this piece's box and mesh colliders, found on the object or its children, when Unity
 * wakes it.
 */
using UnityEngine;
public class PieceBehaviour : MonoBehaviour
{
	public Vector3 slicePoint;
	private Vector3 startingPosition;
	private Quaternion startingRotation;
	public void Awake()
	{
		// Either lookup leaves its field null when no matching collider exists.
		boxCollider = GetComponentInChildren<BoxCollider>();
		collider = GetComponentInChildren<MeshCollider>();
	}
	protected internal Collider collider;
	protected internal Collider boxCollider;
}
