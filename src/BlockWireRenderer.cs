using UnityEngine;

/// <summary>
/// Outline box drawn around the building area or the chosen block, on the main camera.
/// </summary>
public class BlockWireRenderer : MonoBehaviour
{
    public Vector3 position;
    public Vector3 size = Vector3.one;
    public Vector3 center;
    public bool isVisible;
    public Color color = Color.white;

    /// <summary>
    /// The box's corners in world space, as the outline joins them.
    /// </summary>
    public Vector3[] Corners
    {
        get
        {
            Vector3[] corners = new Vector3[8];
            Vector3 half = size * 0.5f;
            for (int i = 0; i < 8; i++)
            {
                corners[i] = position + center + new Vector3((i & 1) == 0 ? -half.x : half.x, (i & 2) == 0 ? -half.y : half.y, (i & 4) == 0 ? -half.z : half.z);
            }
            return corners;
        }
    }
}
