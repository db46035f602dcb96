/*
 * A recorded slice turn: the pieces, the rotations they start from and end at, and the axis. The
 * extra constructors build one from another state or from a RotationProcess with its final
 * rotation.
 */
using UnityEngine;

[System.Serializable]
public class RotationState
{
    public int[] slice;
    public Quaternion initialRotation;
    public Quaternion targetRotation;
    public Axes axis;

    public RotationState(int[] slice, Quaternion initialRotation, Quaternion targetRotation, Axes axis)
    {
        this.slice = slice;
        this.initialRotation = initialRotation;
        this.targetRotation = targetRotation;
        this.axis = axis;
    }

    /// <summary>
    /// The copy shares the same slice array as the original.
    /// </summary>
    public RotationState(RotationState state) : this(state.slice, state.initialRotation, state.targetRotation, state.axis)
    {
    }

    /// <summary>
    /// The process's direction is not kept; GetRotationVector always returns the plain axis.
    /// </summary>
    public RotationState(RotationProcess process, Quaternion targetRotation) : this(process.slice, process.initialRotation, targetRotation, process.axis)
    {
    }

    public Vector3 GetRotationVector()
    {
        return axis.GetVector3();
    }

    public bool IsNewRotation()
    {
        // Step angles are whole degrees, so anything under one degree is float noise.
        return Quaternion.Angle(initialRotation, targetRotation) > 1f;
    }
}
