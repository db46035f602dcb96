// Part of the stand-in for the Unity engine: a coroutine yield that waits in game time.
namespace UnityEngine;

public sealed class WaitForSeconds
{
    internal readonly float seconds;

    public WaitForSeconds(float seconds)
    {
        this.seconds = seconds;
    }
}
