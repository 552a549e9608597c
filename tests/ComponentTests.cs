/*
 * Builds each spline extension on plain host objects, wires its spline and target by hand, calls
 * UpdateExtension directly and checks what it wrote: circle nodes, collider points, line
 * positions, body velocities and mask nodes. The Spline, Square and Near helpers come in through
 * the static Scene import, and each expected value is traced from the test's own data.
 */
using System.Linq;
using AwesomeTechnologies;
using SplineArtist;
using UnityEngine;
using Xunit;
using static Scene;

public class ComponentTests
{
    static Spline Arch() => Spline(false, Node.BezierType.Smooth, new Vector3(0, 0, 0), new Vector3(10, 5, 0), new Vector3(20, 0, 0));

    [Fact]
    public void CircleLaysNodesOnAnArc()
    {
        var spline = new GameObject().AddComponent<Spline>();
        spline.transform.position = new Vector3(1, 2, 3);
        var circle = spline.gameObject.AddComponent<SplineCircle>();
        circle.spline = spline;
        circle.points = 8;
        circle.radius = 10;
        circle.elevation = 4;
        circle.startAngle = 90;
        circle.endAngle = 270;

        circle.UpdateExtension();

        Assert.Equal(8, spline.nodes.Count);
        for (int i = 0; i < 8; i++)
        {
            // The expected angles step by 180 / 8 = 22.5 degrees from 90, so the last of the 8
            // nodes sits at 247.5 and none lands on endAngle 270.
            float angle = (90 + i * 180 / 8f) * Mathf.Deg2Rad;
            Near(new Vector3(1 + Mathf.Sin(angle) * 5, 2 + i / 8f * 2, 3 + Mathf.Cos(angle) * 5), spline.nodes[i].position);
        }
        Assert.Same(spline.nodes[0], spline.nodes[1].prevNode);
        Assert.True(spline.length > 0);
    }

    [Fact]
    public void EdgeColliderTakesSamplesOrThePointCache()
    {
        var spline = Arch();
        var owner = new GameObject();
        owner.transform.position = new Vector3(1, 1, 0);
        var collider = owner.AddComponent<EdgeCollider2D>();
        var edge = owner.AddComponent<SplineEdgeCollider>();
        edge.spline = spline;
        owner.SendMessage("OnValidate");

        edge.UpdateExtension();
        Assert.Equal(Mathf.CeilToInt(spline.length / 1.5f), collider.points.Length);
        // Points are local to the owner at (1, 1, 0): the first node at (0, 0, 0) maps to (-1, -1)
        // and the last node at (20, 0, 0) maps to (19, -1).
        Near(new Vector3(-1, -1), collider.points.First());
        Near(new Vector3(19, -1), collider.points.Last());

        edge.matchPoints = true;
        edge.UpdateExtension();
        // With matchPoints the collider takes every node's cached points in node order, skipping
        // nodes whose cache is null, each shifted by the same owner offset.
        var cache = spline.nodes.Where(n => n.points != null).SelectMany(n => n.points).ToArray();
        Assert.Equal(cache.Length, collider.points.Length);
        for (int i = 0; i < cache.Length; i++)
            Near(new Vector3(cache[i].position.x - 1, cache[i].position.y - 1), collider.points[i]);
    }

    [Fact]
    public void LineRendererFollowsTheSplineAndItsLoop()
    {
        var spline = Square(10, Node.BezierType.Smooth);
        var line = new GameObject().AddComponent<LineRenderer>();
        var extension = line.gameObject.AddComponent<SplineLineRenderer>();
        extension.spline = spline;
        extension.lineRenderer = line;

        extension.UpdateExtension();

        Assert.Equal(Mathf.CeilToInt(spline.length / 1.5f), line.positionCount);
        Assert.True(line.loop);
        Near(spline.GetPoint(0).position, line.GetPosition(0));
        // The middle sample is checked only to within 1.5, about one sample spacing, since the
        // sample count need not split the spline evenly.
        Near(spline.GetPoint(0.5f).position, line.GetPosition(line.positionCount / 2), 1.5f);
    }

    [Fact]
    public void GravityPullPushesBodiesTowardOrAwayFromTheSpline()
    {
        var spline = Spline(false, Node.BezierType.Smooth, new Vector3(0, 0, 0), new Vector3(20, 0, 0));
        var body = new GameObject().AddComponent<Rigidbody>();
        body.transform.position = new Vector3(10, 0, 3);
        var pull = new GameObject().AddComponent<SplineGravityPull>();
        pull.spline = spline;
        pull.rigidbodies = new[] { body };
        pull.pullForce = 5;

        pull.UpdateExtension();
        // The body sits 3 units off the line at x = 10, so the pull points along -z; a speed near
        // 0.1 matches a force near 5 through the stub's AddForce, 5 / 1 * 0.02.
        Near(new Vector3(0, 0, -0.1f), body.velocity, 0.03f);

        body.velocity = Vector3.zero;
        pull.invert = true;
        pull.UpdateExtension();
        Near(new Vector3(0, 0, 0.1f), body.velocity, 0.03f);
    }

    [Fact]
    public void VegetationMaskGetsPointsAlongTheWholeSpline()
    {
        var spline = Arch();
        var mask = new GameObject().AddComponent<VegetationMask>();
        var extension = mask.gameObject.AddComponent<SplineVegetationMask>();
        extension.spline = spline;
        extension.mask = mask;

        extension.UpdateExtension();
        // The second run checks that the mask is rebuilt rather than appended to: the node count
        // must still equal one pass of ceil(length / 2).
        extension.UpdateExtension();

        Assert.Equal(Mathf.CeilToInt(spline.length / 2), mask.Nodes.Count);
        Near(new Vector3(0, 0, 0), mask.Nodes.First());
        Near(new Vector3(20, 0, 0), mask.Nodes.Last());
        Assert.All(mask.Nodes.Zip(mask.Nodes.Skip(1)), pair => Assert.InRange(Vector3.Distance(pair.First, pair.Second), 1, 2.5f));
    }
}
