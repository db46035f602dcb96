// Part of the stand-in for the Unity engine: a running coroutine; yielding one waits until it has ended.
using System.Collections;

namespace UnityEngine;

public sealed class Coroutine
{
    internal MonoBehaviour owner;
    internal IEnumerator routine;
    internal string name;
    internal object wait;
    internal float until;
    internal int frame;
    internal bool done;
}
