/*
 * Extrudes a flat ribbon along the spline. Each node contributes two vertices spread across its
 * Width, and each pair of consecutive nodes forms a quad of two triangles. The UVs put a node's
 * two vertices at v 0.05 and 0.95, with u taken from the base class's GetUVX.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Extrusion
{
    public class PlaneEXS : ExtrusionShape
    {
        protected override int VerticesPerPoint { get { return 2; } }

        public override Vector3[] SetVertices(List<SplineNode> nodes, Vector3 meshAxis)
        {
            Vector3[] vertices = new Vector3[nodes.Count * VerticesPerPoint]; // This shape will always have two vertices per point.

            // Populate vertices by taking each node position and adding a position left and right of it
            for (int i = 0; i < nodes.Count; i++)
            {
                float[] widthModifiers = new float[2] { nodes[i].Width * -.5f, nodes[i].Width * .5f };
                // When not generating from the middle, the ribbon runs from the node to one side
                // only, so a width of 4 gives offsets 0 and 4 instead of -2 and 2.
                if (!GenerateFromMiddle)
                    widthModifiers = new float[2] { 0, nodes[i].Width };
                // Rotating ForwardDir by -90 degrees about world up gives the sideways direction
                // along which the width offsets are applied.
                Vector3 perpendicular = Quaternion.AngleAxis(-90, Vector3.up) * nodes[i].ForwardDir;
                int vertIdx = i * VerticesPerPoint;

                for (int j = 0; j < 2; j++)
                {
                    int currentIdx = vertIdx + j;
                    vertices[currentIdx] = nodes[i].Position + perpendicular * widthModifiers[j];
                }
            }

            return vertices;
        }

        public override int[] SetTriangles(List<SplineNode> nodes)
        {
            int[] triangles = new int[nodes.Count * TrianglesPerVertex]; // This shape will always have two triangles, 3 vectors each, so 6 per point.

            // The last node has no following pair, so the loop stops one short. Quad i uses
            // vertices 2i to 2i+3; for i=1 that is triangles (2,4,5) and (5,3,2).
            for (int i = 0; i < nodes.Count - 1; i++)
            {
                int triIdx = i * TrianglesPerVertex;
                int vertIdx = i * VerticesPerPoint;
                triangles[triIdx] = vertIdx;
                triangles[triIdx + 1] = vertIdx + 2;
                triangles[triIdx + 2] = vertIdx + 3;
                triangles[triIdx + 3] = vertIdx + 3;
                triangles[triIdx + 4] = vertIdx + 1;
                triangles[triIdx + 5] = vertIdx;
            }

            return triangles;
        }

        public override Vector2[] SetUVs(List<SplineNode> nodes)
        {
            Vector2[] uvs = new Vector2[nodes.Count * VerticesPerPoint];

            float[] uvX = GetUVX(uvs.Length, nodes);

            float[] uvY = new float[uvs.Length];
            for (int i = 0; i < uvs.Length; i += VerticesPerPoint)
            {
                // The left vertex of each node gets v 0.05 and the right one 0.95.
                uvY[i] = .05f;
                uvY[i + 1] = .95f;
            }

            for (int i = 0; i < uvs.Length; i++)
                uvs[i] = new Vector2(uvX[i], uvY[i]);

            return uvs;
        }
    }
}
