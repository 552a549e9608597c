// Small working replacement for the vegetation package's mask (AwesomeTechnologies.VegetationMask), not
// the package itself. Nodes are edited in order, and UpdateVegetationMask applies them as the mask's area.
using System.Collections.Generic;
using UnityEngine;

namespace AwesomeTechnologies
{
    public class VegetationMask : MonoBehaviour
    {
        readonly List<Vector3> editedNodes = new List<Vector3>();

        /// <summary>The area the mask covers, as last applied by UpdateVegetationMask.</summary>
        public List<Vector3> Nodes { get; private set; } = new List<Vector3>();

        public void ClearNodes() => editedNodes.Clear();

        public void AddNodeToEnd(Vector3 position) => editedNodes.Add(position);

        public void UpdateVegetationMask() => Nodes = new List<Vector3>(editedNodes);
    }
}
