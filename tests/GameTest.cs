using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The engine stand-in is static: each test clears it, keeps its progress in its own PlayerPrefs file and
// reads what the game prints.
public abstract class GameTest : IDisposable
{
    private readonly string prefs = Path.GetTempFileName();
    private readonly TextWriter console = Console.Out;
    protected readonly StringWriter output = new StringWriter();

    protected GameTest()
    {
        Host.Clear();
        Host.PrefsFile = prefs;
        UnityEngine.Random.seed = 3;
        Console.SetOut(output);
    }

    public void Dispose()
    {
        Console.SetOut(console);
        Host.Clear();
        File.Delete(prefs);
    }

    protected static ScreenBehaviour Screens => GameObject.Find("_Screens").GetComponent<ScreenBehaviour>();
    protected static Transform Rig => GameObject.Find("CameraRig").transform;

    protected static void Run(float seconds) => Program.Wait(seconds);

    // A fresh game is run through its intro; a saved one is left on its menu.
    protected static void Start(params string[] solved)
    {
        foreach (var level in solved)
        {
            Levels.MarkSolved(level);
        }
        Scene.Build();
        Run(solved.Length == 0 ? 13f : 2f);
    }

    protected static void Resume(params string[] solved)
    {
        Start(solved);
        Tap(new Vector2(400, 550));
        Run(4f);
    }

    protected static LevelBehaviour Level(string name) => GameObject.Find(name).GetComponent<LevelBehaviour>();

    // The front face of a level's top left piece, or the centre of a widget or button, on the screen of the camera given.
    protected static Vector2 OnScreen(Component part, Camera camera = null) =>
        (camera ?? Camera.main).WorldToScreenPoint(part.transform.TransformPoint(part is LevelBehaviour ? new Vector3(-0.5f, 0.5f, -1f) : Vector3.zero));

    protected static void Press(Vector2 position, bool down)
    {
        Host.Mouse(position, down);
        Host.Frame(1f / 60f);
    }

    protected static void Tap(Vector2 position)
    {
        Press(position, true);
        Press(position, false);
        Run(2f);
    }

    // Moves by step pixels a frame, holds still, lifts, and lets the row settle.
    protected static void Drag(Vector2 from, Vector2 step, int frames)
    {
        Press(from, true);
        for (var i = 1; i <= frames; i++)
        {
            Press(from + step * i, true);
        }
        Run(0.1f);
        Press(from + step * frames, false);
        Run(2f);
    }

    protected static Quaternion[] Rotations(LevelBehaviour level) =>
        level.GetComponentsInChildren<PieceBehaviour>().OrderBy(p => p.name).Select(p => p.transform.localRotation).ToArray();

    protected static bool Same(Quaternion[] a, Quaternion[] b) => a.Zip(b, Quaternion.Angle).All(angle => angle < 1f);

    protected static string Fraction(LevelBehaviour level) => level.GetComponentInChildren<FractionBehaviour>().GetComponent<TextMesh>().text;

    // Plays the scramble backwards through the level's own slice.
    protected static void Solve(LevelBehaviour level)
    {
        var slice = level.GetComponentInChildren<SliceBehaviour>();
        foreach (var state in Enumerable.Reverse(level.initialRotationState))
        {
            slice.ApplyRotationState(new RotationState(state) { targetRotation = Quaternion.Inverse(state.targetRotation) }, 0f, Easing.Linear, true);
        }
        Run(1f);
    }
}
