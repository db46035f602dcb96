// Part of the stand-in for the Unity engine: the scene's light probes, 27 coefficients each.
namespace UnityEngine;

public sealed class LightProbes : Object
{
    private float[] values = new float[0];

    public int count => values.Length / 27;

    public float[] coefficients
    {
        get => (float[])values.Clone();
        set => values = (float[])value.Clone();
    }
}
