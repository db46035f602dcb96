// Part of the stand-in for the Unity engine: the scene's lighting settings.
namespace UnityEngine;

public static class LightmapSettings
{
    public static LightProbes lightProbes { get; set; }
}
