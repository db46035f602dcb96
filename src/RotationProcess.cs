/*
 * Data for a slice turn under way: the pieces, their starting rotation, the axis and the direction
 * about it. It also holds direction vectors and an angle change, which the constructor leaves zero
 * except for the ideal direction.
 */
using UnityEngine;

public class RotationProcess
{
    public int[] slice;
    public Quaternion initialRotation;
    public Vector3 idealDirection;
    public Axes axis;
    public Directions direction;
    public float deltaAngle;
    public Vector3 currentDirection;

    public RotationProcess(int[] slice, Quaternion initialRotation, Vector3 idealDirection, Axes axis, Directions direction)
    {
        this.slice = slice;
        this.initialRotation = initialRotation;
        this.idealDirection = idealDirection;
        this.axis = axis;
        this.direction = direction;
    }

    public Vector3 GetRotationVector()
    {
        // Backward negates the axis vector, so the same axis turns the other way.
        return direction == Directions.Forward ? axis.GetVector3() : -axis.GetVector3();
    }
}
