/*
 * Tests ObjectSpawner placement. Edge spaces objects along the curve; Volume scatters or grids
 * them inside a closed spline. Objects can also be dropped onto colliders, and prefabs are picked
 * by odds with placement reproducible by seed. The Spawner helper sets up one prefab named Tree,
 * and placed objects are read back as children of the spawner's transform. Repeated
 * UpdateExtension calls are expected to replace the earlier set rather than add to it, since the
 * child count stays the same after a second update.
 */
using System;
using System.Linq;
using SplineArtist;
using UnityEngine;
using Xunit;
using static Scene;

public class SpawnerTests
{
    /// <summary>
    /// Defaults to Edge distribution with one prefab at its default probability.
    /// </summary>
    static ObjectSpawner Spawner(Spline spline, float spacing, ObjectSpawner.DistributionType method = ObjectSpawner.DistributionType.Edge)
    {
        var spawner = new GameObject().AddComponent<ObjectSpawner>();
        spawner.spline = spline;
        spawner.spacing = spacing;
        spawner.distributionMethod = method;
        spawner.sourcePrefabs.Add(new ObjectSpawnerBase.ProbablePrefab { prefab = new GameObject { name = "Tree" } });
        return spawner;
    }

    /// <summary>
    /// Children in index order, so positions can be compared in sequence.
    /// </summary>
    static Transform[] Placed(ObjectSpawner spawner) =>
        Enumerable.Range(0, spawner.transform.childCount).Select(spawner.transform.GetChild).ToArray();

    /// <summary>
    /// A 20-unit straight line along +x.
    /// </summary>
    static Spline Line() => Spline(false, Node.BezierType.Smooth, new Vector3(0, 0, 0), new Vector3(20, 0, 0));

    [Fact]
    public void EdgePlacesObjectsAlongTheSplineAtSpacing()
    {
        var spawner = Spawner(Line(), 4);
        // Starting at 0.25 of 20 gives x = 5. Steps of 4 then give 5, 9, 13 and 17; the next step,
        // 21, lies past the end, so four objects are placed.
        spawner.startEnd = new Vector2(0.25f, 1);
        // An offset y of 1 lifts every object to y = 1 on this flat line.
        spawner.offset = new Vector2(0, 1);
        spawner.baseScale = 2;
        // Scale should be baseScale 2 times a random factor from 1 to 1.5, giving 2 to 3. Yaw
        // should fall from 0 to 30. The Distinct check proves the scale actually varies.
        spawner.randomScale = new Vector2(1, 1.5f);
        spawner.randomRotation = new Vector3(0, 30, 0);

        spawner.UpdateExtension();
        var placed = Placed(spawner);

        Assert.Equal(new[] { 5f, 9, 13, 17 }, placed.Select(p => MathF.Round(p.position.x)));
        Assert.Equal(4, spawner.objectCount);
        Assert.All(placed, p => Assert.Equal(1, p.position.y, 3));
        Assert.All(placed, p => Assert.InRange(p.localScale.x, 2, 3));
        Assert.All(placed, p => Assert.InRange(p.eulerAngles.y, 0, 30.01f));
        Assert.True(placed.Select(p => p.localScale.x).Distinct().Count() > 1);

        // splineForward aligns each object with the tangent (+x). Still finding four children
        // shows the previous set was replaced.
        spawner.splineForward = true;
        spawner.UpdateExtension();
        placed = Placed(spawner);
        Assert.Equal(4, placed.Length);
        Assert.All(placed, p => Near(Vector3.right, p.forward, 0.01f));

        // Adding splineUp must keep forward along the line.
        spawner.splineUp = true;
        spawner.UpdateExtension();
        Assert.All(Placed(spawner), p => Near(Vector3.right, p.forward, 0.01f));
    }

    [Fact]
    public void UniformPlacesPoissonPointsInsideAndStopsAtTheCap()
    {
        var square = Square(10);
        // Volume with its default mode. The spacing of 1.5 is checked below as a minimum distance
        // between any two placed points.
        var spawner = Spawner(square, 1.5f, ObjectSpawner.DistributionType.Volume);

        spawner.UpdateExtension();
        var positions = Placed(spawner).Select(p => p.position).ToArray();

        Assert.True(positions.Length > 20, $"{positions.Length} placed");
        Assert.All(positions, p => Assert.True(square.IsInside(p)));
        Assert.All(positions, p => Assert.True(positions.Where(q => q != p).All(q => Vector3.Distance(p, q) >= 1.5f)));
        // Each sample tries fresh offsets, so no step between two points repeats.
        var steps = positions.SelectMany(p => positions.Where(q => q != p).Select(q => (MathF.Round(q.x - p.x, 2), MathF.Round(q.z - p.z, 2))));
        // Each ordered pair contributes one offset. A regular lattice would repeat the same
        // rounded offset across many pairs, so allowing at most two per offset rules that out.
        Assert.True(steps.GroupBy(d => d).Max(g => g.Count()) <= 2);

        // A 100 by 100 square at spacing 1 is expected to exceed the cap. The spawner should log
        // that spacing was forced, stop at MAX_OBJECTS, and leave spacing at 2.
        var crowded = Spawner(Square(100), 1, ObjectSpawner.DistributionType.Volume);
        Assert.Contains("spacing was forced", ErrorsOf(() => crowded.UpdateExtension()));
        Assert.Equal(ObjectSpawner.MAX_OBJECTS, crowded.objectCount);
        Assert.Equal(2, crowded.spacing);
    }

    [Fact]
    public void GridPlacesOneObjectPerCellInside()
    {
        var square = Square(10);
        var spawner = Spawner(square, 2, ObjectSpawner.DistributionType.Volume);
        // Grid mode at spacing 2 is expected to give 16 objects. Each has a distinct x, z cell and
        // lies inside the square.
        spawner.volumeDistribution = ObjectSpawner.VolumeDistributionType.Grid;

        spawner.UpdateExtension();
        var placed = Placed(spawner);

        Assert.Equal(16, placed.Length);
        Assert.Equal(16, placed.Select(p => (p.position.x, p.position.z)).Distinct().Count());
        Assert.All(placed, p => Assert.True(square.IsInside(p.position)));
    }

    [Fact]
    public void SnapDropsPointsOntoTheColliderAndLeavesOutSteepOnes()
    {
        // The ground box spans y = -4 to -2 on layer 3. The roof spans y = 4 to 6 on layer 4 and
        // sits above the line.
        var ground = new GameObject { layer = 3 };
        var groundBox = ground.AddComponent<BoxCollider>();
        groundBox.center = new Vector3(10, -3, 0);
        groundBox.size = new Vector3(40, 2, 10);
        var roof = new GameObject { layer = 4 };
        var roofBox = roof.AddComponent<BoxCollider>();
        roofBox.center = new Vector3(10, 5, 0);
        roofBox.size = new Vector3(40, 2, 10);
        var spawner = Spawner(Line(), 4);
        spawner.snapToCollider = true;
        // The mask selects only layer 3, so the roof is ignored and points land on the ground's
        // top at -2. Adding heightOffset 0.5 gives -1.5.
        spawner.colliderLayerMask = 1 << 3;
        spawner.heightOffset = 0.5f;

        try
        {
            spawner.UpdateExtension();
            Assert.Equal(5, spawner.objectCount);
            Assert.All(Placed(spawner), p => Assert.Equal(-1.5f, p.position.y, 3));

            // With a slope limit set, every point on this flat top is expected to be left out.
            spawner.slopeLimit = new Vector2(10, 45);
            spawner.UpdateExtension();
            Assert.Equal(0, spawner.objectCount);
        }
        finally
        {
            // Colliders remain in the shared physics scene, so they are destroyed to keep them out
            // of other tests' raycasts.
            UnityEngine.Object.DestroyImmediate(ground);
            UnityEngine.Object.DestroyImmediate(roof);
        }
    }

    [Fact]
    public void PrefabsArePickedByOddsAndPlacementBySeed()
    {
        var spawner = Spawner(Square(10), 1.5f, ObjectSpawner.DistributionType.Volume);
        // Rock has probability 0, so every placed object is expected to be a Tree clone.
        spawner.sourcePrefabs.Add(new ObjectSpawnerBase.ProbablePrefab { prefab = new GameObject { name = "Rock" }, probability = 0 });
        // A fixed seed must reproduce the same positions on a second update.
        spawner.seed = 5;

        spawner.UpdateExtension();
        var first = Placed(spawner).Select(p => p.position).ToArray();
        Assert.All(Placed(spawner), p => Assert.Equal("Tree(Clone)", p.name));
        spawner.UpdateExtension();
        Assert.Equal(first, Placed(spawner).Select(p => p.position));

        // RandomizeSeed must change the seed and, with it, the layout.
        spawner.RandomizeSeed();
        spawner.UpdateExtension();
        Assert.NotEqual(5, spawner.seed);
        Assert.NotEqual(first, Placed(spawner).Select(p => p.position));

        // Once Tree is removed, only the zero-odds Rock is left, and no prefab is expected to be
        // picked.
        spawner.sourcePrefabs.RemoveAt(0);
        Assert.Null(spawner.GetRandomPrefab());
    }
}
