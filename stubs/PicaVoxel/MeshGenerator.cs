// Stand-in for PicaVoxel's greedy mesher: it hands the mesh back unchanged (no voxel reduction).
using System.Collections.Generic;
using UnityEngine;

namespace PicaVoxel
{
    public struct Voxel
    {
        public byte Value;
        public Color32 Color;
    }

    public static class MeshGenerator
    {
        public static void GenerateGreedy(List<Vector3> vertices, List<Vector2> uvs, List<Color32> colors, List<int> indexes,
            ref Vector3[] vertArray, ref Vector2[] uvArray, ref Color32[] colorArray, ref int[] indexArray, ref Voxel[] voxels,
            float voxelSize, float overlapAmount, int xOffset, int yOffset, int zOffset, int xSize, int ySize, int zSize,
            int ub0, int ub1, int ub2, float selfShadeIntensity)
        {
            // Only copies the lists; unlike PicaVoxel, the voxels and size arguments are ignored.
            vertArray = vertices.ToArray();
            uvArray = uvs.ToArray();
            colorArray = colors.ToArray();
            indexArray = indexes.ToArray();
        }
    }
}
