using System;
using System.IO;
using SplineArtist;
using UnityEngine;
using Xunit;

// The engine's statics (clock, play mode, Random, colliders) are shared, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Scene
{
    /// <summary>A spline as a scene holds it: nodes at world positions, then one rebuild.</summary>
    public static Spline Spline(bool loop, Node.BezierType type, params Vector3[] positions)
    {
        var spline = new GameObject().AddComponent<Spline>();
        foreach (var position in positions)
            spline.nodes.Add(new Node { position = position, type = type });
        spline.loop = loop;
        spline.Rebuild();
        return spline;
    }

    public static Spline Square(float size, Node.BezierType type = Node.BezierType.Corner) =>
        Spline(true, type, new Vector3(0, 0, 0), new Vector3(size, 0, 0), new Vector3(size, 0, size), new Vector3(0, 0, size));

    public static void Near(Vector3 expected, Vector3 actual, float tolerance = 1e-3f) =>
        Assert.True(Vector3.Distance(expected, actual) <= tolerance, $"expected {expected}, got {actual}");

    /// <summary>What the action logged as errors and warnings.</summary>
    public static string ErrorsOf(Action action)
    {
        var log = new StringWriter();
        var standardError = Console.Error;
        Console.SetError(log);
        try { action(); }
        finally { Console.SetError(standardError); }
        return log.ToString();
    }
}
