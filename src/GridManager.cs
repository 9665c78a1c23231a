using UnityEngine;

/// <summary>
/// The building grid: a unit is one block cell (BlockHelper.ATOMICITY); positions snap to whole
/// cells. gridLength is the grid's fine step, a quarter cell: a point moved by it stays in its
/// cell. The building area is WorldSize.
/// </summary>
public class GridManager : MonoSingleton<GridManager>
{
    public static float gridLength = 0.0625f;

    public Vector3 WorldSize = new Vector3(6f, 4f, 10f);

    /// <summary>
    /// The cell index of a world position.
    /// </summary>
    public Vector3 WorldToUnit(Vector3 position)
    {
        float cell = BlockHelper.ATOMICITY;
        return new Vector3(Mathf.Round(position.x / cell), Mathf.Round(position.y / cell), Mathf.Round(position.z / cell));
    }

    /// <summary>
    /// A world position snapped to the nearest cell.
    /// </summary>
    public Vector3 WorldToGrid(Vector3 position)
    {
        return WorldToUnit(position) * BlockHelper.ATOMICITY;
    }
}
