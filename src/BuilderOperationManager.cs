/*
 * Each undoable step is a list of Operation records kept on one of two stacks. PerformUndo pops a
 * step, reverses its operations last to first through BlockBuilder, and moves the step to the redo
 * stack. PerformRedo replays a step first to last and moves it back. Each change to the stacks
 * raises one of the three events with the new step counts. While a group is open, operations
 * collect in it and nothing is pushed, so they cannot be undone until FinishGrouping runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Undo and redo for the Build scene. Operations recorded between StartGrouping and
/// FinishGrouping undo as one step; one recorded outside a group is a step of its own. A new step
/// clears what could be redone. Undo and redo call BlockBuilder back to change the blocks.
/// </summary>
public class BuilderOperationManager : MonoSingleton<BuilderOperationManager>
{
    /// <summary>
    /// The events start with empty handlers, so they can be raised with no null check even when
    /// nobody has subscribed.
    /// </summary>
    public static Action<int, int> OnUndo = (undoCount, redoCount) => { };
    public static Action<int, int> OnRedo = (undoCount, redoCount) => { };
    public static Action<int, int> OnRecord = (undoCount, redoCount) => { };

    enum Kind
    {
        ADD,
        DELETE,
        MOVE,
        ROTATE,
        COLOR,
    }

    /// <summary>
    /// The block as it is after the operation, and what it was before.
    /// </summary>
    class Operation
    {
        public Kind kind;
        /// <summary>
        /// block holds the block's state after the operation. Only the before field matching kind
        /// is set; the other before fields keep their defaults.
        /// </summary>
        public BuilderOperationBlock block;
        public Vector3 beforePosition;
        public Quaternion beforeRotation;
        public Color beforeColor;
    }

    private Stack<List<Operation>> undoStack = new Stack<List<Operation>>();
    private Stack<List<Operation>> redoStack = new Stack<List<Operation>>();
    /// <summary>
    /// Null while no group is open. StartGrouping leaves an already open group as it is, so a
    /// second start before the finish joins the same step.
    /// </summary>
    private List<Operation> group;

    public bool IsOperating
    {
        get { return group != null; }
    }

    public int UndoOperationCount
    {
        get { return undoStack.Count; }
    }

    public int RedoOperationCount
    {
        get { return redoStack.Count; }
    }

    public void StartGrouping()
    {
        if (group == null)
        {
            group = new List<Operation>();
        }
    }

    public void FinishGrouping()
    {
        // An empty group is dropped rather than pushed, so a grouping with nothing recorded adds
        // no step and leaves the redo stack intact.
        List<Operation> finished = group;
        group = null;
        if (finished != null && finished.Count > 0)
        {
            Push(finished);
        }
    }

    public void RecordOperationAdd(Block block)
    {
        Record(new Operation { kind = Kind.ADD, block = new BuilderOperationBlock(block) });
    }

    public void RecordOperationDelete(Block block)
    {
        Record(new Operation { kind = Kind.DELETE, block = new BuilderOperationBlock(block) });
    }

    public void RecordOperationMove(Block block, Vector3 beforePosition)
    {
        Record(new Operation { kind = Kind.MOVE, block = new BuilderOperationBlock(block), beforePosition = beforePosition });
    }

    public void RecordOperationRotate(Block block, Quaternion beforeRotation)
    {
        Record(new Operation { kind = Kind.ROTATE, block = new BuilderOperationBlock(block), beforeRotation = beforeRotation });
    }

    public void RecordOperationColor(Block block, Color beforeColor)
    {
        Record(new Operation { kind = Kind.COLOR, block = new BuilderOperationBlock(block), beforeColor = beforeColor });
    }

    public void PerformUndo()
    {
        if (undoStack.Count == 0)
        {
            return;
        }
        List<Operation> step = undoStack.Pop();
        // Reverse order matters within a step. For example, an add followed by a move of that
        // block undoes the move first and only then deletes the block.
        for (int i = step.Count - 1; i >= 0; i--)
        {
            Undo(step[i]);
        }
        redoStack.Push(step);
        OnUndo(UndoOperationCount, RedoOperationCount);
    }

    public void PerformRedo()
    {
        if (redoStack.Count == 0)
        {
            return;
        }
        List<Operation> step = redoStack.Pop();
        foreach (Operation operation in step)
        {
            Redo(operation);
        }
        undoStack.Push(step);
        OnRedo(UndoOperationCount, RedoOperationCount);
    }

    void Record(Operation operation)
    {
        if (group != null)
        {
            group.Add(operation);
        }
        else
        {
            Push(new List<Operation> { operation });
        }
    }

    void Push(List<Operation> step)
    {
        undoStack.Push(step);
        // A new step clears redo, because the redo steps were recorded against a state that no
        // longer exists.
        redoStack.Clear();
        OnRecord(UndoOperationCount, RedoOperationCount);
    }

    void Undo(Operation operation)
    {
        BlockBuilder builder = BlockBuilder.Instance;
        BuilderOperationBlock block = operation.block;
        switch (operation.kind)
        {
        case Kind.ADD:
            builder.DeleteBlockByOperation(block);
            break;
        case Kind.DELETE:
            builder.AddBlockByOperation(block);
            break;
        case Kind.MOVE:
            builder.MoveBlockByOperation(block, operation.beforePosition);
            break;
        case Kind.ROTATE:
            builder.RotateBlockByOperation(block, operation.beforeRotation);
            break;
        case Kind.COLOR:
            builder.ColorBlockByOperation(block, operation.beforeColor);
            break;
        }
    }

    void Redo(Operation operation)
    {
        BlockBuilder builder = BlockBuilder.Instance;
        BuilderOperationBlock block = operation.block;
        switch (operation.kind)
        {
        case Kind.ADD:
            builder.AddBlockByOperation(block);
            break;
        case Kind.DELETE:
            builder.DeleteBlockByOperation(block);
            break;
        case Kind.MOVE:
            // This mirrors the undo call, which passes the after-state block and the before
            // position. Here a copy of the block set at its before position is passed with the
            // after position, block.position.
            builder.MoveBlockByOperation(new BuilderOperationBlock(block, operation.beforePosition), block.position);
            break;
        case Kind.ROTATE:
            // Rotate and colour redo take their after values from block itself, since Operation
            // keeps only the before values separately.
            builder.RotateBlockByOperation(block, block.rotation);
            break;
        case Kind.COLOR:
            builder.ColorBlockByOperation(block, block.color);
            break;
        }
    }
}
