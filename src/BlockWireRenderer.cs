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
}
