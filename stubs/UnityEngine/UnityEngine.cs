// Stand-in for the parts of UnityEngine src/ calls: live objects, scriptable objects and coroutines,
// which the example moves on one frame at a time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public class Object
{
    private static readonly List<Object> Live = new();

    public Object() => Live.Add(this);

    public string name { get; set; } = "";

    public static T FindObjectOfType<T>() where T : Object => Live.OfType<T>().FirstOrDefault();
}

public class ScriptableObject : Object
{
    public static T CreateInstance<T>() where T : ScriptableObject, new() => new();
}

public class MonoBehaviour : Object
{
    private static readonly List<IEnumerator> Running = new();

    /// <summary>
    /// Runs the coroutine up to its first yield, and from there on a frame at a time.
    /// </summary>
    public void StartCoroutine(IEnumerator routine)
    {
        if (routine.MoveNext())
        {
            Running.Add(routine);
        }
    }

    /// <summary>
    /// The example's frame: each coroutine moves on once the WaitUntil it yielded holds.
    /// </summary>
    public static void StepFrame()
    {
        foreach (var routine in Running.ToList())
        {
            if ((routine.Current is not WaitUntil wait || wait.Holds()) && !routine.MoveNext())
            {
                Running.Remove(routine);
            }
        }
    }
}

public sealed class WaitUntil(Func<bool> predicate)
{
    internal bool Holds() => predicate();
}
