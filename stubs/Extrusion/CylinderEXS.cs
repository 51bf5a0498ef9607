// Stands in for the Extrusion plug-in's CylinderEXS: a tube of NumberOfEdges sides around the nodes, built beside PlaneEXS on ExtrusionShape.
using System.Collections.Generic;
using UnityEngine;

namespace Extrusion
{
    public class CylinderEXS : ExtrusionShape
    {
        private int NumberOfEdges { get { return VerticesPerPoint - 1; } }

        /// <summary>
        /// Each ring holds one vertex per edge plus a copy of the first, so the UVs wrap once
        /// around without a seam running back over the ring.
        /// </summary>
        public override void CylinderSetup(int numberOfEdges)
        {
            VerticesPerPoint = numberOfEdges + 1;
        }

        public override Vector3[] SetVertices(List<SplineNode> nodes, Vector3 meshAxis)
        {
            Vector3[] vertices = new Vector3[nodes.Count * VerticesPerPoint];

            // Each ring lies across the node's forward direction, starting from its right and
            // turning towards its up. The callers give the tube's radius as the node width.
            for (int i = 0; i < nodes.Count; i++)
            {
                for (int j = 0; j < VerticesPerPoint; j++)
                {
                    float angle = 2f * Mathf.PI * j / NumberOfEdges;
                    Vector3 offset = nodes[i].RightDir * Mathf.Cos(angle) + nodes[i].UpDir * Mathf.Sin(angle);
                    vertices[i * VerticesPerPoint + j] = nodes[i].Position + offset * nodes[i].Width;
                }
            }

            return vertices;
        }

        public override int[] SetTriangles(List<SplineNode> nodes)
        {
            int segments = Mathf.Max(nodes.Count - 1, 0);
            int[] triangles = new int[segments * NumberOfEdges * TrianglesPerVertex];

            // One quad per edge between each ring and the next. The winding faces inwards, so
            // GenerateMesh with flipNormals turns the tube to face outwards.
            int triIdx = 0;
            for (int i = 0; i < segments; i++)
            {
                for (int j = 0; j < NumberOfEdges; j++)
                {
                    int vertIdx = i * VerticesPerPoint + j;
                    int nextRingIdx = vertIdx + VerticesPerPoint;
                    triangles[triIdx] = vertIdx;
                    triangles[triIdx + 1] = nextRingIdx;
                    triangles[triIdx + 2] = vertIdx + 1;
                    triangles[triIdx + 3] = vertIdx + 1;
                    triangles[triIdx + 4] = nextRingIdx;
                    triangles[triIdx + 5] = nextRingIdx + 1;
                    triIdx += TrianglesPerVertex;
                }
            }

            return triangles;
        }

        public override Vector2[] SetUVs(List<SplineNode> nodes)
        {
            Vector2[] uvs = new Vector2[nodes.Count * VerticesPerPoint];

            float[] uvX = GetUVX(uvs.Length, nodes);

            // v runs from 0 to 1 once around each ring.
            for (int i = 0; i < uvs.Length; i++)
                uvs[i] = new Vector2(uvX[i], (float)(i % VerticesPerPoint) / NumberOfEdges);

            return uvs;
        }

        /// <summary>
        /// The base step assumes two vertices a point; here it is one step a ring.
        /// </summary>
        protected override float[] UVX_Stretched(int uvTotal, float distanceMultiplier)
        {
            float[] uvX = new float[uvTotal];
            float cachedDist = distanceMultiplier / (uvTotal / VerticesPerPoint);

            for (int i = 0; i < uvX.Length; i++)
                uvX[i] = (i / VerticesPerPoint) * cachedDist;

            return uvX;
        }

        /// <summary>
        /// Around a tube v already stretches across, so u follows the distance along the nodes.
        /// </summary>
        protected override float[] UVX_StretchedDistance(int uvTotal, List<SplineNode> nodes, float distanceMultiplier)
        {
            return UVX_ByDistance(uvTotal, nodes, distanceMultiplier);
        }
    }
}
