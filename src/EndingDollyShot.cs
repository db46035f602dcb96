/*
 * After delay seconds, moves the rig to the ending shot over duration seconds; a caller can yield
 * on it to wait for the end.
 */
using System.Collections;
using UnityEngine;

public class EndingDollyShot : DollyShot
{
    public float duration = 3f;

    public IEnumerator AnimateTo(float delay)
    {
        yield return new WaitForSeconds(delay);
        yield return StartCoroutine(Move(shot.position, shot.rotation, duration));
    }
}
