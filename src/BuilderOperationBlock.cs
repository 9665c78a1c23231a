using UnityEngine;

/// <summary>
/// What an undoable operation remembers of a block.
/// </summary>
public class BuilderOperationBlock
{
    public int blockId;
    public Vector3 position;
    public Quaternion rotation;
    public Color color;

    public BuilderOperationBlock(Block block)
    {
        blockId = block.id;
        position = block.transform.position;
        rotation = block.transform.rotation;
        color = block.color;
    }

    /// <summary>
    /// The same block at another place.
    /// </summary>
    public BuilderOperationBlock(BuilderOperationBlock block, Vector3 position)
    {
        blockId = block.blockId;
        this.position = position;
        rotation = block.rotation;
        color = block.color;
    }
}
