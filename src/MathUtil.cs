/*
 * ModAngle wraps degrees into [-180, 180] one 360-degree step at a time, so 190 becomes -170.
 * ClampAngle wraps first and then clamps to limits.x through limits.y.
 */
using UnityEngine;

public static class MathUtil
{
    public static float ModAngle(float value)
    {
        while (value < -180f)
            value += 360f;
        while (value > 180f)
            value -= 360f;
        return value;
    }

    public static float Clamp(float value, Vector2 limits)
    {
        return Mathf.Clamp(value, limits.x, limits.y);
    }

    public static float ClampAngle(float value, Vector2 limits)
    {
        return Clamp(ModAngle(value), limits);
    }
}
