// Stand-in for the Unify wiki's Interpolate snippet (global class Interpolate): its ease functions
// f(start, distance, elapsedTime, duration), elapsedTime clamped to duration, as in the snippet.
using System;

public class Interpolate
{
    static float Part(float elapsedTime, float duration)
    {
        return elapsedTime > duration ? 1f : elapsedTime / duration;
    }

    public static float Linear(float start, float distance, float elapsedTime, float duration)
    {
        if (elapsedTime > duration)
        {
            elapsedTime = duration;
        }
        return distance * (elapsedTime / duration) + start;
    }

    public static float EaseInQuad(float start, float distance, float elapsedTime, float duration)
    {
        float t = Part(elapsedTime, duration);
        return distance * t * t + start;
    }

    public static float EaseOutQuad(float start, float distance, float elapsedTime, float duration)
    {
        float t = Part(elapsedTime, duration);
        return -distance * t * (t - 2f) + start;
    }

    public static float EaseInCubic(float start, float distance, float elapsedTime, float duration)
    {
        float t = Part(elapsedTime, duration);
        return distance * t * t * t + start;
    }

    public static float EaseOutCubic(float start, float distance, float elapsedTime, float duration)
    {
        float t = elapsedTime > duration ? 0f : elapsedTime / duration - 1f;
        return distance * (t * t * t + 1f) + start;
    }

    public static float EaseOutSine(float start, float distance, float elapsedTime, float duration)
    {
        float t = Part(elapsedTime, duration);
        return distance * (float)Math.Sin(t * (Math.PI / 2)) + start;
    }

    public static float EaseInOutSine(float start, float distance, float elapsedTime, float duration)
    {
        float t = Part(elapsedTime, duration);
        return -distance / 2f * ((float)Math.Cos(Math.PI * t) - 1f) + start;
    }

    public static float EaseInExpo(float start, float distance, float elapsedTime, float duration)
    {
        float t = Part(elapsedTime, duration);
        return distance * (float)Math.Pow(2, 10 * (t - 1)) + start;
    }

    public static float EaseInOutExpo(float start, float distance, float elapsedTime, float duration)
    {
        float t = elapsedTime > duration ? 2f : elapsedTime / (duration / 2f);
        if (t < 1f)
        {
            return distance / 2f * (float)Math.Pow(2, 10 * (t - 1)) + start;
        }
        t--;
        return distance / 2f * (-(float)Math.Pow(2, -10 * t) + 2f) + start;
    }
}
