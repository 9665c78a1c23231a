/// <summary>
/// Keeps the building toolbar in step with the builder. The button for the active build mode is
/// made non-interactable to mark it as current, and undo and redo are enabled only while their
/// counts are above zero. Between OnEnable and OnDisable it listens to BlockBuilder's mode-change
/// event and to BuilderOperationManager's undo, redo and record events. Start seeds undo and redo
/// from the manager's current counts.
/// </summary>
public class UIBuildingManager : MonoInstance<UIBuildingManager> {
    public UnityEngine.UI.Button addButton;
    public UnityEngine.UI.Button deleteButton;
    public UnityEngine.UI.Button selectButton;
    public UnityEngine.UI.Button inventoryButton;
    public UnityEngine.UI.Button colorButton;
    public UnityEngine.UI.Image colorButtonSprite;
    public UnityEngine.UI.Button undoButton;
    public UnityEngine.UI.Button redoButton;

    public UIBuildingManager() {}
    protected void Awake(){
        base.Awake ();
    }

    /// <summary>
    /// Subscribing here and removing the same handlers in OnDisable keeps the static events from
    /// calling into a disabled or destroyed toolbar.
    /// </summary>
    private void OnEnable () {
        BlockBuilder.OnBuildModeChanged += OnBuildingModeChanged;

        BuilderOperationManager.OnUndo += OnOperationUndoRedo; 
        BuilderOperationManager.OnRedo += OnOperationUndoRedo;
        BuilderOperationManager.OnRecord += OnOperationUndoRedo;
    }

    private void OnDisable () {
        BlockBuilder.OnBuildModeChanged -= OnBuildingModeChanged;

        BuilderOperationManager.OnUndo -= OnOperationUndoRedo; 
        BuilderOperationManager.OnRedo -= OnOperationUndoRedo;
        BuilderOperationManager.OnRecord -= OnOperationUndoRedo;
    }
    
    // Use this for initialization
    private void Start () {
        // The events report only later changes, so the first undo and redo state is read directly
        // from the operation counts.
        if (BuilderOperationManager.Instance.UndoOperationCount > 0) {
            undoButton.interactable = true;
        } else {
            undoButton.interactable = false;
        }

        if (BuilderOperationManager.Instance.RedoOperationCount > 0) {
            redoButton.interactable = true;
        } else {
            redoButton.interactable = false;
        }
    }
    
    // Update is called once per frame
    private void Update () {
    }

    public static void SelectColor(){
    }

    public void OnColorChanged(){
    }

    public static void ResetButtons(){
        // ResetButtons is static and reaches the buttons through the shared instance. Undo and
        // redo are left out, so a mode change never alters them, and unassigned entries are
        // skipped by the check below.
        UnityEngine.UI.Button[] buttons = new UnityEngine.UI.Button[]{ 
            instance.addButton, 
            instance.deleteButton, 
            instance.selectButton,
            instance.inventoryButton,
            instance.colorButton
        };

        foreach(UnityEngine.UI.Button button in buttons){
            if(button){
                button.interactable = true;
            }
        }
    }

    public void OnBuildingModeChanged(BlockBuilder.BuildMode mode){
        // Every mode button is first made interactable, then the one matching the mode is
        // disabled. COLOR disables none, and SELECT and MOVE both mark the select button.
        ResetButtons();

        switch(mode){
            case BlockBuilder.BuildMode.ADD:
                addButton.interactable = false;
            break;
            case BlockBuilder.BuildMode.COLOR:
            break;
            case BlockBuilder.BuildMode.DELETE:
                deleteButton.interactable = false;
            break;
            case BlockBuilder.BuildMode.SELECT:
            case BlockBuilder.BuildMode.MOVE:
                selectButton.interactable = false;
            break;
        }
    }

    public void OnOperationUndoRedo(int undoCount, int redoCount){
        // Each button follows its own count; for example, undoCount 2 and redoCount 0 enable undo
        // and disable redo.
        if (undoCount > 0) {
            undoButton.interactable = true;
        } else {
            undoButton.interactable = false;
        }

        if (redoCount > 0) {
            redoButton.interactable = true;
        } else {
            redoButton.interactable = false;
        }
    }
}
