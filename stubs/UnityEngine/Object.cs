// Part of the stand-in for the Unity engine: the base of every engine object; a destroyed one compares equal to null.
using System;
using System.Linq;

namespace UnityEngine;

public class Object
{
    [NonSerialized] internal bool destroyed;
    [NonSerialized] private string objectName;

    public virtual string name
    {
        get => objectName;
        set => objectName = value;
    }

    private static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

    public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
    public static bool operator !=(Object a, Object b) => !(a == b);
    public static implicit operator bool(Object o) => !IsNull(o);

    public override bool Equals(object other) => ReferenceEquals(this, other);
    public override int GetHashCode() => base.GetHashCode();
    public override string ToString() => name;

    /// <summary>
    /// A component is copied alone, without its GameObject; Unity clones the component's whole
    /// GameObject and returns the copy's component.
    /// </summary>
    public static Object Instantiate(Object original) => original is GameObject gameObject ? gameObject.CloneTree() : original.Clone();

    public static void Destroy(Object o)
    {
        if (o)
        {
            o.Kill();
        }
    }

    public static T FindObjectOfType<T>() where T : Object => GameObject.Active<T>().FirstOrDefault();

    internal virtual Object Clone() => (Object)MemberwiseClone();

    internal virtual void Kill() => destroyed = true;
}
