using UnityEngine;

/// <summary>
/// The building grid: cells of gridLength (one block cell, BlockHelper.ATOMICITY) inside a
/// building area of WorldSize.
/// </summary>
public class GridManager : MonoSingleton<GridManager>
{
    public static float gridLength = 0.25f;

    public Vector3 WorldSize = new Vector3(6f, 4f, 10f);

    /// <summary>
    /// The cell index of a world position.
    /// </summary>
    public Vector3 WorldToUnit(Vector3 position)
    {
        return new Vector3(Mathf.Round(position.x / gridLength), Mathf.Round(position.y / gridLength), Mathf.Round(position.z / gridLength));
    }

    /// <summary>
    /// A world position snapped to the nearest cell.
    /// </summary>
    public Vector3 WorldToGrid(Vector3 position)
    {
        return WorldToUnit(position) * gridLength;
    }
}
