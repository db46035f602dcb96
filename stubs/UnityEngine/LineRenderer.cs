// Part of the stand-in for the Unity engine: a line renderer; its drawing settings are held, nothing is drawn.
namespace UnityEngine;

public class LineRenderer : Renderer
{
    public bool castShadows, receiveShadows, useLightProbes;

    public void SetWidth(float start, float end)
    {
    }

    public void SetPosition(int index, Vector3 position)
    {
    }
}
