/*
 * Combine walks every MeshFilter under the target, itself included. It gives each mesh per-vertex
 * colours when they are missing and maps it into the target's local space. Everything is merged
 * into one new mesh. The two public calls differ only in whether the colours are kept.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Joins the meshes under a transform into one mesh in that transform's space.
/// </summary>
public static class MeshUtil
{
    public static Mesh CombineChildren(Transform target)
    {
        Mesh mesh = Combine(target);
        // Assigning an empty array removes the colours that Combine gave the mesh.
        mesh.colors = new Color[0];
        return mesh;
    }

    /// <summary>
    /// Keeps vertex colours; a mesh without them takes its renderer's colour.
    /// </summary>
    public static Mesh CombineChildren2(Transform target)
    {
        return Combine(target);
    }

    static Mesh Combine(Transform target)
    {
        var combine = new List<CombineInstance>();
        foreach (MeshFilter filter in target.GetComponentsInChildren<MeshFilter>())
        {
            // A filter with no mesh adds nothing.
            if (filter.sharedMesh == null)
            {
                continue;
            }
            Mesh source = filter.sharedMesh;
            // A mesh whose colour count does not match its vertices gets one colour per vertex.
            // The colour comes from its renderer, or white without a renderer.
            if (source.colors.Length != source.vertexCount)
            {
                Renderer renderer = filter.GetComponent<Renderer>();
                Color color = renderer != null ? renderer.material.color : Color.white;
                Color[] colors = new Color[source.vertexCount];
                for (int i = 0; i < colors.Length; i++)
                {
                    colors[i] = color;
                }
                // The copy carries only vertices, triangles, uv and colours, so the shared mesh
                // itself is left unchanged.
                source = new Mesh { vertices = source.vertices, triangles = source.triangles, uv = source.uv, colors = colors };
            }
            combine.Add(new CombineInstance {
                mesh = source,
                transform = target.worldToLocalMatrix * filter.transform.localToWorldMatrix
            });
        }
        Mesh mesh = new Mesh();
        mesh.CombineMeshes(combine.ToArray());
        mesh.RecalculateBounds();
        // Normals are rebuilt because the coloured copies carry none.
        mesh.RecalculateNormals();
        return mesh;
    }
}
