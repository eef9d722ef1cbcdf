// Raises an event or calls a callback only when someone is listening.
using System;

public static class ActionExtensions
{
    public static void Dispatch(this Action action)
    {
        if (action != null)
        {
            action();
        }
    }

    public static void Dispatch<T>(this Action<T> action, T arg)
    {
        if (action != null)
        {
            action(arg);
        }
    }
}
