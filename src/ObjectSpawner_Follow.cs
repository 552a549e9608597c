/*
 * Spline-driven components: a follower that places a target at a 0..1 position along the spline, a
 * timeline clip that drives that position, an object spawner, and helpers that rebuild a circle
 * spline, edge collider points, line renderer points or a physics pull from the spline. Each does
 * its work in an UpdateExtension override, and the timeline behaviour calls the follower's
 * override directly. The spawner first gathers SpawnPoint values, either along the edge or inside
 * the shape by Poisson-disc sampling or a grid. It then destroys its earlier instances and
 * instantiates one prefab per point. Random state is reseeded from the seed field plus a per-point
 * number, so rebuilding with unchanged inputs repeats the layout.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;

namespace SplineArtist {

    /// <summary> Will allow the object to follow the spline linearly </summary>
    [ExecuteInEditMode]
    public class SplineObjectFollow : SplineExtension {

        #region Fields

        public enum WrapMode {
            Hold,
            Loop,
            PingPong
        }

        /// <summary>
        /// target is the transform that gets moved; lookAt, when set and different from target,
        /// decides which way it faces.
        /// </summary>
        public Transform target, lookAt;

        [Range(0f, 1f)]
        public float position;

        /// <summary>
        /// Fraction of the spline covered per second of real time; at 0 or below, position is left
        /// to the inspector or the timeline clip.
        /// </summary>
        public float speed = 0.1f;

        public WrapMode wrapMode = WrapMode.Loop;
        public bool reverse, usePointCache;

        [Header("Alignment")]
        public bool faceSplineDirection;

        /// <summary>
        /// x shifts sideways along the sampled point's right vector, and y shifts along its up
        /// vector.
        /// </summary>
        public Vector2 offset;

        #endregion

        #region Private Fields

        private Spline.Point point = default;

        #endregion

        #region Properties

        /// <summary>
        /// Real time since startup, so the motion ignores Time.timeScale.
        /// </summary>
        private float TimeValue => Time.realtimeSinceStartup;

        #endregion

        #region InternalVariables

        /// <summary>
        /// Last wrapped time value; Hold leaves it unchanged, so position is recomputed each frame
        /// from whatever it last held.
        /// </summary>
        private float t;

        #endregion

        #region UnityEvents

        public override void OnEnable() {
            base.OnEnable();
        }

        public override void OnDisable() {
            base.OnDisable();
        }

        #endregion

        #region Updates

        public override void UpdateExtension() {
           ApplyTransform();
        }

        /// <summary>
        /// Works out position, samples the spline there, shifts the point by offset, then moves and
        /// turns the target. In play mode with positive speed the clock overwrites position, so a
        /// value written by the timeline clip only holds when speed is 0 or outside play mode.
        /// </summary>
        public void ApplyTransform() {
            if (!spline || !target) return;

            if (speed > 0 && Application.isPlaying) {
                switch (wrapMode) {
                    case WrapMode.Loop:
                        // Example: at 12 s with speed 0.1 this gives 1.2 % 1 = 0.2, and it
                        // restarts at 0 every 10 s.
                        t = (TimeValue * speed) % 1f;
                        break;
                    case WrapMode.PingPong:
                        // The same 1.2 bounces back to 0.8; one full there-and-back takes 2 /
                        // speed seconds.
                        t = Mathf.PingPong(TimeValue * speed, 1f);
                        break;
                }

                // Reverse mirrors t into position, so 0.2 becomes 0.8; it applies after wrapping,
                // so PingPong still bounces.
                position = reverse ? 1 - t : t;
            }

            point = SplineFunctions.GetPoint(spline, position, false, usePointCache, false);
            // The side shift uses only the x and z parts of right, and the height shift only up.y,
            // so the side shift never has a vertical component.
            point.position.x += offset.x * point.right.x;
            point.position.z += offset.x * point.right.z;
            point.position.y += offset.y * point.up.y;

            target.position = point.position;

            if (faceSplineDirection)
                target.forward = point.forward;

            // Faces lookAt, and overrides faceSplineDirection when both are set.
            if (lookAt && lookAt != target.transform) {
                target.forward = (lookAt.position - target.position).normalized;
            }
        }
        #endregion

    }

}

namespace SplineArtist {

    /// <summary>
    /// Timeline clip asset; each playable it creates gets its own copy of the clip's range and
    /// curve, plus the resolved follower.
    /// </summary>
    [System.Serializable]
    public class SplineFollowPlayable : PlayableAsset {

        #region Fields

        public ExposedReference<SplineObjectFollow> target;

        [Space, Range(0f, 1f)]
        public float start;

        [Range(0f, 1f)]
        public float end = 1f;

        public AnimationCurve curve = AnimationCurve.Linear(0, 0, 1, 1);

        #endregion

        #region Methods

        public override Playable CreatePlayable(PlayableGraph graph, GameObject go) {
            var playable = ScriptPlayable<SplineFollowPlayableBehaviour>.Create(graph);
            var behaviour = playable.GetBehaviour();

            // Exposed references point at scene objects, so they resolve through the graph's
            // resolver; PrepareFrame checks the result for null before using it.
            behaviour.target = target.Resolve(graph.GetResolver());
            behaviour.start = start;
            behaviour.end = end;
            behaviour.curve = curve;

            return playable;
        }

        #endregion

    }

}

namespace SplineArtist {

    public class SplineFollowPlayableBehaviour : PlayableBehaviour {

        #region Fields
        public SplineObjectFollow target;
        public float start = 0f;
        public float end = 1f;
        public AnimationCurve curve = AnimationCurve.Linear(0, 0, 1, 1);
        #endregion

        #region Methods
        public override void PrepareFrame(Playable playable, FrameData info) {

            // Normalized clip progress in 0..1, eased by the curve, then remapped into the
            // start..end range; with start above end the object runs backwards.
            var value = (float) playable.GetTime() / (float) playable.GetDuration();
            // Example: 2 s into a 4 s clip gives 0.5; with the linear curve, start 0.2 and end 0.6
            // give 0.4.
            value = Mathf.Lerp(start, end, curve.Evaluate(value));

            if (target) {
                // Sets position and applies it at once, rather than waiting for the follower's own
                // update.
                target.position = value;
                target.UpdateExtension();
            }

        }
        #endregion

    }

}

namespace SplineArtist {
    /// <summary>
    /// Rebuilds every spawned object from scratch on each update; the random choices are reseeded
    /// per point, so repeating a rebuild with the same spline, scene and settings gives the same
    /// layout.
    /// </summary>
    [ExecuteInEditMode]
    public class ObjectSpawner : ObjectSpawnerBase {

        #region Fields

        /// <summary>
        /// Cap on spawn points per rebuild; Edge mode stops adding at this count, while both volume
        /// modes also raise spacing by 1 for the next rebuild.
        /// </summary>
        public const int MAX_OBJECTS = 750;

        public DistributionType distributionMethod;
        public VolumeDistributionType volumeDistribution = VolumeDistributionType.Uniform;

        [Range(0.1f, 100f)]
        public float spacing = 1f;

        [Range(0.1f, 5f)]
        public float baseScale = 1f;

        public Vector3 baseRotation;

        public Vector2 offset;

        [Attributes.MinMaxSlider(0, 1)]
        public Vector2 startEnd = new Vector2(0f, 1f);

        [Attributes.MinMaxSlider(0, 2f)]
        public Vector2 randomScale = new Vector2(1f, 1f);

        public Vector3 randomRotation;

        public Vector2 randomOffset;

        public bool splineForward, splineUp, snapToCollider, alignToCollider;

        [Attributes.MinMaxSlider(0, 90f)]
        public Vector2 slopeLimit = new Vector2(0, 45f);

        public LayerMask colliderLayerMask = ~0;

        [Range(-1, 1)]
        public float heightOffset;

        [Header("Debug")]
        public bool visualizeSpawnpoints;

        public int cellCount;

        #endregion

        #region Private Fields

        /// <summary>
        /// Serialized so that instances created in edit mode are still tracked, and destroyed,
        /// after the scene reloads.
        /// </summary>
        [SerializeField, HideInInspector]
        private List<GameObject> instances = new List<GameObject>();

        /// <summary>
        /// Cells from the last Grid rebuild; the list is cleared at the start of each one.
        /// </summary>
        private List<Cell> cells = new List<Cell>();

        #endregion

        #region Constructors

        public ObjectSpawner() => disableOnValidate = true;

        #endregion

        #region Update

        /// <summary>
        /// Destroys every tracked instance, fills spawnPoints with the chosen method and
        /// instantiates from them; DestroyImmediate removes objects at once, also in edit mode.
        /// </summary>
        public override void UpdateExtension() {
            if (!spline) return;

            //Clear instances
            for (int i = 0; i < instances.Count; i++) {
                if (instances[i])
                    DestroyImmediate(instances[i]);
            }
            instances.Clear();
            objectCount = 0;

            if (distributionMethod == DistributionType.Edge) {
                DistributeOnLine();
            }

            if (distributionMethod == DistributionType.Volume) {
                //Get spawnpoints
                DistributeInShape();
            }

            // Provisional count; SpawnObjects resets it and counts only the instances actually
            // created.
            objectCount = spawnPoints.Count;
            SpawnObjects(spawnPoints);
        }

        private void DistributeOnLine() {
            spawnPoints.Clear();
            // Four samples per unit of length, kept within 1..100: a 10-unit spline gives 40, so i
            // runs 0..40 for 41 samples.
            int amount = Mathf.FloorToInt(4f * spline.length);
            amount = Mathf.Clamp(amount, 1, 100);

            var lastPoint = new Spline.Point();
            for (int i = 0; i <= amount; i++) {
                // Clamping into startEnd collapses samples before or after that range onto its
                // ends.
                float t = Mathf.Clamp((float) i / amount, startEnd.x, startEnd.y);
                var p = SplineFunctions.GetPoint(spline, t, true);

                //Calculate offset
                InitializeSeed(spawnPoints.Count);
                float mul = Random.value;
                // Side vector built from the sample's forward and up; the offset uses only its x
                // and z, and only the y of up.
                Vector3 right = Vector3.Cross(-p.forward, p.up).normalized;

                Vector3 off = Vector3.zero;
                off.x = (offset.x + randomOffset.x * mul) * right.x;
                off.z = (offset.x + randomOffset.x * mul) * right.z;
                off.y = (offset.y + randomOffset.y * mul) * p.up.y;
                p.position += off;

                //If distance is too small, continue
                if (i > 0) {
                    // Distance is measured to the last accepted point, not the last sample: with
                    // samples about 0.25 apart and spacing 1, roughly every fourth sample is kept.
                    if (Vector3.Distance(lastPoint.position, p.position) < spacing)
                        continue;
                }

                lastPoint = p;

                //Create base spawn point at current sample
                if (spawnPoints.Count < MAX_OBJECTS) {
                    
                    SpawnPoint sp = new SpawnPoint {
                        isValid = true,
                        pos = p.position,
                        scale = Vector3.one * baseScale,
                    };

                    //Apply scale
                    float scaleFactor = Random.Range(randomScale.x, randomScale.y);
                    sp.scale *= scaleFactor;
                    sp.scaleFactor = scaleFactor;

                    //Apply rotations
                    ApplyRotation(ref sp, baseRotation.x, baseRotation.y, baseRotation.z);

                    //Snap to ground
                    if (snapToCollider) {
                        // Snapping comes before the random and spline rotations here, so the
                        // ground-up rotation set by alignToCollider is then added to, or replaced
                        // by, those.
                        SnapToCollider(ref sp, slopeLimit, heightOffset, alignToCollider, colliderLayerMask);
                    }

                    //Apply random rotations
                    AddRotation(ref sp, Random.Range(0f, randomRotation.x), Random.Range(0f, randomRotation.y), Random.Range(0f, randomRotation.z));

                    //Align to spline
                    if (splineForward && !splineUp) {
                        // SetForward, SetUp and SetForwardUp replace rot outright, discarding the
                        // base, random and collider rotations.
                        SetForward(ref sp, p.forward);
                    }

                    if (splineUp && !splineForward) {
                        SetUp(ref sp, p.up);
                    }

                    if (splineUp && splineForward) {
                        SetForwardUp(ref sp, p.forward, p.up);
                    }

                    // Points that fail the collider slope test are dropped; a missed raycast keeps
                    // the point at its unsnapped position.
                    if (sp.isValid) {
                        spawnPoints.Add(sp);
                    }
                }
            }
        }

        /// <summary>
        /// Fills spawnPoints inside the shape: Uniform uses Poisson-disc sampling over the spline
        /// bounds, and Grid uses square cells whose four tested points all lie inside the spline.
        /// </summary>
        private void DistributeInShape() {
            spawnPoints.Clear();

            if (volumeDistribution == VolumeDistributionType.Uniform) {
                // Seeding before sampling makes the disc layout repeat for the same seed.
                InitializeSeed(seed);
                var candidates = PoissonDisc.GetSpawnpoints(spline, spacing);

                foreach (var candidate in candidates) {
                    // Each candidate seeds from its truncated coordinate sum, e.g. (1.2, 0, 3.7)
                    // gives 4, so its scale and rotation follow its position, and candidates with
                    // equal sums share random values.
                    InitializeSeed((int)(candidate.x + candidate.y + candidate.z));

                    SpawnPoint sp = new SpawnPoint {
                        isValid = true,
                        pos = candidate,
                        scale = Vector3.one * baseScale,
                    };

                    //Apply scale
                    float scaleFactor = Random.Range(randomScale.x, randomScale.y);
                    sp.scale *= scaleFactor;
                    sp.scaleFactor = scaleFactor;

                    //Apply rotations
                    ApplyRotation(ref sp, baseRotation.x, baseRotation.y, baseRotation.z);

                    //Apply random rotations
                    AddRotation(ref sp, Random.Range(0f, randomRotation.x), Random.Range(0f, randomRotation.y), Random.Range(0f, randomRotation.z));

                    //Snap to ground
                    if (snapToCollider) {
                        // Here snapping follows the rotations, so alignToCollider's SetUp replaces
                        // the base and random rotation entirely.
                        SnapToCollider(ref sp, slopeLimit, heightOffset, alignToCollider, colliderLayerMask);
                    }

                    //Just a quick check to not spawn too many objects
                    //If over 750 objects will be spawned, increase spacing by one unit and try again
                    if (sp.isValid) {
                        spawnPoints.Add(sp);
                    }

                    // Reaching the cap keeps the points found so far for this rebuild and widens
                    // spacing for the next one.
                    if (spawnPoints.Count >= MAX_OBJECTS) {
                        Debug.LogError("Over " + MAX_OBJECTS.ToString() + " objects would be spawned, spacing was forced to increase by 1 unit...");
                        spacing += 1;
                        return;
                    }
                }

            }

            if (volumeDistribution == VolumeDistributionType.Grid) {
                // Counts round up: a bounds 10 wide with spacing 3 gives 4 columns, the last
                // reaching past the bounds.
                int amountX = Mathf.CeilToInt(spline.bounds.size.x / spacing);
                int amountZ = Mathf.CeilToInt(spline.bounds.size.z / spacing);

                cells.Clear();

                for (int x = 0; x < amountX; x++) {
                    for (int z = 0; z < amountZ; z++) {
                        // This local offset hides the offset field; it sits on the bounds' lower x
                        // and z edges plus whole spacings, at the bounds' centre height.
                        Vector3 offset = new Vector3((spline.bounds.min.x + x * spacing), spline.bounds.center.y, (spline.bounds.min.z + z * spacing));

                        //Create a check in each corner of a Cell, because the pivot of the creation method is needed to be in the bottom left corner
                        bool validForCreation = true;
                        // The four tests lie half a spacing around that point, and each runs only
                        // if the previous one passed, so a single point outside rejects the cell.
                        if (validForCreation)
                            validForCreation = SplineFunctions.IsInside(spline, offset + new Vector3(+spacing * .5f, 0, spacing * .5f));
                        if (validForCreation)
                            validForCreation = SplineFunctions.IsInside(spline, offset + new Vector3(-spacing * .5f, 0, spacing * .5f));
                        if (validForCreation)
                            validForCreation = SplineFunctions.IsInside(spline, offset + new Vector3(+spacing * .5f, 0, -spacing * .5f));
                        if (validForCreation)
                            validForCreation = SplineFunctions.IsInside(spline, offset + new Vector3(-spacing * .5f, 0, -spacing * .5f));


                        if (validForCreation) {
                            // Cell.New snaps the position to grid centres: with spacing 2, x 3.2
                            // becomes floor(1.6) * 2 + 1 = 3.
                            Cell c = Cell.New(offset, spacing);
                            cells.Add(c);
                            InitializeSeed(spawnPoints.Count);

                            if (spawnPoints.Count < MAX_OBJECTS) {
                                // Seeding from the truncated coordinates ties each cell's jitter,
                                // scale and rotation to its place.
                                InitializeSeed((int)(offset.x + offset.z));


                                SpawnPoint sp = new SpawnPoint {
                                    isValid = true,
                                };

                                //Calculate offset
                                Vector3 randomDir = new Vector3(Random.Range(-1f, 1f), 0, Random.Range(-1f, 1f));

                                Vector3 off = Vector3.zero;
                                // Each axis multiplies two values in -1..1, so the jitter stays
                                // within plus or minus randomOffset and clusters near the centre;
                                // randomOffset.y drives the z axis here.
                                off.x = randomOffset.x * (Random.value * 2 - 1) * randomDir.x;
                                off.z = randomOffset.y * (Random.value * 2 - 1) * randomDir.z;

                                //Apply offset
                                Vector3 pos = c.bounds.center + off;

                                sp.pos = pos;

                                //Apply scale
                                sp.scale = Vector3.one * baseScale;

                                float scaleFactor = Random.Range(randomScale.x, randomScale.y);
                                sp.scale *= scaleFactor;
                                sp.scaleFactor = scaleFactor;

                                //Apply rotations
                                ApplyRotation(ref sp, baseRotation.x, baseRotation.y, baseRotation.z);

                                //Apply random rotations
                                AddRotation(ref sp, Random.Range(0f, randomRotation.x), Random.Range(0f, randomRotation.y), Random.Range(0f, randomRotation.z));

                                //Snap to ground
                                if (snapToCollider) {
                                    SnapToCollider(ref sp, slopeLimit, heightOffset, alignToCollider, colliderLayerMask);
                                }

                                //Just a quick check to not spawn too many objects
                                //If over 750 objects will be spawned, increase spacing by one unit and try again
                                if (sp.isValid) {
                                    spawnPoints.Add(sp);
                                }
                            } else {
                                // Reached once the cap is already met; the points gathered so far
                                // are kept, and spacing grows by 1 for the next rebuild.
                                Debug.LogError("Over " + MAX_OBJECTS.ToString() + " objects would be spawned, spacing was forced to increase by 1 unit...");
                                spacing += 1;
                                return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Instantiates a chosen prefab under this transform for each spawn point, setting world
        /// position, Euler rotation and local scale.
        /// </summary>
        private void SpawnObjects(List<SpawnPoint> spawnPoints) {

            objectCount = 0;
            int i = 0;
            foreach (var spawnpoint in spawnPoints) {
                // Seeding by index makes the prefab choice repeatable; skipped points still
                // advance i, so later choices don't shift.
                InitializeSeed(i);
                var prefab = GetRandomPrefab();
                if (prefab == null) { i++;continue; }
                var instance = SpawnObject(prefab, transform);
                instance.transform.position = spawnpoint.pos;
                instance.transform.eulerAngles = spawnpoint.rot;
                instance.transform.localScale = spawnpoint.scale;

                instances.Add(instance);
                objectCount++;
                i++;
            }
        }
        #endregion

        #region UnityEvents

        /// <summary>
        /// Draws each spawn point as a wire sphere of half the spacing while the object is selected
        /// and visualizeSpawnpoints is on.
        /// </summary>
        private void OnDrawGizmosSelected() {
            if (!spline) return;

            if (!visualizeSpawnpoints)
                return;

            if (spawnPoints != null)
                foreach (var spawnPoint in spawnPoints) {
                    Gizmos.DrawWireSphere(spawnPoint.pos, spacing * 0.5f);
                }
        }

        #endregion

    }
}

namespace SplineArtist {

    /// <summary>
    /// Shared spawn logic: probability-weighted prefab picking, seeding, and static helpers that
    /// edit a SpawnPoint in place through ref.
    /// </summary>
    public abstract class ObjectSpawnerBase : SplineExtension {

        #region PrivateFields

        /// <summary>
        /// Static, so every spawner shares it through SnapToCollider; it holds only the latest
        /// raycast result.
        /// </summary>
        private static RaycastHit hit;

        #endregion

        #region Fields

        public List<SpawnPoint> spawnPoints = new List<SpawnPoint>();

        public List<ProbablePrefab> sourcePrefabs = new List<ProbablePrefab>();

        public enum DistributionType {
            Edge, Volume
        }

        public enum VolumeDistributionType {
            Grid, Uniform
        }

        [System.Serializable]
        public class ProbablePrefab {
            public GameObject prefab;

            /// <summary>
            /// Chance in percent that this entry is accepted when drawn; 100 is always accepted.
            /// </summary>
            [Range(0, 100)]
            public float probability = 100f;
        }

        [System.Serializable]
        internal sealed class Cell {
            public Bounds bounds;

            /// <summary>
            /// Returns the first cell whose bounds contain wPos, or null if none does.
            /// </summary>
            public Cell Get(List<Cell> cells, Vector3 wPos) {
                foreach (var c in cells) {
                    if (IsInside(c, wPos))
                        return c;
                }
                return null;
            }

            public static Cell New(Vector3 wPos, float size) {
                Cell c = new Cell();
                c.bounds.size = Vector3.one * size;
                c.bounds.center = SnapToGrid(wPos, size);
                return c;
            }

            private static Vector3 SnapToGrid(Vector3 pos, float cellSize) {
                float x = SnapToGrid(pos.x, cellSize);
                float y = SnapToGrid(pos.y, cellSize);
                float z = SnapToGrid(pos.z, cellSize);

                return new Vector3(x, y, z);
            }

            /// <summary>
            /// Rounds down to a multiple of cellSize and adds half a cell, giving the centre of the
            /// cell that holds pos; negatives round down too, so -0.5 with size 2 maps to -1.
            /// </summary>
            private static float SnapToGrid(float pos, float cellSize) {
                float offset = cellSize * 0.5f;
                return Mathf.FloorToInt(pos / cellSize) * cellSize + offset;
            }

            public static bool IsInside(Cell cell, Vector3 wPos) {
                return cell.bounds.Contains(wPos);
            }
        }

        /// <summary>
        /// pos is the world position, rot Euler angles in degrees and scale the final local scale;
        /// up is set to the hit normal by snapping, and isValid false drops the point.
        /// </summary>
        public struct SpawnPoint {
            public Vector3 pos, rot, scale, up;
            public float scaleFactor;
            public bool isValid;
        }

        public int objectCount;
        /// <summary>
        /// Added to every per-point seed, so changing it reshuffles all random choices.
        /// </summary>
        public int seed = 0;

        #endregion

        #region InternalVariables

        /// <summary>
        /// Counts rejected draws within one GetRandomPrefab call; it is reset at each call.
        /// </summary>
        private int recursionCounter;

        #endregion

        #region CodeBehind

        [ContextMenu("Randomize seed")]
        public void RandomizeSeed() {
            // Picks an integer 0..9998 from the current Random state, which the last
            // InitializeSeed call determined.
            seed = Random.Range(0, 9999);
        }

        public void InitializeSeed(int start) {
            Random.InitState(start + seed);
        }

        public GameObject GetRandomPrefab() {
            recursionCounter = 0;
            return PickPrefabRecursive();
        }

        /// <summary>
        /// Draws a random entry and tests it against its probability; after four failed tests it
        /// returns null. Trace: the counter goes 0, 1, 2, 3 through the rejections, and the call
        /// made with counter 4 gives up.
        /// </summary>
        private GameObject PickPrefabRecursive() {
            if (sourcePrefabs.Count == 0) {
                return null;
            }

            var pp = sourcePrefabs[Random.Range(0, sourcePrefabs.Count)];

            if (recursionCounter >= 4) {
                return null;
            }

            // Random.value never exceeds 1, so probability 100 always passes; a single 50% entry
            // fails four times in a row about 6.25% of the time.
            if (Random.value * 100f <= pp.probability) {
                return pp.prefab;
            } else {
                recursionCounter += 1;
                return PickPrefabRecursive();
            }
        }

        public GameObject SpawnObject(GameObject source, Transform parent) {
            return Instantiate(source, parent);
        }

        /// <summary>
        /// Casts down from 50 units above the point over 100 units, so only surfaces within 50
        /// units above or below are found; on a miss the point is left unchanged.
        /// </summary>
        public static void SnapToCollider(ref SpawnPoint p, Vector2 slopeLimit, float heightOffset, bool align, int layerMask) {
            if (Physics.Raycast(p.pos + Vector3.up * 50, -Vector3.up, out hit, 100f, layerMask)) {
                // A hit exactly at the world origin is treated like a miss.
                if (hit.point != Vector3.zero) {
                    p.isValid = true;
                    p.pos = hit.point;
                    p.up = hit.normal;

                    if (!align) {
                        // Without alignment, the height offset, scaled by the point's scale
                        // factor, goes straight up: 0.5 at factor 2 lifts the point 1 unit.
                        p.pos += Vector3.up * (heightOffset * p.scaleFactor);
                    }

                    //Check if it hit a valid slope-angle
                    float angle = Vector3.Angle(hit.normal, Vector3.up) + 0.001f;
                    if (!(angle >= (slopeLimit.x + 0.001f) && angle <= (slopeLimit.y)))
                        p.isValid = false;

                    if (align) {
                        // With alignment the offset follows the surface normal, and rot is
                        // replaced by the rotation that turns up onto the normal.
                        p.pos += hit.normal * (heightOffset * p.scaleFactor);
                        SetUp(ref p, hit.normal);
                    }
                }
            }
        }

        public static void ApplyRotation(ref SpawnPoint p, float x, float y, float z) {
            p.rot = new Vector3(x, y, z);
        }

        /// <summary>
        /// Adds per-axis Euler degrees to the current rot.
        /// </summary>
        public static void AddRotation(ref SpawnPoint p, float x, float y, float z) {
            p.rot = new Vector3(p.rot.x + x, p.rot.y + y, p.rot.z + z);
        }

        /// <summary>
        /// LookRotation fixes both the facing and the roll around it.
        /// </summary>
        public static void SetForwardUp(ref SpawnPoint p, Vector3 forward, Vector3 up) {
            p.rot = Quaternion.LookRotation(forward, up).eulerAngles;
        }

        /// <summary>
        /// Turns world forward onto forward by the shortest arc, so the roll around that direction
        /// is not controlled.
        /// </summary>
        public static void SetForward(ref SpawnPoint p, Vector3 forward) {
            p.rot = Quaternion.FromToRotation(Vector3.forward, forward).eulerAngles;
        }

        public static void SetUp(ref SpawnPoint p, Vector3 up) {
            p.rot = Quaternion.FromToRotation(Vector3.up, up).eulerAngles;
        }
        #endregion

        #region Nested Types

        /// <summary>
        /// Poisson-disc sampling in the bounds' XZ rectangle: accepted points lie at least radius
        /// apart, each new one placed 1 to 2 radii from an active sample. All state is static and
        /// reset per call, so calls must not overlap.
        /// </summary>
        public sealed class PoissonDisc {
            #region Private Fields
            private const int MAX_ATTEMPTS = 30;
            private const int dimensions = 2;

            /// <summary>
            /// Holds 1-based indices into points; 0 marks an empty cell.
            /// </summary>
            private static int[,] grid;
            private static float cellSize;

            private static float radius;

            private static Bounds bounds;
            private static List<Vector2> samples = new List<Vector2>();
            private static List<Vector2> points = new List<Vector2>();

            private static List<Vector3> spawnPoints = new List<Vector3>();
            #endregion

            #region Methods

            public static List<Vector3> GetSpawnpoints(Spline spline, float radius) {
                PoissonDisc.radius = radius;

                bounds = spline.bounds;

                // With the cell diagonal equal to radius, a cell holds at most one point; radius 2
                // gives cells about 1.414 wide.
                cellSize = radius / Mathf.Sqrt(dimensions);
                int w = Mathf.CeilToInt(bounds.size.x / cellSize);
                int l = Mathf.CeilToInt(bounds.size.z / cellSize);
                grid = new int[w, l];

                samples.Clear();
                points.Clear();

                spawnPoints = new List<Vector3>();

                // Sample coordinates are local to the bounds, 0..size on x and z; CreateSpawnPoint
                // shifts them into world space.
                var firstPoint = new Vector2(Random.value * bounds.size.x, Random.value * bounds.size.z);
                samples.Add(firstPoint);

                // A sample stays active until 30 tries around it all fail, and is then removed;
                // the loop ends when none remain.
                while (samples.Count > 0) {
                    int randomSampleIndex = Random.Range(0, samples.Count);
                    Vector2 randomSample = samples[randomSampleIndex];
                    bool candidateAccepted = false;

                    for (int i = 0; i < MAX_ATTEMPTS; i++) {

                        Vector2 candidate = RandomPointOnAnnulus(randomSample);
                        if (IsValid(candidate)) {

                            var candidate3D = CreateSpawnPoint(spline, candidate);
                            // Points outside the spline shape are not spawned, but they still
                            // enter the grid and the active list, so sampling spreads across the
                            // whole rectangle.
                            if (SplineFunctions.IsInside(spline, candidate3D))
                                spawnPoints.Add(candidate3D);

                            points.Add(candidate);
                            samples.Add(candidate);

                            var candidateCoords = GridCoordinates(candidate);

                            // Stores the count after adding, which is index + 1, so 0 can mean
                            // empty.
                            grid[candidateCoords.x, candidateCoords.y] = points.Count;

                            candidateAccepted = true;
                            break;
                        }
                    }

                    if (!candidateAccepted) {
                        samples.RemoveAt(randomSampleIndex);
                    }
                }

                return spawnPoints;
            }

            private static Vector2Int GridCoordinates(Vector2 pos) {
                int i = (int)(pos.x / cellSize);
                int j = (int)(pos.y / cellSize);

                return new Vector2Int(i, j);
            }

            private static bool IsValid(Vector2 sample) {
                bool valid = InsideBounds(sample);

                if (valid) {
                    var coordinates = GridCoordinates(sample);

                    // Two cells on either side span about 1.41 radii, enough to cover any point
                    // within radius.
                    int startX = Mathf.Max(coordinates.x - 2, 0);
                    int endX = Mathf.Min(coordinates.x + 2, grid.GetLength(0) - 1);

                    int startY = Mathf.Max(coordinates.y - 2, 0);
                    int endY = Mathf.Min(coordinates.y + 2, grid.GetLength(1) - 1);

                    for (int y = startY; y <= endY; y++) {
                        for (int x = startX; x <= endX; x++) {
                            int pointIndex = grid[x, y] - 1;
                            if (pointIndex != -1) {
                                if (InsideRadius(sample, points[pointIndex])) {
                                    return false;
                                }
                            }
                        }
                    }
                }

                return valid;
            }

            /// <summary>
            /// Upper edges are exclusive, which keeps GridCoordinates inside the array.
            /// </summary>
            private static bool InsideBounds(Vector2 pos) => pos.x >= 0 && pos.x < bounds.size.x && pos.y >= 0 && pos.y < bounds.size.z;

            private static bool InsideRadius(Vector2 center, Vector2 position) => (center - position).sqrMagnitude < radius * radius;

            private static Vector2 RandomPointOnAnnulus(Vector2 center) {
                float angle = 2 * Mathf.PI * Random.value;
                var direction = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));

                // A distance between radius and twice radius keeps the minimum gap while packing
                // neighbours close.
                float offsetRadius = Random.Range(radius, 2f * radius);
                return center + direction * offsetRadius;
            }

            /// <summary>
            /// Adds the bounds' lower x and z corner and uses the spline object's height, so all
            /// points lie flat at that height.
            /// </summary>
            private static Vector3 CreateSpawnPoint(Spline spline, Vector2 position) =>
                new Vector3(position.x + bounds.center.x - bounds.extents.x, spline.transform.position.y, position.y + bounds.center.z - bounds.extents.z);
            #endregion
        }

        #endregion

    }

}

namespace SplineArtist {

    /// <summary>
    /// Replaces the spline's nodes with points on a circular arc, then refreshes them.
    /// </summary>
    public class SplineCircle : SplineExtension {

        #region Fields

        [Range(0, 360f)]
        public float startAngle = 0;

        [Space, Range(2, 32)]
        public int points = 16;

        [Range(1, 50f)]
        public float radius = 5f;

        [Range(15f, 360f)]
        public float endAngle = 360f;

        [Range(0, 30f)]
        public float elevation = 0;

        #endregion

        #region Update

        public override void UpdateExtension() {
            Apply();
        }

        public void Apply() {
            if (!spline)
                return;

            spline.nodes.Clear();

            float currentAngle = startAngle;
            // The range is split into equal steps and the end angle itself is not placed: 0..360
            // with 16 points gives 22.5° steps ending at 337.5°, so the first node is not doubled.
            float angleOffset = (endAngle - startAngle);

            for (int i = 0; i < points; i++) {
                float mul = i / (float)points;

                Node point = new Node();

                // Half of radius is used, so radius 5 places nodes 2.5 from the centre; angle 0
                // lies on local +Z and grows toward +X, and height climbs to (points - 1) / points
                // of half the elevation.
                Vector3 circlePos = new Vector3(Mathf.Sin(Mathf.Deg2Rad * currentAngle) * (radius * .5f), (mul * (elevation * .5f)), Mathf.Cos(Mathf.Deg2Rad * currentAngle) * (radius * .5f));
                // Positions are built in the spline's local space and stored in world space.
                point.position = spline.transform.TransformPoint(circlePos);

                currentAngle += angleOffset / points;
                spline.nodes.Add(point);
            }

            NodeFunctions.RefreshNodes(spline);
        }
        #endregion

    }

}

namespace SplineArtist {

    /// <summary>
    /// Copies the spline's XY outline into a 2D edge collider, either by even sampling or from each
    /// node's cached points.
    /// </summary>
    public class SplineEdgeCollider : SplineExtension {

        #region Fields

        public EdgeCollider2D edgeCollider;

        [Range(0.5f, 10f)]
        public float pointDistance = 1.5f;

        [Tooltip("Simply copy the spline's point cache")]
        public bool matchPoints = false;

        #endregion

        #region Private Fields

        private Vector2[] points;

        #endregion

        #region Update

        /// <summary>
        /// Falls back to an EdgeCollider2D on the same object when none is assigned.
        /// </summary>
        public override void OnValidate() {
            base.OnValidate();
            if (!edgeCollider)
                edgeCollider = GetComponent<EdgeCollider2D>();

        }

        public override void UpdateExtension() {
            base.UpdateExtension();

            if (!spline || !edgeCollider)
                return;

            if (!matchPoints) {
                // Example: length 10 with pointDistance 1.5 gives 7 points at t = 0, 1/6 … 1;
                // there are never fewer than 2, so both ends appear.
                int amount = Mathf.CeilToInt(spline.length / pointDistance);
                amount = Mathf.Max(2, amount);

                points = new Vector2[amount];

                for (int i = 0; i < amount; i++) {
                    var sample = SplineFunctions.GetPoint(spline, i / (amount - 1f), spline.equalize);
                    // z is dropped, and the point is turned into the collider's local space, which
                    // EdgeCollider2D.points expects.
                    points[i] = new Vector2(sample.position.x, sample.position.y);
                    points[i] = edgeCollider.transform.InverseTransformPoint(points[i]);
                }

            } else {
                // Each node's cached points, in order; the last node of an open spline has none.
                var cached = new List<Vector2>();
                foreach (var node in spline.nodes) {
                    if (node.points == null)
                        continue;
                    foreach (var p in node.points)
                        cached.Add(edgeCollider.transform.InverseTransformPoint(new Vector2(p.position.x, p.position.y)));
                }
                points = cached.ToArray();
            }

            edgeCollider.points = points;

        }
        #endregion

    }

}

namespace SplineArtist {

    /// <summary>
    /// On each update, pushes every listed rigidbody toward a nearby spline point, or away from it
    /// when invert is set.
    /// </summary>
    public class SplineGravityPull : SplineExtension {

        #region Fields

        public Rigidbody[] rigidbodies;

        public float pullForce = 1f;

        public float radius = 10f;

        public bool invert = false;

        #endregion

        #region Private Fields

        private Spline.Point p;

        #endregion

        #region Update

        public override void UpdateExtension() {
            base.UpdateExtension();
            ApplyForce();
        }

        private void ApplyForce() {
            if (rigidbodies == null)
                return;
            foreach (var rb in rigidbodies) {

                p = SplineFunctions.GetNearestPoint(spline, rb.transform.position, radius, true);

                // The direction is unit length, so the force is pullForce whatever the distance; a
                // body exactly on the point gets none.
                Vector3 dir = (p.position - rb.transform.position).normalized;

                if (invert)
                    dir = (rb.transform.position - p.position).normalized;

                rb.AddForce(dir * pullForce);
            }
        }
        #endregion

    }

}

namespace SplineArtist {

    /// <summary>
    /// Rebuilds a LineRenderer's positions from evenly spaced spline samples on each update.
    /// </summary>
    [ExecuteInEditMode]
    public class SplineLineRenderer : SplineExtension {

        #region Fields

        public LineRenderer lineRenderer;

        [Range(0.5f, 10f)]
        public float pointDistance = 1.5f;

        #endregion

        #region Values

        private Vector3[] positions;

        #endregion

        #region Update

        public override void UpdateExtension() {
            base.UpdateExtension();

            if (!lineRenderer || !spline)
                return;

            // Same count rule as the edge collider: ceil(length / pointDistance), and at least 2.
            int amount = Mathf.CeilToInt(spline.length / pointDistance);
            amount = Mathf.Max(2, amount);
            lineRenderer.positionCount = amount;

            // Set our drawline corner positions
            for (int i = 0; i < amount; i++) {
                // i / (amount - 1) reaches exactly 1 at the last index, so both ends are drawn.
                var sample = SplineFunctions.GetPoint(spline, i / (amount - 1f), spline.equalize);
                lineRenderer.SetPosition(i, sample.position);
            }

            // Whether the line closes follows the spline's loop flag.
            lineRenderer.loop = spline.loop;

        }
        #endregion

    }

}
