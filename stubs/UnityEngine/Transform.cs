// Part of the stand-in for the Unity engine: position, rotation and scale in a hierarchy.
using System.Collections.Generic;

namespace UnityEngine;

public class Transform : Component
{
    /// <summary>
    /// Unity reads this list through a public GetChild(index); the stub gives it no public
    /// accessor, only childCount.
    /// </summary>
    internal readonly List<Transform> children = new List<Transform>();
    private Transform parentTransform;
    private Quaternion local = Quaternion.identity;

    public Vector3 localPosition { get; set; }
    public Vector3 localScale { get; set; } = Vector3.one;

    // A zero quaternion, as `new Quaternion()` gives, is taken as identity.
    public Quaternion localRotation
    {
        get => local;
        set => local = value.Normalized();
    }

    public Transform parent
    {
        get => parentTransform;
        set
        {
            if (ReferenceEquals(value, parentTransform))
            {
                return;
            }
            Vector3 worldPosition = position, worldScale = lossyScale;
            var worldRotation = rotation;
            parentTransform?.children.Remove(this);
            parentTransform = value;
            value?.children.Add(this);
            position = worldPosition;
            rotation = worldRotation;
            localScale = value == null ? worldScale : Divide(worldScale, value.lossyScale);
            gameObject.Wake();
        }
    }

    public int childCount => children.Count;

    /// <summary>
    /// Private here; Unity's Transform exposes lossyScale as a public read-only property.
    /// </summary>
    private Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);

    public Vector3 position
    {
        get => parent == null ? localPosition : parent.TransformPoint(localPosition);
        set => localPosition = parent == null ? value : parent.InverseTransformPoint(value);
    }

    public Quaternion rotation
    {
        get => parent == null ? localRotation : parent.rotation * localRotation;
        set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
    }

    public Vector3 localEulerAngles
    {
        get => localRotation.eulerAngles;
        set => localRotation = Quaternion.Euler(value);
    }

    public Vector3 up => rotation * Vector3.up;
    public Vector3 right => rotation * Vector3.right;
    public Vector3 forward => rotation * Vector3.forward;

    public Matrix4x4 localToWorldMatrix => new Matrix4x4
    {
        column0 = TransformPoint(Vector3.right) - position,
        column1 = TransformPoint(Vector3.up) - position,
        column2 = TransformPoint(Vector3.forward) - position,
        column3 = position
    };

    public void Rotate(Vector3 axis, float angle) => localRotation = localRotation * Quaternion.AngleAxis(angle, axis);

    public void Rotate(Vector3 eulers) => localRotation = localRotation * Quaternion.Euler(eulers);

    public void RotateAround(Vector3 point, Vector3 axis, float angle)
    {
        var turn = Quaternion.AngleAxis(angle, axis);
        position = point + turn * (position - point);
        rotation = turn * rotation;
    }

    public Vector3 TransformPoint(Vector3 point)
    {
        var inParent = localPosition + localRotation * Vector3.Scale(localScale, point);
        return parent == null ? inParent : parent.TransformPoint(inParent);
    }

    public Vector3 InverseTransformPoint(Vector3 point)
    {
        var inParent = parent == null ? point : parent.InverseTransformPoint(point);
        return Divide(Quaternion.Inverse(localRotation) * (inParent - localPosition), localScale);
    }

    public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

    public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;

    // Links a clone under its parent with the source's local pose, without waking it.
    internal void Adopt(Transform newParent, Transform source)
    {
        parentTransform = newParent;
        newParent?.children.Add(this);
        localPosition = source.localPosition;
        local = source.local;
        localScale = source.localScale;
    }

    private static Vector3 Divide(Vector3 a, Vector3 b) => new Vector3(a.x / b.x, a.y / b.y, a.z / b.z);
}
