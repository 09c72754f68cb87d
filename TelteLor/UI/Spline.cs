/*
 * Rebuilds the strip mesh in LateUpdate only after MarkUpdateMesh has been called. It samples
 * steps points per segment between consecutive points, and offsets each sample by half the width
 * along local y rather than across the curve.
 */
using UnityEngine;

namespace TelteLor.UI
{
    // A flat strip of width along a Catmull-Rom curve through points.
    public class Spline : MonoBehaviour
    {
        public Vector3[] points;
        public float width = 0.05f;
        public int steps = 8;

        bool update_mesh;

        public void MarkUpdateMesh()
        {
            update_mesh = true;
        }

        void LateUpdate()
        {
            if (update_mesh == false)
                return;
            // Cleared before the point check, so with fewer than two points the previous mesh
            // stays until the next mark.
            update_mesh = false;

            MeshFilter mf = GetComponent<MeshFilter>();
            if (points == null || points.Length < 2)
                return;

            // Samples per segment plus the final point: 3 points with steps 8 give 17 samples, 34
            // vertices and 96 triangle indices.
            int count = (points.Length - 1) * steps + 1;
            Vector3[] vertices = new Vector3[count * 2];
            int[] triangles = new int[(count - 1) * 6];
            Vector3 half = new Vector3(0, width * 0.5f, 0);
            for (int i = 0; i < count; i++)
            {
                // The last sample clamps to the final segment with t = 1, which lands exactly on
                // the last point.
                int seg = Mathf.Min(i / steps, points.Length - 2);
                Vector3 p = CatmullRom(seg, (i - seg * steps) / (float)steps);
                vertices[i * 2] = p - half;
                vertices[i * 2 + 1] = p + half;
                if (i == count - 1)
                    break;
                int t = i * 6, v = i * 2;
                triangles[t] = v; triangles[t + 1] = v + 1; triangles[t + 2] = v + 2;
                triangles[t + 3] = v + 1; triangles[t + 4] = v + 3; triangles[t + 5] = v + 2;
            }

            Mesh mesh = new Mesh();
            mesh.vertices = vertices;
            mesh.triangles = triangles;
            mf.sharedMesh = mesh;
        }

        Vector3 CatmullRom(int seg, float t)
        {
            // End segments repeat the first or last point as the missing neighbour.
            Vector3 p0 = points[Mathf.Max(seg - 1, 0)];
            Vector3 p1 = points[seg];
            Vector3 p2 = points[seg + 1];
            Vector3 p3 = points[Mathf.Min(seg + 2, points.Length - 1)];
            return 0.5f * (2 * p1 + (p2 - p0) * t + (2 * p0 - 5 * p1 + 4 * p2 - p3) * t * t + (3 * p1 - p0 - 3 * p2 + p3) * t * t * t);
        }
    }
}
