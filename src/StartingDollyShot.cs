/*
 * Jumps the rig to the starting shot when called, then returns the move that eases it back to the
 * recorded view over duration seconds.
 */
using System.Collections;

public class StartingDollyShot : DollyShot
{
    public float duration = 10f;

    public IEnumerator AnimateTo()
    {
        rig.position = shot.position;
        rig.rotation = shot.rotation;
        return Move(viewPosition, viewRotation, duration);
    }
}
