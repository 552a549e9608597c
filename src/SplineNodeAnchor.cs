/*
 * Stores a spline reference, a node index that starts at -1, a position and an editable offset,
 * with the Node field left unserialized.
 */
using System;
using UnityEngine;

namespace SplineArtist
{
    [ExecuteInEditMode]
    public class SplineNodeAnchor : MonoBehaviour
    {
        [HideInInspector]
        public Spline spline;
        [HideInInspector]
        public Vector3 position;
        [HideInInspector]
        public int nodeIndex = -1;
        public Vector3 offset;
        [NonSerialized]
        private Node node;
    }
}
