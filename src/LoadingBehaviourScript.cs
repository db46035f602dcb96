/*
 * Spins the object about its own up axis at 20 degrees per second.
 */
using UnityEngine;

public class LoadingBehaviourScript : MonoBehaviour
{
    private void FixedUpdate()
    {
        transform.Rotate(Vector3.up * 20f * Time.deltaTime);
    }
}
