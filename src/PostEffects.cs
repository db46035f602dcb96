/*
 * Holds aberration and vignetting settings, 3 and 1 by default, for the main camera.
 */
using UnityEngine;

public class PostEffects : MonoBehaviour
{
    public float aberration = 3f;
    public float vignetting = 1f;
}
