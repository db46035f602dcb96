/*
 * Easing curves for interpolation. Each takes a start, an end and a progress value from 0 to 1,
 * and returns start at 0 and end at 1, with a different shaped path in between.
 */
using UnityEngine;

public static class Easing
{
    public delegate float EasingFunction(float start, float end, float value);

    public static float Linear(float start, float end, float value)
    {
        return start + (end - start) * value;
    }

    public static float EaseInSine(float start, float end, float value)
    {
        // Slow start: at value 0.5 the result is about 29% of the way.
        return end - (end - start) * Mathf.Cos(value * Mathf.PI / 2f);
    }

    public static float EaseOutSine(float start, float end, float value)
    {
        return start + (end - start) * Mathf.Sin(value * Mathf.PI / 2f);
    }

    public static float EaseInOutSine(float start, float end, float value)
    {
        // At value 0.5, (1 - cos(π/2)) / 2 = 0.5, so the midpoint is exact.
        return start + (end - start) * (1f - Mathf.Cos(value * Mathf.PI)) / 2f;
    }

    public static float EaseInOutQuad(float start, float end, float value)
    {
        // Both branches give 0.5 at value 0.5, so the curve is continuous.
        var t = value < 0.5f ? 2f * value * value : 1f - 2f * (1f - value) * (1f - value);
        return start + (end - start) * t;
    }

    public static float EaseInOutCirc(float start, float end, float value)
    {
        // Doubled so each half maps onto a quarter circle; value 0.5 becomes 1 and gives (1 + 0) /
        // 2 = 0.5.
        value *= 2f;
        var t = value < 1f ? (1f - Mathf.Sqrt(1f - value * value)) / 2f : (1f + Mathf.Sqrt(1f - (value - 2f) * (value - 2f))) / 2f;
        return start + (end - start) * t;
    }

    public static float EaseOutElastic(float start, float end, float value)
    {
        // Any value of 1 or more returns end exactly.
        if (value >= 1f)
        {
            return end;
        }

        // Period 0.3 with a quarter-period phase shift, so value 0 gives start.
        return end + (end - start) * Mathf.Pow(2f, -10f * value) * Mathf.Sin((value - 0.075f) * 2f * Mathf.PI / 0.3f);
    }
}
