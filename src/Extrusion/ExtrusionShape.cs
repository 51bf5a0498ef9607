/*
 * Builds a Unity mesh from a list of spline nodes. GenerateMesh creates the mesh and fills its
 * vertices, triangles and UVs through overridable methods; the base versions return empty arrays,
 * so a subclass supplies the geometry. It can then reverse the triangle winding, and finally
 * recalculates bounds and normals. GetUVX picks the u coordinates according to TextureMode, and
 * each node's value is repeated across VerticesPerPoint consecutive entries, so subclasses must
 * lay out their vertices node by node.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Extrusion
{
    public class ExtrusionShape
    {
        // Whether the mesh should extrude from its center, or its edge.
        public bool GenerateFromMiddle = true;

        public TextureMode TextureMode;
        public float TextureScale = 1f; // Use this to increase or decrease the size of UV progression

        protected const int TrianglesPerVertex = 6;

        // Half a circle will extrude less triangles than a full circle.
        protected virtual int VerticesPerPoint { get; set; }

        public virtual void CylinderSetup(int numberOfEdges)
        {
        }

        // Function will return a new mesh, and call all functions to fill the mesh with triangles, uv's, vertices, etc.
        public virtual Mesh GenerateMesh(List<SplineNode> nodes, bool flipNormals, Vector3 meshAxis)
        {
            Mesh mesh = new Mesh();

            // Vertices are assigned before triangles because Unity checks triangle indices against
            // the mesh's current vertex count.
            mesh.vertices = SetVertices(nodes, meshAxis);
            mesh.triangles = SetTriangles(nodes);
            mesh.uv = SetUVs(nodes);

            if (flipNormals)
                FlipNormals(mesh);

            mesh.RecalculateBounds();
            mesh.RecalculateNormals();

            return mesh;
        }

        public virtual Vector3[] SetVertices(List<SplineNode> nodes, Vector3 meshAxis)
        {
            return new Vector3[0];
        }

        public virtual int[] SetTriangles(List<SplineNode> nodes)
        {
            return new int[0];
        }

        public virtual Vector2[] SetUVs(List<SplineNode> nodes)
        {
            return new Vector2[0];
        }

        public void FlipNormals(Mesh mesh)
        {
            Vector3[] normals = mesh.normals;
            for (int i = 0; i < normals.Length; i++)
            {
                normals[i] = -normals[i];
                mesh.normals = normals;
            }

            // Swapping the first two indices of each triangle reverses its winding, so the face
            // points the other way; for example (0,2,3) becomes (2,0,3).
            for (int m = 0; m < mesh.subMeshCount; m++)
            {
                int[] triangles = mesh.GetTriangles(m);
                for (int i = 0; i < triangles.Length; i += 3)
                {
                    int temp = triangles[i];
                    triangles[i] = triangles[i + 1];
                    triangles[i + 1] = temp;
                }

                mesh.SetTriangles(triangles, m);
            }
        }

        /// <summary>
        /// Any TextureMode not listed in the switch falls through and returns null.
        /// </summary>
        protected virtual float[] GetUVX(int uvTotal, List<SplineNode> nodes)
        {
            switch (TextureMode)
            {
                case TextureMode.Distance:
                    return UVX_ByDistance(uvTotal, nodes, TextureScale);
                case TextureMode.Stretched:
                    return UVX_Stretched(uvTotal, TextureScale);
                case TextureMode.StretchedDistance:
                    return UVX_StretchedDistance(uvTotal, nodes, TextureScale);
            }

            return null;
        }

        protected float[] UVX_ByDistance(int uvTotal, List<SplineNode> nodes, float distanceMultiplier)
        {
            float[] uvX = new float[uvTotal];
            float distanceCtr = 0f;

            // Each entry k holds the running total of DistanceToPreviousNode up to node k, which
            // is the path length from the first node.
            List<float> cachedDistances = new List<float>();
            for (int i = 0; i < nodes.Count; i++)
            {
                float dist = nodes[i].DistanceToPreviousNode;
                distanceCtr += dist;
                cachedDistances.Add(distanceCtr);
            }

            int distIdx = 0;
            // uvTotal must equal nodes.Count times VerticesPerPoint, because each group of
            // VerticesPerPoint entries reads the next cached distance. With a multiplier of 0.5
            // and node gaps of 0, 10 and 10, the groups get 0, 5 and 10.
            for (int i = 0; i < uvX.Length; i += VerticesPerPoint)
            {
                float dist = cachedDistances[distIdx] * distanceMultiplier;
                for (int o = 0; o < VerticesPerPoint; o++) uvX[i + o] = dist; // uv x value: 0, 0 | 10, 10 | 20, 20 | 30, 30
                distIdx++;
            }

            return uvX;
        }

        protected virtual float[] UVX_Stretched(int uvTotal, float distanceMultiplier)
        {
            float[] uvX = new float[uvTotal];
            float distanceCtr = 0f;
            // Dividing by half of uvTotal gives the node count only when there are two vertices
            // per point. For example, 5 nodes give 10 entries, so a multiplier of 2 yields a step
            // of 0.4 and the last node ends at 1.6.
            float cachedDist = distanceMultiplier / (uvTotal * .5f);

            for (int i = 0; i < uvX.Length; i += VerticesPerPoint)
            {
                for (int o = 0; o < VerticesPerPoint; o++) uvX[i + o] = distanceCtr; // uv x value: 0, 0 | .2, .2 | .4, .4 | .6, .6 
                distanceCtr += cachedDist;
            }

            return uvX;
        }

        protected virtual float[] UVX_StretchedDistance(int uvTotal, List<SplineNode> nodes,
            float distanceMultiplier)
        {
            return new float[uvTotal];
        }
    }
}
