// Part of the stand-in for the Unity engine: the host's side (not Unity's API): frames, input, assets, reset.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public static class Host
{
    internal static readonly List<Component> components = new List<Component>();
    private static readonly List<Coroutine> coroutines = new List<Coroutine>();
    private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
    private static int frame;

    public static string PrefsFile
    {
        set => PlayerPrefs.Open(value);
    }

    // One frame: Start, FixedUpdate and Update of the running components, then the coroutines.
    public static void Frame(float deltaTime)
    {
        // smoothDeltaTime is simply this frame's delta; Unity smooths it over recent frames.
        Time.deltaTime = Time.smoothDeltaTime = deltaTime;
        Time.time += deltaTime;
        frame++;
        components.RemoveAll(c => c.destroyed);
        var running = components.ToArray();
        foreach (var component in running.Where(Runs).Where(c => !c.started))
        {
            component.started = true;
            if (Send(component, "Start") is IEnumerator routine)
            {
                Run((MonoBehaviour)component, routine, null);
            }
        }
        // FixedUpdate runs exactly once per frame with the frame's deltaTime, and LateUpdate is
        // not sent; Unity runs FixedUpdate on a fixed timestep, zero or more times a frame.
        foreach (var message in new[] { "FixedUpdate", "Update" })
        {
            foreach (var component in running.Where(Runs))
            {
                Send(component, message);
            }
        }
        foreach (var coroutine in coroutines.ToArray())
        {
            if (!coroutine.owner || !coroutine.owner.gameObject.activeInHierarchy)
            {
                coroutine.done = true;
            }
            else if (!coroutine.done && coroutine.frame < frame && IsReady(coroutine))
            {
                Step(coroutine);
            }
        }
        coroutines.RemoveAll(c => c.done);
        Input.wasHeld = Input.held;
        Input.fed.Clear();
    }

    // The mouse as it stands from the next frame on.
    public static void Mouse(Vector2 position, bool pressed)
    {
        Input.mousePosition = position;
        Input.held = pressed;
    }

    // The touches of the next frame only.
    public static void Touches(params Touch[] touches) => Input.fed.AddRange(touches);

    public static void Register(string path, Object asset) => Resources.assets[path] = asset;

    public static void Clear()
    {
        foreach (var gameObject in GameObject.all.ToArray())
        {
            gameObject.Kill();
        }
        components.Clear();
        coroutines.Clear();
        Resources.assets.Clear();
        LightmapSettings.lightProbes = null;
        Time.time = Time.deltaTime = Time.smoothDeltaTime = 0f;
        Input.fed.Clear();
        Input.held = Input.wasHeld = false;
        PlayerPrefs.Open(null);
    }

    private static bool Runs(Component component) =>
        component.awoken && !component.destroyed && component.gameObject.activeInHierarchy && (!(component is Behaviour behaviour) || behaviour.enabled);

    internal static MethodInfo Method(Type type, string name)
    {
        if (!methods.TryGetValue((type, name), out var method))
        {
            for (var t = type; method == null && t != null; t = t.BaseType)
            {
                method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name);
            }
            methods[(type, name)] = method;
        }
        return method;
    }

    // Like Unity, an exception in a script is logged and the frame goes on.
    internal static object Send(Component component, string message)
    {
        try
        {
            return Method(component.GetType(), message)?.Invoke(component, null);
        }
        catch (TargetInvocationException e)
        {
            Console.Error.WriteLine(e.InnerException);
            return null;
        }
    }

    internal static Coroutine Run(MonoBehaviour owner, IEnumerator routine, string name)
    {
        var coroutine = new Coroutine { owner = owner, routine = routine, name = name, frame = frame };
        coroutines.Add(coroutine);
        Step(coroutine);
        return coroutine;
    }

    internal static void Stop(MonoBehaviour owner, string name)
    {
        foreach (var coroutine in coroutines.Where(c => c.owner == owner && (name == null || c.name == name)))
        {
            coroutine.done = true;
        }
    }

    private static bool IsReady(Coroutine coroutine) => coroutine.wait switch
    {
        WaitForSeconds => Time.time >= coroutine.until,
        Coroutine inner => inner.done,
        _ => true
    };

    private static void Step(Coroutine coroutine)
    {
        try
        {
            if (!coroutine.routine.MoveNext())
            {
                coroutine.done = true;
                return;
            }
        }
        catch (Exception e)
        {
            Console.Error.WriteLine(e);
            coroutine.done = true;
            return;
        }
        coroutine.wait = coroutine.routine.Current;
        if (coroutine.wait is WaitForSeconds wait)
        {
            coroutine.until = Time.time + wait.seconds;
        }
    }
}
