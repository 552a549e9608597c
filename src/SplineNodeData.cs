/*
 * Keeps one Metadata entry of float, int and colour values for each node of the spline, adding any
 * that are missing each time OnValidate runs.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SplineArtist
{
    public class SplineNodeData : SplineExtension
    {
        [System.Serializable]
        public class Metadata
        {
            public Node node;
            public float floatValue;
            public int intValue;
            public Color colorValue = Color.white;
        }

        public List<Metadata> metadata = new List<Metadata>();

        public override void OnValidate()
        {
            base.OnValidate();
            InitializeData();
        }

        private void InitializeData()
        {
            // With no spline assigned, the metadata list is left as it is.
            if (!spline)
            {
                return;
            }

            foreach (var node in spline.nodes)
            {
                var nodeExists = false;
                // Entries are matched by node reference; entries for nodes no longer on the spline
                // are kept, not removed.
                foreach (var mdata in metadata)
                {
                    if (mdata.node == node)
                    {
                        nodeExists = true;
                    }
                }

                if (!nodeExists)
                {
                    // A new entry starts with zero float and int values and a white colour.
                    Metadata data = new Metadata();
                    data.node = node;
                    metadata.Add(data);
                }
            }
        }
    }
}
