// Stand-in for UnityEngine.Splines.SplineMesh: extrudes splines into a tube mesh.
using System;
using System.Collections.Generic;
using Unity.Mathematics;

namespace UnityEngine.Splines
{
    public static class SplineMesh
    {
        // A ring of `sides` vertices every 1/segmentsPerUnit along each spline between range.x and range.y
        // (spline parameters); uv.x runs around the tube, uv.y along it in metres.
        public static void Extrude<T>(IReadOnlyList<T> splines, Mesh mesh, float radius, int sides, float segmentsPerUnit,
            bool capped, float2 range) where T : ISpline
        {
            // Capped extrusion throws here, while Unity closes both ends of the tube.
            if (capped) throw new NotSupportedException("SplineMesh.Extrude with caps");
            var vertices = new List<Vector3>();
            var normals = new List<Vector3>();
            var uvs = new List<Vector2>();
            var triangles = new List<int>();
            foreach (var spline in splines)
            {
                if (spline.Count < 2) continue;
                float length = spline.GetLength();
                int segments = Math.Max((int)MathF.Ceiling(length * Math.Abs(range.y - range.x) * segmentsPerUnit), 1);
                for (int i = 0; i <= segments; i++)
                {
                    float t = Mathf.Lerp(range.x, range.y, i / (float)segments);
                    spline.Evaluate(t, out float3 pos, out float3 tangent, out float3 up);
                    Quaternion rot = Quaternion.LookRotation(tangent, up);
                    int ring = vertices.Count;
                    for (int n = 0; n < sides; n++)
                    {
                        float angle = n * 2f * MathF.PI / sides;
                        Vector3 dir = rot * new Vector3(MathF.Cos(angle), MathF.Sin(angle), 0f);
                        vertices.Add((Vector3)pos + dir * radius);
                        normals.Add(dir);
                        uvs.Add(new Vector2(n / (float)sides, t * length));
                        if (i == 0) continue;
                        int a = ring - sides + n, b = ring - sides + (n + 1) % sides;
                        int c = ring + n, d = ring + (n + 1) % sides;
                        triangles.AddRange(new[] { a, b, d, a, d, c });
                    }
                }
            }
            mesh.Clear();
            mesh.vertices = vertices.ToArray();
            mesh.normals = normals.ToArray();
            mesh.uv = uvs.ToArray();
            mesh.triangles = triangles.ToArray();
            mesh.RecalculateBounds();
        }
    }
}
