/*
 * Holds one spline control point: its transform in world space and relative to the spline, scale,
 * color, Bezier handles, cached distances, neighbor links and the points sampled toward the next
 * node. NodeFunctions fills the derived fields (distances, t, timeIndices, points, neighbor links)
 * when the spline is refreshed. Neighbors are stored twice, as serialized indices and as
 * references that are not serialized, and the references are rebuilt from the indices.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SplineArtist
{
    [Serializable]
    public class Node
    {
        public int index;

        /// <summary>
        /// These directions come from the world rotation, so they follow rotation and not
        /// localRotation.
        /// </summary>
        public Vector3 forward { get { return rotation * Vector3.forward; } }
        public Vector3 up { get { return rotation * Vector3.up; } }
        public Vector3 right { get { return rotation * Vector3.right; } }

        [Header("Transform")]
        public Vector3 localPosition; //Relative to spline
        public Quaternion localRotation = Quaternion.identity; //Relative to spline rotation

        public Vector3 position; //World position in units
        public Quaternion rotation = Quaternion.identity; //World space rotation

        public Vector3 scale = Vector3.one; //Local space scale

        [Tooltip("Arbitrary color information. Used in mesh extension")]
        [ColorUsage(true, true)]
        public Color color = Color.white;

        [Header("Handles")]
        public BezierType type;

        /// <summary>
        /// Handles are in the node's own space: SetNodePosition maps them through the node's
        /// position, rotation and scale.
        /// </summary>
        public Vector3 forwardHandle; //Overrides position in spline calculations
        public Vector3 backHandle; //Overrides position in spline calculations

        [Tooltip("When enabled, the backwards handle is mirrored with the forward handle in the spline editor")]
        public bool mirrorHandles = true;

        /// <summary>
        /// RefreshNodes sets t to dist divided by the spline length, so a node 50 units along a
        /// 100-unit spline gets t = 0.5.
        /// </summary>
        [Header("Length")]
        //Distance to spline origin
        public float dist;
        //Distance to next node
        public float length;

        //Percentage to spline origin
        [Range(0, 1)]
        public float t;

        [Header("Meta")]
        public int        prevNodeID = -1;
        public int        nextNodeID = -1;
        /// <summary>
        /// Because these references are not serialized, Spline.OnEnable restores them from
        /// prevNodeID and nextNodeID.
        /// </summary>
        [NonSerialized]
        public Node prevNode = null;
        [NonSerialized]
        public Node nextNode = null;

        public SplineNodeAnchor anchor;

        public enum BezierType
        {
            Smooth,
            Corner,
            Free,
            Transform,
        }

        [SerializeField]
        public List<float> timeIndices = new List<float>();

        /// <summary>
        /// Holds at least two samples toward nextNode, and is set to null when there is no next
        /// node.
        /// </summary>
        public Spline.Point[] points;

        public Node()
        {
            forwardHandle = new Vector3(0, 0, 5);
            backHandle = new Vector3(0, 0, -5);
            points = new Spline.Point[0];
        }
    }
}
