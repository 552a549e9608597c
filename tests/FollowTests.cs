/*
 * Tests SplineObjectFollow, which places a target transform on a spline, and SplineFollowPlayable,
 * which drives it from a PlayableGraph. Follower gives each component a fresh target. Tests set
 * position, offset, wrap and facing options, call UpdateExtension or evaluate the graph, and
 * compare the target with spline.GetPoint at the expected parameter. The play-mode test changes
 * the shared Application.isPlaying and clock statics and restores play mode in finally.
 */
using SplineArtist;
using UnityEngine;
using UnityEngine.Playables;
using Xunit;
using static Scene;

public class FollowTests
{
    static SplineObjectFollow Follower(Spline spline)
    {
        var follow = new GameObject().AddComponent<SplineObjectFollow>();
        follow.spline = spline;
        follow.target = new GameObject().transform;
        return follow;
    }

    /// <summary>
    /// Straight from x = 0 to 10, then bending toward +z, so the direction and right vector change
    /// along the curve.
    /// </summary>
    static Spline Curve() => Spline(false, Node.BezierType.Smooth, new Vector3(0, 0, 0), new Vector3(10, 0, 0), new Vector3(20, 0, 10));

    [Fact]
    public void FollowerStandsAtItsPositionWithOffsetAndDirection()
    {
        var spline = Curve();
        var follow = Follower(spline);
        follow.position = 0.4f;
        follow.offset = new Vector2(1, 2);
        follow.faceSplineDirection = true;

        follow.UpdateExtension();

        var point = spline.GetPoint(0.4f, false);
        // The offset's x goes along the point's right vector and its y straight up in world y. So
        // (1, 2) means one unit to the right plus two up.
        Near(point.position + point.right + new Vector3(0, 2, 0), follow.target.position);
        Near(point.forward, follow.target.forward);

        // With the point cache on, the target should match the cached sample (third GetPoint
        // argument true) rather than the exact curve.
        follow.usePointCache = true;
        follow.offset = new Vector2(0, 0);
        follow.UpdateExtension();
        Near(spline.GetPoint(0.4f, false, true).position, follow.target.position);
    }

    [Theory]
    [InlineData(SplineObjectFollow.WrapMode.Loop, false, 0.2f)]
    [InlineData(SplineObjectFollow.WrapMode.PingPong, false, 0.8f)]
    [InlineData(SplineObjectFollow.WrapMode.Loop, true, 0.8f)]
    public void FollowerRunsByTheClockInPlayMode(SplineObjectFollow.WrapMode mode, bool reverse, float expected)
    {
        var spline = Curve();
        var follow = Follower(spline);
        follow.wrapMode = mode;
        follow.reverse = reverse;
        // In play mode the position comes from the clock. At 12 seconds, the theory data gives 0.2
        // for Loop, 0.8 for PingPong, and 0.8 = 1 - 0.2 for reversed Loop.
        Application.isPlaying = true;
        Time.realtimeSinceStartup = 12;
        try
        {
            follow.UpdateExtension();
            Assert.Equal(expected, follow.position, 3);
            Near(spline.GetPoint(expected, false).position, follow.target.position, 0.01f);

            // Under Hold, advancing the clock by whole seconds must leave the position where it
            // was.
            follow.wrapMode = SplineObjectFollow.WrapMode.Hold;
            for (int frame = 1; frame <= 3; frame++)
            {
                Time.realtimeSinceStartup = 12 + frame;
                follow.UpdateExtension();
                Assert.Equal(expected, follow.position, 3);
            }
        }
        finally { Application.isPlaying = false; }
    }

    [Fact]
    public void FollowerFacesLookAt()
    {
        var follow = Follower(Spline(false, Node.BezierType.Smooth, new Vector3(0, 0, 0), new Vector3(10, 0, 0)));
        follow.position = 0.5f;
        follow.faceSplineDirection = true;
        // The look-at point (5, 0, 10) lies straight along +z from the midpoint (5, 0, 0). It
        // overrides the spline's +x direction, so the target should face +z.
        follow.lookAt = new GameObject().transform;
        follow.lookAt.position = new Vector3(5, 0, 10);

        follow.UpdateExtension();

        Near(Vector3.forward, follow.target.forward, 0.01f);
    }

    [Fact]
    public void ClipMovesTheFollowerAlongItsEasedProgress()
    {
        var spline = Curve();
        var follow = Follower(spline);
        // The clip maps eased progress from 0..1 onto the span from 0.2 to 0.8.
        var clip = new SplineFollowPlayable { start = 0.2f, end = 0.8f, curve = AnimationCurve.EaseInOut(0, 0, 1, 1) };
        clip.target.defaultValue = follow;
        var graph = PlayableGraph.Create();
        var playable = clip.CreatePlayable(graph, follow.gameObject);
        // Time 1 of a duration of 4 gives a raw progress of 1/4.
        playable.SetDuration(4);
        playable.SetTime(1);

        graph.Evaluate();

        // A quarter of the way through, eased: 3(1/4)^2 - 2(1/4)^3 = 0.15625.
        float expected = 0.2f + 0.6f * 0.15625f;
        // 0.2 + 0.6 * 0.15625 = 0.29375, checked to four decimal places.
        Assert.Equal(expected, follow.position, 4);
        Near(spline.GetPoint(expected, false).position, follow.target.position);
    }
}
