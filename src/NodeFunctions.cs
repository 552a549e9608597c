using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace SplineArtist
{

    public static class NodeFunctions
    {
        /// <summary>
        /// A null node is skipped, so callers can pass the neighbours of an end node without
        /// checking them first.
        /// </summary>
        static void UpdateNode(this Spline spline, Node node)
        {
            if (node == null)
                return;

            //Equalize calculates indices with the assumption the next node is valid
            //In the case that no next node is valid the indices cannot be used, but should be cleared
            if (spline.equalize) spline.Equalize(node);
            else node.timeIndices.Clear();

            spline.RebuildNodeCache(node);
        }

        /// <summary>
        /// The length is recalculated first because Equalize uses spline.length to choose its step
        /// size. Both neighbours are refreshed too, since their segment caches depend on this
        /// node's position and handles.
        /// </summary>
        public static void UpdateNodeAndNeighbors(this Spline spline, Node node)
        {
            spline.RecalculateLength();
            spline.UpdateNode(node);
            spline.UpdateNode(node.prevNode);
            spline.UpdateNode(node.nextNode);
            spline.RecalculateBounds();
            // Extensions are notified last, after lengths, caches and bounds are all up to date.
            spline.OnSplineModified();
        }

        static void RebuildNodeCache(this Spline spline, Node node)
        {
            // A node with no next node has no segment to sample, so its cache is set to null, not
            // an empty array.
            if (node.nextNode == null)
            {
                node.points = null;
                return;
            }

            // The spacing is the larger of the optimized minimum and pointDistance, and there are
            // at least two points. For example, a segment of length 10 with spacing 1.5 gives
            // ceil(6.67) = 7 points.
            int num = Mathf.CeilToInt(node.length / Mathf.Max(spline.MinOptimizedPointDistance(), spline.pointDistance));
            num = Mathf.Max(2, num);

            // The array is reused when the count is unchanged, to avoid allocating on every
            // rebuild.
            if (node.points == null || node.points.Length != num)
            {
                node.points = new Spline.Point[num];
            }

            for (int i = 0; i < num; i++)
            {
                // When equalize is on, the evenly spread fraction is remapped through the time
                // indices, so samples are spaced by distance rather than by bezier parameter.
                float t = spline.equalize ? SplineFunctions.GetTimeIndex(node, (float)i / (num - 1)) : (float)i / (num - 1);
                node.points[i] = SplineFunctions.GetPointBetweenNodes(node, node.nextNode, t, false);
            }
        }

        static void Equalize(this Spline spline, Node node)
        {
            // This looks up the next node by list index, not through node.nextNode, so it works
            // before the neighbour links are set.
            Node nextNode = spline.GetNextNode(node);

            if (nextNode == null)
            {
                node.timeIndices.Clear();
                return;
            }

            Vector3 prevPos = node.position;

            node.timeIndices.Clear();
            node.timeIndices.Add(0);

            // Longer splines use finer steps. A length of 0 gives 0.01, a length of 500 gives
            // 0.0055, and any length of 1000 or more is clamped to 0.001.
            float step = Mathf.Lerp(0.01f, 0.001f, spline.length / 1000);

            for (float t = 0; t < 1; t += step)
            {
                var currPos = SplineFunctions.GetBeizerPos(node, nextNode, t);
                var distance = (currPos - prevPos).magnitude;
                // A time index is recorded each time the curve has moved at least pointDistance
                // since the last recorded one. The list always starts at 0 and ends at 1.
                if (distance >= spline.pointDistance)
                {
                    node.timeIndices.Add(t);
                    prevPos = currPos;
                }
            }

            node.timeIndices.Add(1);
        }

        public static void SetNodePosition(this Spline spline, Node node, Vector3 position)
        {
            node.position = position;
            node.localPosition = spline.transform.InverseTransformPoint(node.position);

            // Only Free nodes have their handles rewritten here. When mirrorHandles is on, the
            // forward handle becomes the negated back handle, and the back handle then becomes the
            // negation of that new forward handle.
            if (node.type == Node.BezierType.Free)
            {
                Matrix4x4 trs = Matrix4x4.TRS(node.position, node.rotation, node.scale);
                var fwTransformed = trs.MultiplyPoint3x4(node.forwardHandle);
                var bwTransformed = trs.MultiplyPoint3x4(node.backHandle);

                if (node.mirrorHandles)
                {
                    fwTransformed = trs.MultiplyPoint3x4(-node.backHandle);
                }

                node.forwardHandle = trs.inverse.MultiplyPoint3x4(fwTransformed);

                if (node.mirrorHandles)
                {
                    bwTransformed = trs.MultiplyPoint3x4(-node.forwardHandle);
                }

                node.backHandle = trs.inverse.MultiplyPoint3x4(bwTransformed);
            }
        }

        public static void SetNodePositionRotation(this Spline spline, Node node, Vector3 position, Quaternion rotation)
        {
            // The rotation is set before the position, because SetNodePosition builds its matrix
            // from node.rotation.
            node.rotation = rotation;
            node.localRotation = Quaternion.Inverse(spline.transform.rotation) * node.rotation;

            spline.SetNodePosition(node, position);
        }

        public static void RefreshNodes(this Spline spline)
        {
            // A spline with zero or one node gets two more nodes, at local z of -5 and 5.
            if (spline.nodes.Count <= 1)
            {
                var node1 = new Node();
                node1.localPosition = new Vector3(0, 0, -5);
                spline.TransformNodeInverse(node1);
                spline.nodes.Add(node1);

                var node2 = new Node();
                node2.localPosition = new Vector3(0, 0, 5);
                spline.TransformNodeInverse(node2);
                spline.nodes.Add(node2);
            }

            spline.bounds = new Bounds(spline.transform.position, Vector3.zero);

            int prevIdInLine = 0;
            int nextIdInLine = 0;

            for (int i = 0; i < spline.nodes.Count; i++)
            {
                Node node = spline.nodes[i];
                node.index = i;

                prevIdInLine = i - 1;
                nextIdInLine = i + 1;

                // In a loop, the last node links forward to the first and the first links back to
                // the last. Otherwise the ends have null neighbours.
                if (spline.loop)
                {
                    //Wrap the forward node to the first node
                    if (i == spline.lastNodeIdx)
                    {
                        nextIdInLine = 0;
                    }

                    if (i == 0)
                    {
                        prevIdInLine = spline.lastNodeIdx;
                    }
                }

                node.prevNode = (prevIdInLine >= 0) ? spline.nodes[prevIdInLine] : null;
                node.nextNode = (nextIdInLine <= spline.lastNodeIdx) ? spline.nodes[nextIdInLine] : null;

                node.prevNodeID = node.prevNode != null ? prevIdInLine : -1;
                node.nextNodeID = node.nextNode != null ? nextIdInLine : -1;

                // World position and rotation are treated as the source of truth here, and the
                // local values are derived from them.
                spline.TransformNode(node);
            }

            // Lengths are measured only now, since a segment's shape needs the links of both its
            // nodes. This second pass runs only after spline.length is known, because t is the
            // node's distance divided by the total length.
            spline.RecalculateLength();
            for (int i = 0; i < spline.nodes.Count; i++)
            {
                spline.UpdateNode(spline.nodes[i]);
                spline.nodes[i].t = spline.nodes[i].dist / spline.length;
            }
        }

        /// <summary>
        /// Traces the same curve from the other end: the node order is reversed and each node's
        /// handles swap, and a Transform node turns to face the other way.
        /// </summary>
        public static void Reverse(this Spline spline)
        {
            spline.nodes.Reverse();
            foreach (var node in spline.nodes)
            {
                var forwardHandle = node.forwardHandle;
                node.forwardHandle = node.backHandle;
                node.backHandle = forwardHandle;

                if (node.type == Node.BezierType.Transform)
                {
                    node.rotation = Quaternion.LookRotation(-node.forward, node.up);
                }
            }

            // An open spline's rebuild never sets the first node's distance, so the old last
            // node's distance is cleared here.
            spline.nodes[0].dist = 0;
            SplineFunctions.Rebuild(spline);
        }

        /// <summary>
        /// Every node is moved to the spline object's height, keeping its x and z.
        /// </summary>
        public static void FlattenNodes(this Spline spline)
        {
            foreach (var node in spline.nodes)
            {
                spline.SetNodePosition(node, new Vector3(node.position.x, spline.transform.position.y, node.position.z));
            }
            SplineFunctions.Rebuild(spline);
        }

        /// <summary>
        /// Every node is moved to the spline object's z plane, keeping its x and y.
        /// </summary>
        public static void FlattenNodes2D(this Spline spline)
        {
            foreach (var node in spline.nodes)
            {
                spline.SetNodePosition(node, new Vector3(node.position.x, node.position.y, spline.transform.position.z));
            }
            SplineFunctions.Rebuild(spline);
        }

        /// <summary>
        /// Ensures the Nodes' pointers to the next and previous nodes are correct. For use when instantiating
        /// prefabs built with splines, which can't be built with direct pointers due to Unity serialization
        /// </summary>
        internal static void RereferenceNodeNeighbors(this Spline spline)
        {
            foreach (var node in spline.nodes)
            {
                // An ID of -1 or an out-of-range ID resolves to null through GetNode.
                node.prevNode = spline.GetNode(node.prevNodeID);
                node.nextNode = spline.GetNode(node.nextNodeID);
            }
        }

        /// <summary>
        /// Safely gets a node along a spline
        /// </summary>
        /// <param name="index">Index of node to select</param>
        public static Node GetNode(this Spline spline, int index)
        {
            if (index < 0)
                return null;

            if (index >= spline.nodes.Count)
                return null;

            return spline.nodes[index];
        }

        /// <summary>
        /// Converts a node's world position and rotation values to local
        /// </summary>
        internal static void TransformNode(this Spline spline, Node node)
        {
            node.localPosition = spline.transform.InverseTransformPoint(node.position);
            node.localRotation = Quaternion.Inverse(spline.transform.rotation) * node.rotation;
        }

        /// <summary>
        /// Converts a node's local position and rotation values into world
        /// </summary>
        internal static void TransformNodeInverse(this Spline spline, Node node)
        {
            node.position = spline.transform.TransformPoint(node.localPosition);
            node.rotation = (spline.transform.rotation * node.localRotation).normalized;
        }

        /// <summary>
        /// Moves a node to the start of the spline, and places the nodes before it at the end, preserving order
        /// </summary>
        /// <param name="node">Node for new starting point</param>
        public static void SetNodeAsFirst(this Spline spline, Node node)
        {
            if (node.index == 0)
                return;

            // This rotates the list while keeping the order. For nodes A B C D with C chosen, the
            // result is C D A B.
            if (spline.nodes.Count <= node.index)
                return;

            var newNodes = spline.nodes.GetRange(node.index, spline.nodes.Count - node.index);
            newNodes.AddRange(spline.nodes.GetRange(0, node.index));
            spline.nodes = newNodes;

            // The spline is rebuilt once with loop on and then, if it was not looping, again with
            // loop off, restoring the caller's loop setting.
            bool prevLoop = spline.loop;
            if (!prevLoop)
                spline.loop = true;

            SplineFunctions.Rebuild(spline);

            if (!prevLoop)
            {
                spline.loop = false;
                SplineFunctions.Rebuild(spline);
            }
        }

        /// <summary>
        /// The position and rotation are set before inserting, and the whole spline is rebuilt
        /// after, so indices and links are renumbered.
        /// </summary>
        static Node InsertNode(this Spline spline, int index, Vector3 position, Quaternion rotation)
        {
            var node = new Node();
            spline.SetNodePositionRotation(node, position, rotation);
            spline.nodes.Insert(index, node);
            SplineFunctions.Rebuild(spline);
            return node;
        }

        /// <summary>
        /// NOTE: Will oftentimes be placed in unexpected positions. For control use Insert(Location|Before|After) instead
        /// </summary>
        public static Node InsertNodeAt(this Spline spline, float t)
        {
            Node node = spline.GetNearestNode(t);
            Spline.Point point = spline.GetPoint(t, true, false, false);
            return InsertNode(spline, node.index, point.position, Quaternion.LookRotation(point.forward));
        }

        /// <summary>
        /// Inserts a node before a specified node in a spline
        /// </summary>
        public static Node InsertNodeBefore(this Spline spline, Node node)
        {
            Node prevNode = node.prevNode;

            // With no previous node, the new node goes 2 units behind this node. Otherwise it
            // goes at the midpoint parameter of the previous segment.
            Vector3 pos = node.position - node.forward * 2;
            if (prevNode != null)
            {
                pos = SplineFunctions.GetBeizerPos(prevNode, node, 0.5f);
            }

            return InsertNode(spline, node.index, pos, node.rotation);
        }

        /// <summary>
        /// Inserts a node before a specified node in a spline
        /// </summary>
        public static Node InsertNodeBefore(this Spline spline, Node node, Vector3 position)
        {
            return InsertNode(spline, node.index, position, node.rotation);
        }

        /// <summary>
        /// Inserts a node after a specified node in a spline
        /// </summary>
        public static Node InsertNodeAfter(this Spline spline, Node node)
        {
            Node nextNode = node.nextNode;

            // With no next node, the new node goes 2 units ahead of this node. Otherwise it goes
            // at the midpoint parameter of this segment.
            Vector3 pos = node.position + node.forward * 2;
            if (nextNode != null)
            {
                pos = SplineFunctions.GetBeizerPos(node, nextNode, 0.5f);
            }
            return InsertNode(spline, node.index + 1, pos, node.rotation);
        }

        /// <summary>
        /// Inserts a node after a specified node in a spline at a specified position
        /// </summary>
        public static Node InsertNodeAfter(this Spline spline, Node node, Vector3 position)
        {
            return InsertNode(spline, node.index + 1, position, node.rotation);
        }

        /// <summary>
        /// Deletes a specified node from a spline
        /// </summary>
        public static void DeleteNode(this Spline spline, Node node)
        {
            // Index 0 is refused, so the first node can never be removed by this method.
            if (node.index == 0)
            {
                Debug.LogError("Deleting the first/starting node is not allowed");
                return;
            }

            spline.nodes.RemoveAt(node.index);
            SplineFunctions.Rebuild(spline);
        }

        /// <summary>
        /// Inserts a new node at the end of the spline with a specified position and rotation
        /// </summary>
        public static void InsertNodeAtEnd(this Spline spline, Vector3 position, Quaternion rotation)
        {
            spline.InsertNode(spline.lastNodeIdx + 1, position, rotation);
        }

        /// <summary>
        /// Inserts a new node at the start of the spline with a specified position and rotation
        /// </summary>
        public static void InsertNodeBeforeStart(this Spline spline, Vector3 position, Quaternion rotation)
        {
            spline.InsertNode(0, position, rotation);
        }

        /// <summary>
        /// Deletes all nodes from the spline
        /// </summary>
        public static void DeleteAllNodes(this Spline spline)
        {
            // Only the list is cleared. No rebuild or notification follows.
            spline.nodes.Clear();
        }

        private static Node GetNextNode(this Spline spline, Node prev)
        {
            int nextIdx = prev.index + 1;
            if (nextIdx < spline.nodes.Count)
                return spline.nodes[nextIdx];

            // The last node wraps to the first only when looping. Otherwise there is no next node.
            if (spline.loop)
                return spline.nodes[0];

            return null;
        }

        public static void GetPreviousAndNextNode(this Spline spline, float t, out Node prev, out Node next)
        {
            prev = null;
            next = null;

            int p = -1;
            int n = -1;

            // With exactly two nodes, the only segment is returned, whatever t is.
            if (spline.nodes.Count == 2)
            {
                prev = spline.nodes[0];
                next = spline.nodes[1];
                return;
            }

            for (int i = 0; i < spline.nodes.Count - 1; i++)
            {
                p = i;
                n = i + 1;

                //Find previous node
                if (spline.nodes[i].t <= t)
                {
                    prev = spline.nodes[p];
                    next = spline.nodes[n];
                }

                if (spline.loop)
                {
                    // In a loop, any t at or beyond the last node's t falls on the segment that
                    // wraps from the last node to the first.
                    if (t >= spline.nodes[spline.lastNodeIdx].t)
                    {
                        prev = spline.nodes[spline.lastNodeIdx];
                        next = spline.nodes[0];
                    }
                }
            }
        }

        public static Node GetNearestNode(this Spline spline, float t)
        {
            // If no node matches, a new Node is returned that is not part of the spline.
            Node outN = new Node();

            for (int i = 0; i < spline.nodes.Count; i++)
            {

                if (t >= spline.nodes[i].t)
                {
                    outN = spline.nodes[i];
                }

                if (i < spline.nodes.Count - 1)
                {
                    // When t lies within a segment, the node at that segment's end is picked.
                    if (t >= spline.nodes[i].t && t <= spline.nodes[i + 1].t)
                    {
                        outN = spline.nodes[i + 1];
                    }
                }
            }

            return outN;
        }
    }
}
