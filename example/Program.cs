// Does the engine's part for a small scene: creates the objects and components, and sends the calls
// that the engine would (OnValidate after the fields are set, then the spline's Update each frame).
using System;
using SplineArtist;
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        Application.isPlaying = true;

        Spline spline = SplineFunctions.New();
        spline.InsertNodeAtEnd(new Vector3(10, 0, 10), Quaternion.identity);
        spline.InsertNodeAtEnd(new Vector3(20, 0, 0), Quaternion.identity);
        Console.WriteLine($"spline: {spline.nodes.Count} nodes, length {spline.length:F2}");

        var target = new GameObject { name = "Target" };
        var follow = spline.gameObject.AddComponent<SplineObjectFollow>();
        follow.spline = spline;
        follow.target = target.transform;
        follow.updateFlags = (SplineExtension.UpdateFlags)(1 << (int)SplineExtension.UpdateFlags.EveryFrame);

        var lineRenderer = spline.gameObject.AddComponent<LineRenderer>();
        var line = spline.gameObject.AddComponent<SplineLineRenderer>();
        line.spline = spline;
        line.lineRenderer = lineRenderer;

        spline.gameObject.SendMessage("OnValidate");
        Console.WriteLine($"extensions registered: {spline.Extensions.Count}");
        Console.WriteLine($"line points: {lineRenderer.positionCount}");

        for (int frame = 0; frame <= 5; frame++)
        {
            Time.realtimeSinceStartup = frame * 2;
            spline.gameObject.SendMessage("Update");
            Console.WriteLine($"frame {frame}: t = {follow.position:F2}, target at {target.transform.position}");
        }
    }
}
