using System;
using System.Globalization;
using UnityEngine;

// Starts the game on the engine stand-in and plays the commands read from standard input, one a line:
// wait S | down X Y | move X Y | up X Y | twist X Y R DEG (screen pixels from the bottom left).
public static class Program
{
    private const float frameTime = 1f / 60f;

    public static void Main()
    {
        Scene.Build();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#"))
            {
                continue;
            }
            var numbers = Array.ConvertAll(words[1..], w => float.Parse(w, CultureInfo.InvariantCulture));
            switch (words[0])
            {
                case "wait":
                    Wait(numbers[0]);
                    break;
                case "down":
                case "move":
                case "up":
                    Host.Mouse(new Vector2(numbers[0], numbers[1]), words[0] != "up");
                    Host.Frame(frameTime);
                    break;
                case "twist":
                    Twist(new Vector2(numbers[0], numbers[1]), numbers[2], numbers[3]);
                    break;
                default:
                    Console.Error.WriteLine("Unknown command: " + line);
                    break;
            }
        }
    }

    public static void Wait(float seconds)
    {
        for (var i = Mathf.Round(seconds / frameTime); i > 0; i--)
        {
            Host.Frame(frameTime);
        }
    }

    // Two fingers radius pixels either side of the centre turn by degrees over a few frames, then lift.
    public static void Twist(Vector2 centre, float radius, float degrees)
    {
        const int steps = 10;
        var last = new Vector2[2];
        for (var step = 0; step <= steps + 1; step++)
        {
            var angle = degrees * Mathf.Min(step, steps) / steps * Mathf.Deg2Rad;
            var phase = step == 0 ? TouchPhase.Began : step > steps ? TouchPhase.Ended : TouchPhase.Moved;
            var touches = new Touch[2];
            for (var finger = 0; finger < 2; finger++)
            {
                var side = finger == 0 ? 1f : -1f;
                var position = centre + new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * radius * side;
                touches[finger] = new Touch { fingerId = finger, position = position, deltaPosition = step == 0 ? new Vector2() : position - last[finger], deltaTime = frameTime, phase = phase };
                last[finger] = position;
            }
            Host.Touches(touches);
            Host.Frame(frameTime);
        }
    }
}
