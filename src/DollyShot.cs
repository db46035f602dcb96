/*
 * Base for camera moves. Awake records the rig, which is the main camera's parent, along with its
 * starting pose. Move eases the rig from wherever it is to a target pose over a duration. One
 * static token is shared by every DollyShot, so the newest move stops any older one.
 */
using System.Collections;
using UnityEngine;

public class DollyShot : MonoBehaviour
{
    // The move started last owns the rig; an earlier one stops at its next frame.
    protected static object mover;
    public Transform shot;
    protected Transform rig;
    protected Vector3 viewPosition;
    protected Quaternion viewRotation;

    protected void Awake()
    {
        rig = Camera.main.transform.parent;
        viewPosition = rig.position;
        viewRotation = rig.rotation;
    }

    protected IEnumerator Move(Vector3 position, Quaternion rotation, float duration)
    {
        // Taking the token first makes any running move stop after its next frame.
        var token = mover = new object();
        var fromPosition = rig.position;
        var fromRotation = rig.rotation;
        for (var time = 0f; time < duration; time += Time.deltaTime)
        {
            // Sine in-out: halfway through the duration, t is 0.5, with slow starts and ends.
            var t = Easing.EaseInOutSine(0f, 1f, time / duration);
            rig.position = Vector3.Lerp(fromPosition, position, t);
            rig.rotation = Quaternion.Slerp(fromRotation, rotation, t);
            yield return null;
            // Checked after the yield, so an interrupted move leaves the rig to the newer one.
            if (mover != token)
            {
                yield break;
            }
        }
        // Snaps to the exact target, which also covers a zero duration where the loop never runs.
        rig.position = position;
        rig.rotation = rotation;
    }
}
