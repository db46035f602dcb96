// Part of the stand-in for the Unity engine: a script component and its coroutines.
using System;
using System.Collections;

namespace UnityEngine;

public class MonoBehaviour : Behaviour
{
    public Coroutine StartCoroutine(IEnumerator routine) => Host.Run(this, routine, null);

    public Coroutine StartCoroutine(string methodName, object value)
    {
        var method = Host.Method(GetType(), methodName);
        var type = method.GetParameters()[0].ParameterType;
        var argument = type.IsInstanceOfType(value) ? value : Convert.ChangeType(value, type);
        return Host.Run(this, (IEnumerator)method.Invoke(this, new[] { argument }), methodName);
    }

    public void StopCoroutine(string methodName) => Host.Stop(this, methodName);

    public void StopAllCoroutines() => Host.Stop(this, null);
}
