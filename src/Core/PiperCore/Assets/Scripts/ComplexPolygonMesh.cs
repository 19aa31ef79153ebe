using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

// Class to parse a Wavefront .obj file into C# classes
public class ComplexPolygonMesh
{
    public List<Vector3> vertices = new List<Vector3>();
    public List<List<Int16>> faces = new List<List<Int16>>();

    /// <summary>
    /// Only lines starting with "v " (vertex) or "f" (face) are read; other lines are skipped.
    /// Fields are split on single spaces.
    /// </summary>
    public void loadFromObjString(String objString)
    {
        foreach (String line in objString.Split('\n'))
        {
            if (line.StartsWith("v ")) // Vertex
            {
                String[] lineParts = line.Split(' ');
                vertices.Add(new Vector3(
                    float.Parse(lineParts[1], CultureInfo.InvariantCulture),
                    float.Parse(lineParts[2], CultureInfo.InvariantCulture),
                    float.Parse(lineParts[3], CultureInfo.InvariantCulture)
                ));
            }
            else if (line.StartsWith("f")) // Face
            {
                List<Int16> faceVertices = new List<Int16>();
                // The face list is added before it is filled, so faces keep the order in which
                // they appear in the file.
                faces.Add(faceVertices);

                String[] lineParts = line.Split(' ');
                for (int i = 1; i < lineParts.Length; i++)
                {
                    // OBJ indices start at 1, so 1 is subtracted. Only the part before the first
                    // '/' is kept, so "7/2/3" becomes vertex 6. The Int16 cast limits a face to
                    // the first 32768 vertices.
                    faceVertices.Add((Int16)(int.Parse(lineParts[i].Split('/')[0], CultureInfo.InvariantCulture) - 1));
                }
            }
        }

        // Flip the z axis as it comes out backwards compared to how Im using everything
        // And I dont want to change it everywhere
        for (int i = 0; i < vertices.Count; i++)
        {
            Vector3 v = vertices[i];
            v.z = -v.z;
            vertices[i] = v;
        }
    }
}
