/*
 * A scene component that owns the ordered node list and the settings that NodeFunctions reads when
 * it rebuilds cached node data. After a change, OnSplineModified tells each registered extension,
 * then the static event, then the per-instance UnityEvent. Update passes every frame on to the
 * extensions. OnEnable reconnects node neighbor references, which serialization does not keep.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace SplineArtist
{
    [ExecuteInEditMode]
    public class Spline : MonoBehaviour
    {
        /// <summary>
        /// List order is the travel order; RefreshNodes copies each node's list position into its
        /// index.
        /// </summary>
        public List<Node> nodes = new List<Node>();

        /// <summary>
        /// When set, RefreshNodes and GetNextNode link the last node forward to node 0.
        /// </summary>
        [Tooltip("When enabled, the last node will continue onto the first node")]
        public bool loop;

        [Tooltip("Enable to ensure spline points are at equal distance from eachother, even through the spline is stretched through node handles")]
        public bool equalize = true;

        /// <summary>
        /// A segment gets ceil(length / spacing) cached points, and never fewer than 2. The spacing
        /// is the larger of this value and a minimum, so a 15-unit segment at 1.5 gets 10 points.
        /// </summary>
        [Range(0.5f, 10)]
        [Tooltip("The distance between cached points in units. Lower distances will yield higher accuracy when using GetPoint(cachedData = true) but the spline will take longer to rebuild, especially if very long (>1000m)")]
        public float pointDistance = 1.5f;

        [HideInInspector]
        public List<SplineExtension> Extensions = new List<SplineExtension>();

        //Meta
        public float length;
        public Bounds bounds;

        /// <summary>
        /// Gives -1 for an empty list.
        /// </summary>
        public int lastNodeIdx { get { return nodes.Count - 1; } }

        public RebuildEvent modifiedEvent;

        [Serializable]
        public class RebuildEvent : UnityEvent<GameObject>
        {
        }

        [Serializable]
        public struct Point
        {
            public Vector3 position;
            public Vector3 scale;
            public Vector3 forward;
            public Vector3 up;
            public Vector3 right;
            public Color color;
            public Vector3 tangent;
        }

        public delegate void SplineRebuilt();
        public static event SplineRebuilt OnSplineModifiedEvent;

        public void OnSplineModified()
        {
            // With no extension list, this returns before either event is raised.
            if (Extensions == null)
                return;

            foreach (var extension in Extensions)
            {
                if (extension == null)
                    continue;
                extension.OnSplineRebuild();
            }
            OnSplineModifiedEvent?.Invoke();

            // Created on demand, so the Invoke below always has an event to call.
            if (modifiedEvent == null)
                modifiedEvent = new RebuildEvent();


            modifiedEvent.Invoke(gameObject);
        }

        private void Update()
        {
            foreach (var extension in Extensions)
            {
                if (extension == null)
                    continue;
                extension.OnSplineUpdate();
            }
        }

        private void OnEnable()
        {
            this.RereferenceNodeNeighbors();
        }

        public void AddExtension(SplineExtension extension)
        {
            if (Extensions == null)
                Extensions = new List<SplineExtension>();

            // Without this check, an extension added twice would update twice on every rebuild.
            if (!Extensions.Contains(extension))
            {
                Extensions.Add(extension);
            }
        }

        public void RemoveExtension(SplineExtension extension)
        {
            if (Extensions != null)
                Extensions.Remove(extension);
        }

        [ContextMenu("Center pivot")]
        void CenterPivotMenu()
        {
            this.CenterPivot();
        }

        [ContextMenu("Reverse")]
        void ReverseMenu()
        {
            this.Reverse();
        }

        void OnDrawGizmos()
        {
        }
    }
}
