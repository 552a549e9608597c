/*
 * Tests Spline itself. This covers measuring on rebuild, moving the pivot, and inserting, deleting
 * and reordering nodes. It also covers handle types, lookups by t, reversing, sampling from the
 * cache and the curve, nearest-point queries in world and screen space, and inside tests. Most
 * splines come from Scene.Spline, which places nodes at world positions and rebuilds once; tests
 * that change node types or handles call Rebuild again before sampling. The parameter t runs from
 * 0 to 1 over the whole spline. The second GetPosition argument switches to equalized sampling, as
 * EqualizedPointsAreEvenlySpaced shows.
 */
using System;
using System.Linq;
using SplineArtist;
using UnityEngine;
using Xunit;
using static Scene;

public class SplineTests
{
    static readonly Node.BezierType Smooth = Node.BezierType.Smooth;

    [Fact]
    public void NewSplineIsMeasuredByItsFirstRebuild()
    {
        // New is expected to give two nodes 10 apart along z, at t 0 and 1. Only the first node
        // holds sample points, because the last node of an open spline starts no segment.
        var spline = SplineFunctions.New();

        Assert.Equal(10, spline.length, 2);
        Assert.Equal(new[] { 0f, 1f }, spline.nodes.Select(n => n.t));
        Near(new Vector3(0, 0, 10), spline.bounds.size, 0.01f);
        Assert.NotEmpty(spline.nodes[0].points);
        Assert.Null(spline.nodes[1].points);

        // After InsertNodeAtEnd the length should already be current, so a further Rebuild leaves
        // it unchanged.
        spline.InsertNodeAtEnd(new Vector3(10, 0, 10), Quaternion.identity);
        float lengthAfterOneRebuild = spline.length;
        spline.Rebuild();
        Assert.Equal(spline.length, lengthAfterOneRebuild, 3);
    }

    [Fact]
    public void CenterPivotMovesTheTransformButNotTheNodes()
    {
        // The nodes are at -10 and 20, so the centre is 5. The nodes keep their world positions,
        // and node 0's local position becomes -10 - 5 = -15.
        var spline = Spline(false, Smooth, new Vector3(-10, 0, 0), new Vector3(20, 0, 0));

        spline.CenterPivot();

        Near(new Vector3(5, 0, 0), spline.transform.position);
        Near(new Vector3(-10, 0, 0), spline.nodes[0].position);
        Near(new Vector3(-15, 0, 0), spline.nodes[0].localPosition);
    }

    [Fact]
    public void InsertsKeepTheNodesInOrder()
    {
        var spline = Spline(false, Smooth, new Vector3(0, 0, 0), new Vector3(10, 0, 0));
        Node first = spline.nodes[0], last = spline.nodes[1];
        // The first node faces +x. Inserting after it is expected at the midpoint 5, and inserting
        // before it at -2.
        first.rotation = Quaternion.LookRotation(Vector3.right);

        Near(new Vector3(5, 0, 0), spline.InsertNodeAfter(first).position);
        Near(new Vector3(-2, 0, 0), spline.InsertNodeBefore(first).position);
        spline.InsertNodeBefore(last, new Vector3(7, 0, 0));
        spline.InsertNodeAfter(last, new Vector3(12, 0, 0));
        spline.InsertNodeAtEnd(new Vector3(15, 0, 0), Quaternion.identity);
        spline.InsertNodeBeforeStart(new Vector3(-5, 0, 0), Quaternion.identity);
        // A second insert before the first node is expected somewhere between -2 and 0. Its
        // position isn't fixed, so it and the node inserted at t are left out of the rounded list.
        var before = spline.InsertNodeBefore(first);
        // The position is read before inserting, because the insert reshapes the spline. The new
        // node must sit on the old curve at t = 0.9.
        var expected = spline.GetPoint(0.9f, true, false, false).position;
        var at = spline.InsertNodeAt(0.9f);

        Assert.Equal(new[] { -5f, -2, 0, 5, 7, 10, 12, 15 }, spline.nodes.Where(n => n != before && n != at).Select(n => MathF.Round(n.position.x)));
        Assert.InRange(before.position.x, -2f, 0f);
        Near(expected, at.position);
        // After all the inserts, indices must run from 0 to n-1 and the list must stay sorted by
        // x.
        Assert.Equal(Enumerable.Range(0, spline.nodes.Count), spline.nodes.Select(n => n.index));
        Assert.Equal(spline.nodes.OrderBy(n => n.position.x), spline.nodes);

        var middle = spline.GetPosition(0.5f, false);
        // A disable and enable cycle must relink prev and next, with null at both ends of this
        // open spline, and leave the curve unchanged.
        spline.enabled = false;
        spline.enabled = true;
        for (int i = 0; i < spline.nodes.Count; i++)
        {
            Assert.Same(i > 0 ? spline.nodes[i - 1] : null, spline.nodes[i].prevNode);
            Assert.Same(i < spline.lastNodeIdx ? spline.nodes[i + 1] : null, spline.nodes[i].nextNode);
        }
        Near(middle, spline.GetPosition(0.5f, false));
    }

    [Fact]
    public void DeleteRefusesTheFirstNode()
    {
        var spline = Spline(false, Smooth, new Vector3(0, 0, 0), new Vector3(5, 0, 0), new Vector3(10, 0, 0));
        var nodes = spline.nodes.ToList();

        // Deleting the first node is refused with an error mentioning "first", and the list is
        // left as it was.
        Assert.Contains("first", ErrorsOf(() => spline.DeleteNode(spline.nodes[0])));
        Assert.Equal(nodes, spline.nodes);

        // Removing the middle node leaves a straight line from 0 to 10, so the length is 10.
        spline.DeleteNode(spline.nodes[1]);
        Assert.Equal(new[] { nodes[0], nodes[2] }, spline.nodes);
        Assert.Equal(10, spline.length, 2);

        spline.DeleteAllNodes();
        Assert.Empty(spline.nodes);
    }

    [Fact]
    public void SetNodeAsFirstRotatesTheOrderAndStartsAtZero()
    {
        var spline = Spline(false, Smooth, new Vector3(0, 0, 0), new Vector3(10, 0, 0), new Vector3(10, 0, 10), new Vector3(0, 0, 10));
        var nodes = spline.nodes.ToList();

        // Starting at node 2 rotates the order to 2, 3, 0, 1 and keeps the spline open. The new
        // first node gets dist and t of 0, and node 1, now last, gets t = 1.
        spline.SetNodeAsFirst(nodes[2]);

        Assert.Equal(new[] { nodes[2], nodes[3], nodes[0], nodes[1] }, spline.nodes);
        Assert.False(spline.loop);
        Assert.Equal(0, nodes[2].dist);
        Assert.Equal(0, nodes[2].t);
        Assert.Equal(1, nodes[1].t, 4);
    }

    [Fact]
    public void MovingNodesUpdatesHandlesCachesAndHeights()
    {
        var spline = Spline(false, Smooth, new Vector3(0, 1, 0), new Vector3(10, 2, 0), new Vector3(20, 3, 5));
        var free = spline.nodes[1];
        free.type = Node.BezierType.Free;
        free.backHandle = new Vector3(1, 0, -2);

        // For a Free node, setting the pose is expected to make the forward handle the negation of
        // the back handle, (-1, 0, 2), keep the back handle, and face +x.
        spline.SetNodePositionRotation(free, new Vector3(10, 2, 4), Quaternion.LookRotation(Vector3.right));
        Near(new Vector3(-1, 0, 2), free.forwardHandle);
        Near(new Vector3(1, 0, -2), free.backHandle);
        Near(Vector3.right, free.forward);

        // Moving the last node and updating its neighbours must refresh the previous node's
        // segment, so its last sample lands on the new position.
        spline.SetNodePosition(spline.nodes[2], new Vector3(30, 3, 4));
        spline.UpdateNodeAndNeighbors(spline.nodes[2]);
        Near(new Vector3(30, 3, 4), free.points.Last().position);

        // FlattenNodes zeroes every node's y; FlattenNodes2D then zeroes every z.
        spline.FlattenNodes();
        Assert.All(spline.nodes, n => Assert.Equal(0, n.position.y));
        spline.FlattenNodes2D();
        Assert.All(spline.nodes, n => Assert.Equal(0, n.position.z));
    }

    [Fact]
    public void LookupsFindTheSegmentAroundT()
    {
        var spline = Spline(true, Smooth, new Vector3(0, 0, 0), new Vector3(10, 0, 0), new Vector3(10, 0, 10));
        var nodes = spline.nodes;

        // Indices outside 0..2 give null.
        Assert.Null(spline.GetNode(-1));
        Assert.Null(spline.GetNode(3));
        Assert.Same(nodes[1], spline.GetNode(1));
        float middleOfSecond = (nodes[1].t + nodes[2].t) / 2;
        // At exactly the midpoint in t between nodes 1 and 2, the later node is expected.
        Assert.Same(nodes[2], spline.GetNearestNode(middleOfSecond));

        spline.GetPreviousAndNextNode(middleOfSecond, out var prev, out var next);
        Assert.Equal((nodes[1], nodes[2]), (prev, next));
        // Past node 2's t on a looped spline, the segment wraps back to node 0.
        spline.GetPreviousAndNextNode((nodes[2].t + 1) / 2, out prev, out next);
        Assert.Equal((nodes[2], nodes[0]), (prev, next));
    }

    [Fact]
    public void ReverseTracesTheSameCurveFromTheOtherEnd()
    {
        var spline = Spline(false, Smooth, new Vector3(0, 0, 0), new Vector3(10, 0, 2), new Vector3(14, 0, 12), new Vector3(25, 3, 10), new Vector3(30, 0, 0));
        spline.nodes[1].type = Node.BezierType.Corner;
        spline.nodes[2].type = Node.BezierType.Free;
        spline.nodes[2].forwardHandle = new Vector3(-2, 0, -3);
        spline.nodes[2].backHandle = new Vector3(4, 1, 1);
        spline.nodes[3].type = Node.BezierType.Transform;
        spline.nodes[3].rotation = Quaternion.LookRotation(new Vector3(1, 0, -1));
        spline.Rebuild();
        // There are 21 samples from 0 to 1 in steps of 0.05. The positions are stored at 1 - t, so
        // after reversing, each t should land on the stored point.
        var samples = Enumerable.Range(0, 21).Select(i => i / 20f).ToArray();
        var before = samples.Select(t => spline.GetPosition(1 - t, false)).ToArray();
        float length = spline.length;

        // Reversing is invoked by name through SendMessage.
        spline.gameObject.SendMessage("ReverseMenu");

        Assert.Equal(length, spline.length, 2);
        for (int i = 0; i < samples.Length; i++)
            Near(before[i], spline.GetPosition(samples[i], false), 0.01f);
    }

    [Fact]
    public void PointsFromCacheAndCurveAgree()
    {
        var spline = Spline(false, Smooth, new Vector3(0, 0, 0), new Vector3(10, 0, 0), new Vector3(20, 0, 10));

        var parametric = spline.GetPoint(0.3f);
        // The cache sample (third argument true) may differ from the exact curve by up to 0.05.
        Near(parametric.position, spline.GetPoint(0.3f, true, true).position, 0.05f);
        Near(parametric.position, spline.GetPosition(0.3f));

        var straight = Spline(false, Smooth, new Vector3(0, 0, 0), new Vector3(10, 0, 0));
        // On a straight +x line, right defaults to (0, 0, -1). With the fourth argument true, it
        // is expected to be +x instead.
        Near(new Vector3(0, 0, -1), straight.GetPoint(0.5f).right);
        Near(Vector3.right, straight.GetPoint(0.5f, true, false, true).right);
    }

    [Fact]
    public void EqualizedPointsAreEvenlySpaced()
    {
        // A straight line whose handles crowd the parameter toward its end: arc length is x.
        var spline = Spline(false, Node.BezierType.Free, new Vector3(0, 0, 0), new Vector3(10, 0, 0));
        // The first node's back handle (9, 0, 0) and the last node's zero forward handle keep the
        // curve on the x axis. A pointDistance of 0.5 sets the sampling step that bounds the
        // equalized error.
        spline.nodes[0].backHandle = new Vector3(9, 0, 0);
        spline.nodes[1].forwardHandle = Vector3.zero;
        spline.pointDistance = 0.5f;
        spline.Rebuild();

        // On this 10-unit line, arc length at t = i/10 is i. The function returns the largest x
        // error over the 11 samples.
        float Error(bool equalized) =>
            Enumerable.Range(0, 11).Max(i => MathF.Abs(spline.GetPosition(i / 10f, equalized).x - i));

        Assert.InRange(Error(true), 0, 0.5f);
        Assert.InRange(Error(false), 2, 10);
    }

    [Fact]
    public void PointCachesSampleTheSpline()
    {
        var spline = Spline(false, Smooth, new Vector3(0, 0, 0), new Vector3(10, 0, 0), new Vector3(10, 0, 10), new Vector3(20, 0, 10));

        var plain = spline.CreatePointCache(0.5f, false);
        // The cache is expected to hold ceil(length / 0.5) points.
        Assert.Equal(Mathf.CeilToInt(spline.length / 0.5f), plain.Length);
        Near(spline.GetPoint(0.5f).position, SplineFunctions.SamplePointCache(plain, 0.5f).position, 0.3f);
        // Cache index t * (n - 1) is interpolated linearly, so 1.5 / (n - 1) lands halfway between
        // entries 1 and 2.
        Near(Vector3.Lerp(plain[1].position, plain[2].position, 0.5f), SplineFunctions.SamplePointCache(plain, 1.5f / (plain.Length - 1)).position);

        var straight = Spline(false, Smooth, new Vector3(0, 0, 0), new Vector3(10, 0, 0));
        // With the second argument true, a straight line needs only its 2 end points.
        Assert.Equal(2, straight.CreatePointCache(0.5f, true).Length);

        var longSpline = Spline(false, Smooth, new Vector3(0, 0, 0), new Vector3(200, 0, 0));
        // On a 200-unit line, a minimum point distance of 2 goes with 200 / 2 = 100 stored
        // samples.
        Assert.Equal(2, longSpline.MinOptimizedPointDistance(), 3);
        Assert.Equal(100, longSpline.nodes[0].points.Length);
    }

    [Fact]
    public void TransformPointMovesAPointIntoLocalSpace()
    {
        var spline = Spline(false, Smooth, new Vector3(10, 0, 0), new Vector3(20, 0, 0));
        spline.transform.position = new Vector3(15, 0, 0);
        spline.transform.rotation = Quaternion.LookRotation(Vector3.right);
        var point = spline.GetPoint(1);

        // TransformPoint rewrites the point in place. The end point is expected 5 units along the
        // transform's local z, and its +x world forward becomes local forward.
        spline.TransformPoint(ref point);

        Near(new Vector3(0, 0, 5), point.position);
        Near(Vector3.forward, point.forward);
    }

    [Fact]
    public void NearestPointAndTimeAreFoundWithinMaxDist()
    {
        var spline = Spline(false, Smooth, new Vector3(0, 0, 0), new Vector3(100, 0, 0));
        var query = new Vector3(50, 0, 40);

        // The query is 40 units from the line. A reach of 50 finds (50, 0, 0) in both modes, but a
        // reach of 30 finds nothing and gives a zero position.
        Near(new Vector3(50, 0, 0), spline.GetNearestPoint(query, 50, true).position, 1);
        Near(new Vector3(50, 0, 0), spline.GetNearestPoint(query, 50, false).position, 1);
        Near(Vector3.zero, spline.GetNearestPoint(query, 30, true).position);
        // The nearest point to x = 75 on a 100-unit line gives t = 0.75.
        Assert.Equal(0.75f, spline.GetTimeAtPosition(new Vector3(75, 0, 40), 50), 2);
    }

    [Fact]
    public void NearestPointOnScreenUsesTheCurrentCamera()
    {
        var spline = Spline(false, Smooth, new Vector3(0, 0, 0), new Vector3(100, 0, 0));
        Camera.current = null;
        // Without a current camera, the call logs an error mentioning the camera.
        Assert.Contains("camera", ErrorsOf(() => spline.GetNearestPoint(new Vector2(400, 300), 10)));

        var camera = new GameObject().AddComponent<Camera>();
        camera.transform.position = new Vector3(50, 0, -60);
        Camera.current = camera;
        // The camera at (50, 0, -60) faces +z toward the line. Projecting (30, 0, 0) to the screen
        // and searching back should return that same point.
        Vector2 screen = camera.WorldToScreenPoint(new Vector3(30, 0, 0));

        Near(new Vector3(30, 0, 0), spline.GetNearestPoint(screen, 20, true).position, 1);
        Near(new Vector3(30, 0, 0), spline.GetNearestPoint(screen, 20, false).position, 1);
        // Camera.current is a shared static, so it is cleared for other tests.
        Camera.current = null;
    }

    [Fact]
    public void IsInsideNeedsAClosedSpline()
    {
        var square = Square(10);

        // The point at y = 3 still counts as inside, so the inside test does not use the point's
        // height.
        Assert.True(square.IsInside(new Vector3(5, 3, 5)));
        Assert.False(square.IsInside(new Vector3(15, 0, 5)));
        // Opening the loop makes every point outside.
        square.loop = false;
        Assert.False(square.IsInside(new Vector3(5, 0, 5)));
    }

    [Fact]
    public void NodeTypesShapeTheCurveThroughANode()
    {
        // These are unit directions into and out of node 1, taken from samples 0.002 in t on
        // either side.
        Vector3 In(Spline s) => (s.nodes[1].position - s.GetPosition(s.nodes[1].t - 0.002f, false)).normalized;
        Vector3 Out(Spline s) => (s.GetPosition(s.nodes[1].t + 0.002f, false) - s.nodes[1].position).normalized;
        Spline Corner(Node.BezierType type) => Spline(false, type, new Vector3(0, 0, 0), new Vector3(10, 0, 0), new Vector3(10, 0, 10));

        var smooth = Corner(Node.BezierType.Smooth);
        // Smooth: the curve leaves in the same direction it arrives. Corner: it arrives along +x
        // and leaves along +z. Free: it leaves along the rotated back handle. Transform: it leaves
        // along the node's (1, 0, 1) facing.
        Near(In(smooth), Out(smooth), 0.05f);

        var corner = Corner(Node.BezierType.Corner);
        Near(Vector3.right, In(corner), 0.05f);
        Near(Vector3.forward, Out(corner), 0.05f);

        var free = Corner(Node.BezierType.Free);
        free.nodes[1].rotation = Quaternion.LookRotation(Vector3.right);
        free.Rebuild();
        Near(free.nodes[1].rotation * free.nodes[1].backHandle.normalized, Out(free), 0.05f);

        var transform = Corner(Node.BezierType.Transform);
        transform.nodes[1].rotation = Quaternion.LookRotation(new Vector3(1, 0, 1));
        transform.Rebuild();
        Near(new Vector3(1, 0, 1).normalized, Out(transform), 0.05f);

        // Transform nodes get the same rotation and handles in both copies. Moving the whole
        // spline by an offset must keep its length and shift every sample by exactly that offset.
        Spline Turned(Vector3 at)
        {
            var turned = Spline(false, Node.BezierType.Transform, at, at + new Vector3(10, 0, 0));
            foreach (var node in turned.nodes)
            {
                node.rotation = Quaternion.LookRotation(new Vector3(1, 0, 1));
                node.forwardHandle = new Vector3(0, 0, 3);
                node.backHandle = new Vector3(0, 0, -3);
            }
            turned.Rebuild();
            return turned;
        }
        var moved = new Vector3(100, 0, 50);
        Spline home = Turned(Vector3.zero), away = Turned(moved);
        Assert.Equal(home.length, away.length, 2);
        Near(home.GetPosition(0.3f, false) + moved, away.GetPosition(0.3f, false), 0.01f);
    }
}
