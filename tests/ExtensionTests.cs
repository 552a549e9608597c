/*
 * Checks when spline extensions join or leave a spline's extension list, when they redraw, and
 * what a spline rebuild raises. Each test builds new GameObjects and a spline through the Scene
 * helpers. It fires engine callbacks by name with SendMessage. It then asserts on the spline's
 * Extensions list, a LineRenderer's positionCount, or call counters.
 */
using System;
using System.Linq;
using SplineArtist;
using UnityEngine;
using Xunit;
using Flags = SplineArtist.SplineExtension.UpdateFlags;

public class ExtensionTests
{
    /// <summary>
    /// A two-node straight line along +x, from the origin to x = 10.
    /// </summary>
    static Spline Line() => Scene.Spline(false, Node.BezierType.Smooth, new Vector3(0, 0, 0), new Vector3(10, 0, 0));

    [Fact]
    public void ExtensionRegistersOnceAndLeavesWhenDisabled()
    {
        // Three routes to joining the list: toggling enabled, validating twice, and a direct
        // UpdateExtension call. The repeated calls check that the spline keeps one entry per
        // extension.
        var spline = Line();
        var byEnable = new GameObject().AddComponent<SplineExtension>();
        byEnable.spline = spline;
        byEnable.enabled = false;
        byEnable.enabled = true;
        var byValidate = new GameObject().AddComponent<SplineExtension>();
        byValidate.spline = spline;
        byValidate.gameObject.SendMessage("OnValidate");
        byValidate.gameObject.SendMessage("OnValidate");
        var byUpdate = new GameObject().AddComponent<SplineExtension>();
        byUpdate.spline = spline;
        byUpdate.UpdateExtension();

        // Assert.Equal compares in order, so extensions are expected in the order they first
        // joined.
        Assert.Equal(new[] { byEnable, byValidate, byUpdate }, spline.Extensions);
        // Disabling one extension removes only it, and the other two keep their order.
        byValidate.enabled = false;
        Assert.Equal(new[] { byEnable, byUpdate }, spline.Extensions);
    }

    [Theory]
    [InlineData(Flags.OnSplineRebuild)]
    [InlineData(Flags.EveryFrame)]
    [InlineData(Flags.OnInspectorChange)]
    [InlineData(Flags.OnAwake)]
    public void ExtensionUpdatesOnlyUnderItsFlag(Flags flag)
    {
        var spline = Line();
        var line = new GameObject().AddComponent<LineRenderer>();
        var extension = new GameObject().AddComponent<SplineLineRenderer>();
        extension.spline = spline;
        extension.lineRenderer = line;
        // The flag's value is used as a bit index, so the mask holds only that one bit. Exactly
        // one of the four triggers below should then redraw.
        extension.updateFlags = (Flags)(1 << (int)flag);
        spline.AddExtension(extension);
        // Each trigger is paired with the action that simulates it: a rebuild, a frame Update on
        // the spline, or a validation or Awake on the extension.
        var events = new (Flags, Action)[]
        {
            (Flags.OnSplineRebuild, () => spline.Rebuild()),
            (Flags.EveryFrame, () => spline.gameObject.SendMessage("Update")),
            (Flags.OnInspectorChange, () => extension.gameObject.SendMessage("OnValidate")),
            (Flags.OnAwake, () => extension.gameObject.SendMessage("Awake")),
        };

        foreach (var (trigger, send) in events)
        {
            // Clearing the renderer first means any positions found afterwards can only come from
            // this trigger.
            line.positionCount = 0;
            send();
            // The line must be drawn exactly when the trigger matches the flag. A match that
            // doesn't draw fails, and so does a mismatch that draws.
            Assert.True((trigger == flag) == (line.positionCount > 0), $"{trigger} with {flag}");
        }

        // With disableOnValidate set, validation is expected to draw nothing in every theory case,
        // including OnInspectorChange.
        extension.disableOnValidate = true;
        line.positionCount = 0;
        extension.gameObject.SendMessage("OnValidate");
        Assert.Equal(0, line.positionCount);
    }

    [Fact]
    public void RebuildRaisesTheSplineEvents()
    {
        var spline = Line();
        int staticCalls = 0, listenerCalls = 0;
        // OnSplineModifiedEvent is static and shared by every spline. The handler is removed in
        // finally so that later tests don't count into it.
        Spline.SplineRebuilt handler = () => staticCalls++;
        // The instance event passes the spline's GameObject as its sender.
        spline.modifiedEvent.AddListener(sender => { Assert.Same(spline.gameObject, sender); listenerCalls++; });
        Spline.OnSplineModifiedEvent += handler;
        try
        {
            spline.Rebuild();
            spline.Rebuild();
        }
        finally { Spline.OnSplineModifiedEvent -= handler; }

        // Two rebuilds, so each channel should fire exactly once per rebuild.
        Assert.Equal((2, 2), (staticCalls, listenerCalls));
    }

    [Fact]
    public void NodeDataKeepsOneEntryPerNode()
    {
        var spline = Scene.Square(10);
        var data = new GameObject().AddComponent<SplineNodeData>();
        data.spline = spline;

        // Validating twice must not duplicate entries: the metadata is expected to hold one entry
        // per node of the four-node square, in node order.
        data.gameObject.SendMessage("OnValidate");
        data.gameObject.SendMessage("OnValidate");

        Assert.Equal(spline.nodes, data.metadata.Select(m => m.node));
    }
}
