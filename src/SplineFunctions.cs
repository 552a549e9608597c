using System.Collections.Generic;
using UnityEngine;

namespace SplineArtist
{
    public static class SplineFunctions
    {
        private static Spline.Point m_Point;
        private static Spline.Point[] m_points;

        /// <summary>
        /// Rebuilds internal data such as bounds, length, equalized point positions etc.
        /// </summary>
        public static void Rebuild(this Spline spline)
        {
            // A closed loop needs at least three nodes to enclose anything, so smaller splines are
            // forced open before the nodes are refreshed.
            if (spline.nodes.Count < 3 && spline.loop)
            {
                spline.loop = false;
            }

            // Order matters: nodes are refreshed first so their cached points exist before bounds
            // are measured from them.
            NodeFunctions.RefreshNodes(spline);
            RecalculateBounds(spline);
            spline.OnSplineModified();
        }

        /// <summary>
        /// Recalculates the spline bounds from the cached points of all nodes
        /// </summary>
        internal static void RecalculateBounds(this Spline spline)
        {
            // Bounds start as a zero-size box at the transform position, so an empty spline still
            // reports bounds there and the pivot is always included.
            spline.bounds = new Bounds(spline.transform.position, Vector3.zero);
            foreach (var n in spline.nodes)
            {
                // Nodes whose points are not built yet are skipped instead of failing.
                if (n.points == null)
                {
                    continue;
                }

                foreach (var p in n.points)
                {
                    spline.bounds.Encapsulate(p.position);
                }
            }
        }

        internal static void RecalculateLength(this Spline spline)
        {
            spline.length = 0.0f;
            foreach (Node n in spline.nodes)
            {
                // On a loop every node has a following node, and the last node's segment closes
                // back to the first node.
                if (spline.loop)
                {
                    n.length = GetLengthBetween(n, n.nextNode);
                    spline.length += n.length;
                    n.nextNode.dist = spline.length;
                    if (n.index == spline.lastNodeIdx)
                    {
                        // The first node's distance is reset to zero after the closing segment, so
                        // it stays at the start of the spline.
                        n.nextNode.dist = 0.0f;
                    }
                    continue;
                }

                // On an open spline only the last node has no following node; its segment length
                // is zero.
                if (n != null && n.nextNode != null)
                {
                    n.length = GetLengthBetween(n, n.nextNode);
                    spline.length += n.length;
                    n.nextNode.dist = spline.length;
                }
                else
                {
                    n.length = 0.0f;
                }
            }

            //Equalize: t = distance from start to node / length of spline
            foreach (var n in spline.nodes)
            {
                // With a total length of zero every t becomes NaN (0/0), so callers should not
                // rely on t for degenerate splines.
                n.t = n.dist / spline.length;
            }
        }

        /// <summary>
        /// Minimum distance between points guaranteed to not go below 0.1 for performance reasons.
        /// Scales with the spline length, from 0.75% of the length up to 1% for splines 100 units long or longer
        /// </summary>
        public static float MinOptimizedPointDistance(this Spline spline)
        {
            // Example: at length 50 the lerp factor is 0.5, giving 0.4375; for length 10 the
            // result is 0.0775, which is raised to 0.1.
            return Mathf.Max(0.1f, Mathf.Lerp( 0.0075f * spline.length, 0.010f * spline.length, spline.length/100.0f));
        }

        public static Spline New()
        {
            GameObject go = new GameObject();
            go.name = "New Spline";
            var s = go.AddComponent<Spline>();
            // Centering also rebuilds the spline, so a new spline is ready to use straight away.
            s.CenterPivot();
            return s;
        }

        /// <summary>
        /// Tests if a position on the XZ-plane is inside the polygon
        /// Y coordinate is ignored!
        /// </summary>
        public static bool IsInside(this Spline spline, Vector3 position)
        {
            bool oddNumber = false;
            // Only closed splines with at least three nodes form a polygon to test against.
            if (spline.nodes.Count < 3 || !spline.loop)
            {
                return false;
            }

            // Starting with the very first point as the "previous" one makes the first edge
            // zero-length, and the last point then pairs with the running previous point instead
            // of closing back explicitly.
            Spline.Point first = spline.nodes[0].points[0];

            foreach (var n in spline.nodes)
            {
                foreach (var c in n.points)
                {
                    //The points should be represented from left to right, if not
                    //Swap 'first' and 'c' around
                    Vector3 A, B;
                    if (c.position.x > first.position.x)
                    {
                        A = first.position;
                        B = c.position;
                    }
                    else
                    {
                        A = c.position;
                        B = first.position;
                    }

                    // Even-odd ray test on X and Z: an edge counts when it straddles the X of the
                    // position and the position lies on one side of it; an odd number of crossings
                    // means inside.
                    if ((c.position.x < position.x) == (position.x <= first.position.x)
                        //Some sporadic errors when position is exactly equal to A or B, just ignore it
                        && (position.z - A.z) * (B.x - A.x) < (B.z - A.z) * (position.x - A.x))
                    {
                        oddNumber = !oddNumber;
                    }

                    first = c;
                }
            }

            return oddNumber;
        }

        /// <summary>
        /// Moves the transform to the center of the BezierSpline
        /// while retaining the world-space positions of the bezier handles etc.
        /// </summary>
        public static void CenterPivot(this Spline spline)
        {
            // Bounds are recalculated first so the center reflects the current node points.
            spline.RecalculateBounds();
            Vector3 difference = spline.bounds.center - spline.transform.position;
            spline.transform.position = spline.bounds.center;
            for (int i = 0; i < spline.nodes.Count; i++)
            {
                // Moving local positions by the opposite of the pivot shift keeps the nodes in the
                // same world-space positions.
                spline.nodes[i].localPosition -= difference;
                NodeFunctions.TransformNodeInverse(spline, spline.nodes[i]);
            }

            spline.Rebuild();
        }

        internal static float GetLengthBetween(this Node start, Node end)
        {
            // A node measured against itself has zero length and is not sampled.
            if (start == end)
            {
                return 0.0f;
            }

            //10 samples per unit length, minimum 10, maximum 500
            Vector3 previous = start.position;
            float length = 0.0f;

            // finding distance traveled from start to end
            var samples = Mathf.CeilToInt(10.0f * (start.position - end.position).magnitude);
            samples = Mathf.Clamp(samples, 10, 500);
            // Sample 0 lies at the start node, so the first step adds nothing, and the polyline
            // then approximates the curve length.
            for (int i = 0; i <= samples; i++)
            {
                var t = (float)i / samples;
                var current = GetBeizerPos(start, end, t);
                length += (previous - current).magnitude;
                previous = current;
            }

            return length;
        }

        /// <summary>
        /// Returns the cubic Hermite bezier position for a point 
        /// between two nodes.
        /// t = [0,1] describes the point as a value between start and end nodes.
        /// <para>See Wikipeda for finding the cubic Hermite bezier position between two nodes</para>
        /// </summary>
        public static Vector3 GetBeizerPos(Node start, Node end, float t)
        {
            if (start == null)
            {
                return end.position;
            }

            if (end == null)
            {
                return start.position;
            }

            // Only the forward tangent of the end node and the back tangent of the start node are
            // used.
            GetTangents(end, out Vector3 endForward, out _);
            GetTangents(start, out _, out Vector3 startBack);

            // The control points are tangent offsets added to the node positions, which turns them
            // into absolute positions for the cubic curve.
            return CubicPoint(start.position, startBack + start.position, endForward + end.position, end.position, t);
        }

        private static Vector3 CubicPoint(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            float u = 1.0f - t;
            // Cubic Bernstein form: the weights always add up to 1, so t = 0 gives p0 and t = 1
            // gives p3.
            return u * u * u * p0 + 3 * u * u * t * p1 + 3 * u * t * t * p2 + t * t * t * p3;
        }
        
        /// <summary>
        /// Calculates the backwards and forwards tangents for all nodes. This depends on
        /// the node type the current forward and back positions.
        /// </summary>
        public static void GetTangents(Node node, out Vector3 forward, out Vector3 back)
        {
            if (node == null)
            {
                back = Vector3.zero;
                forward = Vector3.zero;
                Debug.LogError("GetTangents was called for a null node");
                return;
            }

            forward = node.forwardHandle;
            back = node.backHandle;
            
            if (node.type == Node.BezierType.Smooth)
            {
                float factor = 0.33f;
                // Smooth end nodes with only one neighbour point both handles along that neighbour;
                // the 0.999 factor keeps the opposite handle slightly shorter.
                if (node.nextNode == null && node.prevNode != null)
                {
                    forward = (node.prevNode.position - node.position) * factor;
                    back = -forward * 0.999f;
                }
                if (node.prevNode == null && node.nextNode != null)
                {
                    back = (node.nextNode.position - node.position) * factor;
                    forward = -back * 0.999f;
                }
                if (node.prevNode != null && node.nextNode != null)
                {
                    // Interior Smooth nodes blend the two neighbour directions halfway, which
                    // smooths the curve through the node.
                    back = Vector3.Slerp(-(node.prevNode.position - node.position) * factor, (node.nextNode.position - node.position) * factor, 0.5f);
                    forward = Vector3.Slerp((node.prevNode.position - node.position) * factor, -(node.nextNode.position - node.position) * factor, 0.5f);
                }
            }

            if (node.type == Node.BezierType.Free)
            {
                forward = node.rotation * node.forwardHandle;
                back = node.rotation * node.backHandle;
            }

            if (node.type == Node.BezierType.Transform)
            {
                if (node.prevNode != null)
                {
                    // Transform nodes keep the handle lengths but align the handles with the
                    // node's forward axis, scaled by the node's Z scale.
                    float forwardLength = forward.magnitude * node.scale.z;
                    forward = -node.forward * forwardLength;
                }
                if (node.nextNode != null)
                {
                    float backLength = back.magnitude * node.scale.z;
                    back = node.forward * backLength;
                }
            }
            if (node.type == Node.BezierType.Corner)
            {
                if (node.prevNode != null)
                {
                    forward = (node.prevNode.position - node.position) * 0.33f;
                }
                else
                {
                    forward = Vector3.zero;
                }
                if (node.nextNode != null)
                {
                    back = (node.nextNode.position - node.position) * 0.33f;
                    // Corner nodes point both handles straight at their neighbours, one third of
                    // the way, which gives a sharp corner.
                    return;
                }

                back = Vector3.zero;
            }
        }

        /// <summary>
        /// Given a node, and a t-value between node and node+1,
        /// returns the equalized (ease-in-out) t-value
        /// A T value between 0 - 1 denoting a value between node and node+1
        /// is eased using the timeIndices-list, which
        /// contains the ease-in-out values between node 
        /// and node+1. 
        /// </summary>
        internal static float GetTimeIndex(Node node, float t)
        {
            // With no easing table the result is always 0, the start of the segment.
            if (node.timeIndices.Count == 0)
            {
                return 0f;
            }

            var count = node.timeIndices.Count;
            // Example: with 5 entries and t = 0.6, iT = 2.4, so entries 2 and 3 are blended at
            // 0.4.
            var iT = t * (count - 1);

            var minIdx = Mathf.FloorToInt(iT);
            var maxIdx = Mathf.FloorToInt(iT + 1);
            // Covers t = 1 and anything above, where the upper index would run past the end.
            if (maxIdx >= count)
            {
                return node.timeIndices[count - 1];
            }

            if (minIdx < 0)
            {
                return node.timeIndices[0];
            }

            return Mathf.Lerp(node.timeIndices[minIdx], node.timeIndices[maxIdx], iT - minIdx);
        }

        private static float GetRelativeTime(this Spline spline, Node start, Node end, float t)
        {
            if (start == null && end != null)
            {
                return end.t;
            }

            if (end == null && start != null)
            {
                return start.t;
            }

            var span = end.t - start.t;
            if (spline.loop)
            {
                if (start.index == spline.lastNodeIdx)
                {
                    // For the segment that wraps from the last node back to the first, the span
                    // runs from the last node's t to 1; the formula assumes the first node's t is
                    // 0.
                    span = 1f - start.t - end.t;
                }
            }
            // The relative time is clamped to 0–1, so points outside the segment snap to its ends.
            return Mathf.Clamp01((t - start.t) / span);
        }


        /*----spline functions----*/

        /// <summary>
        /// Finds a temporary equalized position. Position in the world:
        /// position = transform.position + transform.rotation * localPosition.
        /// For getting multiple positions at once, use precalculated point arrays with GetPointSampled(...) functions
        /// </summary>
        /// <param name="t">A value between 0 and 1 </param>
        /// <param name="equalized">If the spline can be equalized, should we use equalization. </param>
        public static Vector3 GetPosition(this Spline spline, float t, bool equalized = true)
        {
            NodeFunctions.GetPreviousAndNextNode(spline, t, out Node start, out Node end);
            var relT = spline.GetRelativeTime(start, end, t);

            if (equalized && spline.equalize)
            {
                relT = GetTimeIndex(start, relT);
            }

            return GetBeizerPos(start, end, relT);
        }

        /// <summary>
        /// Calculate a new spline point. Contains information about position, 
        /// tangent (to the spline), and up, right, forward (world-space orientation)
        /// </summary>
        /// <param name="t">A value between 0 and 1 </param>
        /// <param name="equalized">If the spline can be equalized, should we use equalization. </param>
        /// <param name="cachedData">This is faster for splines with more than 20 nodes,
        /// but requires precalculating all points using CreatePointCache(...). If not, errors will occur.</param>
        /// <param name="useNodeDirections">Should the nodes be block oriented?</param>
        public static Spline.Point GetPoint(this Spline spline, float t, bool equalized = true, bool cachedData = false, bool useNodeDirections = false)
        {
            // Shared static point: the value returned may be changed by the next call, so callers
            // should copy what they keep.
            m_Point = new Spline.Point();
            if (spline.nodes.Count == 0)
            {
                return m_Point;
            }

            // Out-of-range t is clamped, so t below 0 or above 1 gives the ends of the spline.
            t = Mathf.Clamp01(t);
            if (cachedData)
            {
                if (useNodeDirections)
                {
                    Debug.LogWarning("GetPoint: useNodeDirections cannot be true when using cached data");
                }
                // The cache was built with the spline's own equalize setting, which it keeps.
                m_Point = spline.GetPointCached(t);
            }
            else
            {
                m_Point = spline.GetPointParametric(t, spline.equalize & equalized, useNodeDirections);
            }
            return m_Point;
        }

        /// <summary>
        /// If getting points without the Spline.individual flag set,
        /// you may need to transform the resulting point into world space.
        /// 
        /// This will not happen automatically. (You can use spline.individual = true instead)
        /// </summary>
        public static void TransformPoint(this Spline spline, ref Spline.Point point)
        {
            //p = transform.position + rotation * localposition
            //p - transform.position = rotation * localposition
            //Quaternion.Inverse(rotation) * ( p - transform.position) = localposition

            point.position = spline.transform.InverseTransformPoint(point.position);
            point.up = spline.transform.InverseTransformDirection(point.up);
            point.right = spline.transform.InverseTransformDirection(point.right);
            point.forward = spline.transform.InverseTransformDirection(point.forward);
            point.tangent = spline.transform.InverseTransformDirection(point.tangent);
        }

        private static Node m_Prev, m_Next;

        /// <summary>
        /// Gets a single point evaluated on the curve between
        /// the nodes surrounding t.
        /// </summary>
        private static Spline.Point GetPointParametric(this Spline spline, float t, bool equalized = true, bool useNodeDirections = false)
        {
            NodeFunctions.GetPreviousAndNextNode(spline, t, out m_Prev, out m_Next);

            if (m_Next != null && m_Prev != null)
            {
                //The time from prev node to next node
                float relT = spline.GetRelativeTime(m_Prev, m_Next, t);

                if(equalized && spline.equalize)
                {
                    relT = GetTimeIndex(m_Prev, relT);
                }

                m_Point = GetPointBetweenNodes(m_Prev, m_Next, relT, useNodeDirections);
            }
            else if (spline.loop)
            {
                // Returns the previous shared point unchanged when the surrounding nodes could not
                // be found.
                Debug.LogError("start and end are null at " + t.ToString());
            }

            return m_Point;
        }

        /// <summary>
        /// Gets a point from the cached list. The points are linear
        /// so non-equalized lists will have differences to the original spline.
        /// </summary>
        private static Spline.Point GetPointCached(this Spline spline, float t)
        {
            NodeFunctions.GetPreviousAndNextNode(spline, t, out m_Prev, out m_Next);

            if (m_Next != null && m_Prev != null)
            {
                //The time from prev node to next node
                float relT = spline.GetRelativeTime(m_Prev, m_Next, t);

                // Samples the start node's own cached points, so those caches must be built first.
                // An equalized spline's cache is already spaced by distance, so relT indexes it
                // as it is.
                m_Point = SamplePointCache(m_Prev.points, relT);
            }
            return m_Point;
        }

        public static Spline.Point[] CreatePointCache(this Spline spline, float pointDistance, bool curveAware)
        {
            // Example: length 10 with a distance of 0.25 gives 40 points; at least 2 are always
            // made, so both ends are covered.
            int number = Mathf.CeilToInt(spline.length / pointDistance);
            number = Mathf.Max(2, number);
            // The array is a shared static buffer; it is only reallocated when its size changes,
            // so a later call can overwrite an earlier result.
            if (m_points == null || m_points.Length != number)
            {
                m_points = new Spline.Point[number];
            }

            var list = new List<Spline.Point>();
            Vector3 lastDir = Vector3.zero;
            for (int i = 0; i < number; i++)
            {
                Spline.Point point = spline.GetPoint((float)i / (m_points.Length - 1), spline.equalize, false, false);

                if (curveAware)
                {
                    //Points are only added where the direction changes, the final point is always added
                    if (Vector3.Dot(point.forward, lastDir) < 0.999f || i == number - 1)
                    {
                        lastDir = point.forward;
                        list.Add(point);
                    }
                }
                else
                {
                    m_points[i] = point;
                }

            }

            if (curveAware)
            {
                return list.ToArray();
            }
            return m_points;
        }

        /// <summary>
        /// Uses the precalculated points list to get
        /// a linear interpolated point based on t.
        /// </summary>
        public static Spline.Point SamplePointCache(Spline.Point[] points, float t)
        {
            if (points == null || points.Length == 0)
            {
                Debug.LogError("SamplePointCache called with a null or empty array of points");
                return m_Point;
            }

            var count = points.Length;
            // Linear lookup over evenly spaced points; index math is the same as for the easing
            // table.
            var iT = t * (count - 1);

            var minIdx = Mathf.FloorToInt(iT);
            var maxIdx = Mathf.FloorToInt(iT + 1);
            if (maxIdx >= count)
            {
                return points[count - 1];
            }

            if (minIdx < 0)
            {
                return points[0];
            }

            return InterpolatePoints(points[minIdx], points[maxIdx], iT - minIdx);
        }

        private static Spline.Point InterpolatePoints(Spline.Point a, Spline.Point b, float t)
        {
            Spline.Point point = new Spline.Point();

            point.position = Vector3.Lerp(a.position, b.position, t);
            point.scale = Vector3.Lerp(a.scale, b.scale, t);

            point.forward = Vector3.Lerp(a.forward, b.forward, t);
            point.up = Vector3.Lerp(a.up, b.up, t);
            point.right = Vector3.Lerp(a.right, b.right, t);

            point.color = Color.Lerp(a.color, b.color, t);
            point.tangent = Vector3.Lerp(a.tangent, b.tangent, t);
            return point;
        }

        /// <summary>
        /// Called when we want points without caching or
        /// using arrays. If only one of the nodes is given,
        /// the other one is used for both ends.
        /// </summary>
        internal static Spline.Point GetPointBetweenNodes(Node start, Node end, float t, bool useNodeDirections = false)
        {
            // Reuses the shared static point unless its position is exactly at the origin.
            if (m_Point.position == Vector3.zero)
            {
                m_Point = new Spline.Point();
            }

            if (start == null && end != null)
            {
                start = end;
            }

            if (end == null && start != null)
            {
                end = start;
            }

            // Nodes are compared by index, so two different node objects with the same index are
            // also rejected.
            if (start.index == end.index)
            {
                Debug.LogError("GetPointBetweenNodes uses with identical start and end nodes");
                return m_Point;
            }

            m_Point.position = GetBeizerPos(start, end, t);

            // Forward is a finite difference 0.01 ahead; near t = 1 this samples a little past the
            // end node.
            Vector3 nextPosition = GetBeizerPos(start, end, t + 0.01f);

            m_Point.forward = (nextPosition - m_Point.position).normalized;
            
            if (useNodeDirections)
            {
                m_Point.up = Vector3.Lerp(start.up, end.up, t);
                m_Point.right = Vector3.Lerp(start.right, end.right, t);
            }
            else
            {
                // Orientation is derived from world up, so the right and up vectors go bad when
                // the curve runs straight up or down.
                m_Point.right = -Vector3.Cross(m_Point.forward, Vector3.up).normalized;
                m_Point.up = -Vector3.Cross(m_Point.right, m_Point.forward).normalized;
            }

            m_Point.scale = Vector3.Lerp(start.scale, end.scale, t);
            m_Point.tangent = Vector3.Lerp(start.forwardHandle, end.forwardHandle, t);
            m_Point.color = Color.Lerp(start.color, end.color, t);

            return m_Point;
        }

        /// <summary>
        /// Gets the nearest point on the spline in WORLD-SPACE.
        /// Uses cached points on the spline.
        /// Operation time is linear to the number of cached points.
        /// </summary>
        /// <param name="cached">If enabled: cached points will be used instead of
        /// evaluating four times per unit lenght (4 * length) to find nearest point.</param>
        public static Spline.Point GetNearestPoint(this Spline spline, Vector3 position, float maxDist, bool cached = true)
        {
            Spline.Point closestPoint = new Spline.Point();
            
            // Only maxDist limits the search; the start value lets any point within it be found.
            float closestDist = float.MaxValue;
            float sqrDist = 0f;

            if (cached)
            {
                foreach (var n in spline.nodes)
                {
                    // The last node of an open spline has no cache.
                    if (n.points == null)
                    {
                        continue;
                    }

                    foreach (var p in n.points)
                    {
                        sqrDist = (position - p.position).sqrMagnitude;
                        // Ties go to the later point because of <=; with nothing in range a
                        // default point is returned.
                        if (sqrDist <= closestDist && sqrDist < maxDist * maxDist)
                        {
                            closestDist = sqrDist;
                            closestPoint = p;
                        }
                    }
                }
            }
            else
            {
                var count = Mathf.CeilToInt(4f * spline.length);
                for (int i = 0; i < count; i++)
                {
                    var t = (float)i / count;
                    var point = spline.GetPoint(t);

                    sqrDist = (position - point.position).sqrMagnitude;
                    if (sqrDist <= closestDist && sqrDist < maxDist * maxDist)
                    {
                        closestDist = sqrDist;
                        closestPoint = point;
                    }
                }
            }
            return closestPoint;
        }

        /// <summary>
        /// Gets the nearest point on the spline in SCREEN-SPACE with maxDist setting
        /// Operation time is linear to the number of cached points.
        /// 
        /// Large maxDist values will be slower
        /// </summary>
        /// <param name="cached">If enabled: cached points will be used instead of
        /// evaluating four times per unit lenght (4 * length) to find nearest point.</param>
        public static Spline.Point GetNearestPoint(this Spline spline, Vector2 screenPos, float maxDist, bool cached = true)
        {
            Spline.Point closest = new Spline.Point();
            // Camera.current is set only during rendering and scene view events, so this overload
            // is meant for those contexts.
            if (Camera.current == null)
            {
                Debug.LogError("Cannot get point on spline at screen position, because there is no active camera", spline);
                return closest;
            }
            
            // Screen distances are in pixels and are compared without squaring, unlike the
            // world-space overload.
            float closestDist = 999f;
            float dist = 0f;
            Vector2 screenPoint;
            if (cached)
            {
                foreach (var n in spline.nodes)
                {
                    if (n.points == null)
                    {
                        continue;
                    }

                    foreach (var p in n.points)
                    {
                        screenPoint = Camera.current.WorldToScreenPoint(p.position);
                        dist = (screenPos - screenPoint).magnitude;
                        if (dist <= closestDist && dist < maxDist)
                        {
                            closestDist = dist;
                            closest = p;
                        }
                    }
                }
            }
            else
            {
                var count = Mathf.CeilToInt(4f * spline.length);
                for (int i = 0; i < count; i++)
                {
                    var t = (float)i / count;
                    var point = spline.GetPoint(t);
                    screenPoint = Camera.current.WorldToScreenPoint(point.position);
                    dist = (screenPos - screenPoint).magnitude;
                    if (dist <= closestDist && dist < maxDist)
                    {
                        closestDist = dist;
                        closest = point;
                    }
                }
            }
            return closest;
        }

        /// <summary>
        /// Gets the closest t value from a position
        /// </summary>
        public static float GetTimeAtPosition(this Spline spline, Vector3 position, float maxDist)
        {
            float closest = 0;
            float closestDist = float.MaxValue;
            float sqrDist = 0f;
            // Four samples per unit length; t = 1 itself is never sampled, and 0 is returned when
            // nothing is in range.
            var count = Mathf.CeilToInt(4f * spline.length);
            for (int i = 0; i < count; i++)
            {
                var t = (float)i / count;
                var point = spline.GetPoint(t);

                sqrDist = (position - point.position).sqrMagnitude;
                if (sqrDist <= closestDist && sqrDist < maxDist * maxDist)
                {
                    closestDist = sqrDist;
                    closest = t;
                }
            }
            return closest;
        }
    }
}
