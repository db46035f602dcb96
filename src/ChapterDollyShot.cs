/*
 * Flies the camera rig to the chapter's shot, then circles it around the shot point until another
 * move takes over. StopLoop flies the rig back to the view recorded in Awake.
 */
using System.Collections;
using UnityEngine;

public class ChapterDollyShot : DollyShot
{
    public void Loop(float time, float speed)
    {
        StartCoroutine(Orbit(time, speed));
    }

    public void StopLoop(float time)
    {
        StartCoroutine(Move(viewPosition, viewRotation, time));
    }

    IEnumerator Orbit(float time, float speed)
    {
        var move = StartCoroutine(Move(shot.position, shot.rotation, time));
        // StartCoroutine runs Move up to its first yield, so mover already holds that move's
        // token; a later move replaces it and ends the orbit.
        var token = mover;
        yield return move;
        while (mover == token)
        {
            // speed is in degrees per second, about the world up axis.
            rig.RotateAround(shot.position, Vector3.up, speed * Time.deltaTime);
            yield return null;
        }
    }
}
