/*
 * Runs the block-building editor scene. It turns single-finger touches into add, move, delete and
 * color actions on blocks parented under an 'Artifact' GameObject, keeps a grid occupancy model in
 * step with those objects, and feeds car parameters, mass and size to UI panels. Touch events pass
 * through TouchManagerChanged, which records the phase and a drag direction, drops input while any
 * panel is open, and dispatches by buildMode to DetectBuilding, DetectMove, DetectDeleting or
 * DetectColoring. Every placement change goes through AddBlockEntity and RemoveBlockEntity, which
 * keep blocks, blockCells and usedUnitPositions consistent. Each gesture is bracketed by
 * StartGrouping and FinishGrouping on BuilderOperationManager, and the *ByOperation methods replay
 * recorded operations.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using TouchScript;
using TouchScript.Gestures;


/// <summary>
/// Singleton through MonoInstance&lt;BlockBuilder&gt;. Start must create or load the artifact
/// before the camera distance is derived from its size, and only then does isInit let touches
/// through.
/// </summary>
public class BlockBuilder : MonoInstance<BlockBuilder> {

  #region Enum & Const
  /// <summary>
  /// SELECT has no handler in the touch switch, and the "SelectButton" handler enters MOVE instead.
  /// </summary>
  public enum BuildMode {
    SELECT, MOVE, ADD, DELETE, COLOR
  };
  /// <summary>
  /// Caps on tyre and weapon counts. They are checked against artifactParameter.NumOfTire and
  /// NumOfWeapon before every add, both on the initial tap and for each block during a drag.
  /// </summary>
  private const int MAX_TIRE_NUM = 20;
  private const int MAX_WEAPON_NUM = 20;
  /// <summary>
  /// Raised from Start and SelectMode with the new mode. It is invoked without a null check, so a
  /// subscriber has to be attached before Start runs or the call throws.
  /// </summary>
  public static Action<BuildMode> OnBuildModeChanged;
  #endregion

  #region Private/Protected Properties
  [System.Serializable]
  public class BlockEntity {
    public int instanceID;
    public Block blockItem;
    public Vector3 position = Vector3.zero;
    public Vector3 unitPosition = Vector3.zero;
    public List<BlockCellEntity> cells = new List<BlockCellEntity>();
  }

  [System.Serializable]
  public class BlockCellEntity {
    public Transform rootBlock;
    public Vector3 position = Vector3.zero;
    public Vector3 unitPosition = Vector3.zero;
  }

  public Text errorMessageText;

  /// <summary>
  /// Capacity ceiling. An add is refused when the artifact's capacity plus the new block's capacity
  /// would exceed it; Start also shows it on UICapacityPanel.
  /// </summary>
  private int maxCapacity = 1500;

  /// <summary>
  /// Starts in ADD and is changed only through SelectMode.
  /// </summary>
  private BuildMode buildMode = BuildMode.ADD;

  /// <summary>
  /// Mirrored into _GameSaveLoad.Instance.isNew in Start.
  /// </summary>
  private bool isNew = false;

  /// <summary>
  /// Set after any change to the block set. Update then recomputes artifactParameter, mass and size
  /// once and clears the flag.
  /// </summary>
  private bool isDirty = false;
  /// <summary>
  /// Block that the wire frame is drawn around in Update, and that rotating, moving and SelectColor
  /// act on. It is cleared by ResetTargetBlock.
  /// </summary>
  private Transform targetBlock;
  /// <summary>
  /// Prefab Transform that the AddBlock overloads instantiate. In MOVE mode it is set to the prefab
  /// of the touched block.
  /// </summary>
  private Transform ItemBlock;
  private GameObject Artifact;
  private MouseOrbitImproved mouseOrbit;
  private Color blockColor;
  /// <summary>
  /// Entities for every block that AddBlockEntity accepted. The CarAssembler size, center, weight
  /// and parameter calculations read this list, not the scene.
  /// </summary>
  public List<BlockEntity> blocks = new List<BlockEntity>();
  /// <summary>
  /// Reference count per grid unit. Each registered cell adds one to its own unit and to each of
  /// the 26 units one gridLength away around it. IsAllUnitsAvailable accepts a unit only when its
  /// count is zero or it has no entry.
  /// </summary>
  public Dictionary<Vector3, int> usedUnitPositions = new Dictionary<Vector3, int>();
  /// <summary>
  /// Maps a grid unit to the single cell occupying it. A second block claiming the same unit makes
  /// AddBlockEntity return false.
  /// </summary>
  public Dictionary<Vector3, BlockCellEntity> blockCells = new Dictionary<Vector3, BlockCellEntity>();
  public Transform defaultBlock;

  /// <summary>
  /// Set only by a successful AddBlock or AddBlockByOperation. Drag-to-add measures its copies from
  /// this block.
  /// </summary>
  private Block lastAddedBlock;
  /// <summary>
  /// World position of the current drag's last add, delete, color or move step. FindSpaceBetween
  /// steps from here toward the finger.
  /// </summary>
  private Vector3 lastOperationBlockPosition = Vector3.zero;
  private Vector3 lastHitNormal = Vector3.zero;
  private float defaultCameraDistance;
  /// <summary>
  /// CalculateArtifactSize shifts artifactSize into prevArtifactSize on every call, including calls
  /// from IsValidSize.
  /// </summary>
  private Vector3 prevArtifactSize = Vector3.zero;
  private Vector3 artifactSize = Vector3.zero;
  private float artifactMass = 0.0f;
  private CarParameter artifactParameter;

  /// <summary>
  /// Minimum distance a touch must travel since its previous position before touchMovedHandler
  /// forwards a Moved event.
  /// </summary>
  private float moveThreshold = 2.0f;
  private BlockWireRenderer blockWireRenderer;

  /// <summary>
  /// Snapshot of the touch and its phase. The Detect* methods read these fields instead of the
  /// event arguments.
  /// </summary>
  private TouchScript.ITouch currentTouch;
  private UnityEngine.TouchPhase currentTouchPhase;
  /// <summary>
  /// NONE means no drag direction has been decided yet. The other values come from the dominant
  /// screen axis of a move.
  /// </summary>
  public enum MOVE_DIRECTION { NONE = -1, RIGHT = 0, LEFT = 1, UP = 2, DOWN = 3 };
  /// <summary>
  /// In ADD, DELETE and COLOR it is decided by the first Moved event and kept until the next Began.
  /// In MOVE it is re-evaluated on every move.
  /// </summary>
  private MOVE_DIRECTION currentMoveDirection = MOVE_DIRECTION.NONE;
  /// <summary>
  /// Offset from the touch's world point to the block's position at touch start. It keeps a dragged
  /// block or line from jumping to sit under the finger.
  /// </summary>
  private Vector3 currentTouchMovedOffset = Vector3.zero;
  /// <summary>
  /// World axes closest to the camera's up and right vectors, set by FindCurrentDirSurfaces. Drag
  /// targets are confined to one of them.
  /// </summary>
  private Vector3 nearSurfaceAngleUp = Vector3.zero;
  private Vector3 nearSurfaceAngleRight = Vector3.zero;
  /// <summary>
  /// True between a Began that started an action and the matching Ended or Canceled. Moved events
  /// do nothing while it is false.
  /// </summary>
  private bool isOperating = false;
  private bool isGrouping = false;
  private List<Block> operatingBlocks = new List<Block>();

  /// <summary>
  /// Object named TouchScriptFullscreenLayer. Its TapGesture clears the selection when a tap misses
  /// the artifact.
  /// </summary>
  private GameObject fullscreenLayer;

  /// <summary>
  /// Set at the end of Start. Until then TouchManagerChanged drops every event.
  /// </summary>
  private bool isInit = false;

  #endregion


  #region Public Properties
  public int MaxCapacity {
    get {
      return maxCapacity;
    }
    set {
      maxCapacity = value;
    }
  }
  #endregion

  #region HUD Event Handlers
  /// <summary>
  /// Subscribes to TouchScript touch events, the fullscreen tap, block rotation and panel open and
  /// close events; OnDisable removes the same set, so a handler added here also has to be removed
  /// there. TouchManager events are hooked only when its instance already exists at enable time.
  /// </summary>
  void OnEnable()
  {
    if (TouchManager.Instance != null)
    {
      TouchManager.Instance.TouchesBegan += touchBeganHandler;
      TouchManager.Instance.TouchesMoved += touchMovedHandler;
      TouchManager.Instance.TouchesEnded += touchEndedHandler;
      TouchManager.Instance.TouchesCancelled += touchCanceledHandler;
    }

    fullscreenLayer = GameObject.Find("TouchScriptFullscreenLayer");
    if (fullscreenLayer != null) {
      fullscreenLayer.GetComponent<TapGesture>().Tapped += HandleTapped;
    }

    BlockHolder.OnRotated += HandleBlockRotation;
    UIInventoryManager.OnOpened += HandleInventoryOpened;
    UIInventoryManager.OnClosed += HandleInventoryClosed;
    UIColorPaletteManager.OnOpened += HandleColorPaletteOpened;
    UIColorPaletteManager.OnClosed += HandleColorPaletteClosed;
    UIShopManager.OnOpened += HandleShopPanelOpened;
    UIShopManager.OnClosed += HandleShopPanelClosed;
    UIAlertManager.OnOpened += HandleFullscreenPanelOpened;
    UIAlertManager.OnClosed += HandleFullscreenPanelClosed;
    UIOptionPanel.OnOpened += HandleFullscreenPanelOpened;
    UIOptionPanel.OnClosed += HandleFullscreenPanelClosed;
    UIWebviewPanel.OnOpened += HandleFullscreenPanelOpened;
    UIWebviewPanel.OnClosed += HandleFullscreenPanelClosed;
  }

  /// <summary>
  /// Clears targetBlock when a tap misses the artifact. Taps over a UI element are ignored
  /// entirely.
  /// </summary>
  void HandleTapped(object sender, EventArgs e) {
    TapGesture gesture = sender as TapGesture;
    if (UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject()) {
      return;
    }
    if (buildMode != BuildMode.MOVE) {
      var hit = RaycastBlock(gesture.ScreenPosition);
      if (!hit.HasValue) {
        ResetTargetBlock();
      }

    } else {
      var hit = RaycastBlock(gesture.ScreenPosition);
      if (!hit.HasValue) {
        ResetTargetBlock();
      }
    }
  }

  /// <summary>
  /// Also stops a screen recording in progress when the recorder singleton exists.
  /// </summary>
  void OnDisable()
  {
    if (TouchManager.Instance != null)
    {
      TouchManager.Instance.TouchesBegan -= touchBeganHandler;
      TouchManager.Instance.TouchesMoved -= touchMovedHandler;
      TouchManager.Instance.TouchesEnded -= touchEndedHandler;
      TouchManager.Instance.TouchesCancelled -= touchCanceledHandler;
    }
    if (fullscreenLayer != null) {
      fullscreenLayer.GetComponent<TapGesture>().Tapped -= HandleTapped;
    }

    BlockHolder.OnRotated -= HandleBlockRotation;
    UIInventoryManager.OnOpened -= HandleInventoryOpened;
    UIInventoryManager.OnClosed -= HandleInventoryClosed;
    UIColorPaletteManager.OnOpened -= HandleColorPaletteOpened;
    UIColorPaletteManager.OnClosed -= HandleColorPaletteClosed;
    UIShopManager.OnOpened -= HandleShopPanelOpened;
    UIShopManager.OnClosed -= HandleShopPanelClosed;
    UIAlertManager.OnOpened -= HandleFullscreenPanelOpened;
    UIAlertManager.OnClosed -= HandleFullscreenPanelClosed;
    UIOptionPanel.OnOpened -= HandleFullscreenPanelOpened;
    UIOptionPanel.OnClosed -= HandleFullscreenPanelClosed;
    UIWebviewPanel.OnOpened -= HandleFullscreenPanelOpened;
    UIWebviewPanel.OnClosed -= HandleFullscreenPanelClosed;

    if (EveryplayManager.HasInstance && EveryplayManager.Instance.IsRecording()) {
      EveryplayManager.Instance.StopRecording();
    }
  }

  /// <summary>
  /// Begin, move and end are ignored while more than one touch is active, so multi-finger gestures
  /// do not drive building. Cancellations are always forwarded so an operation can end.
  /// </summary>
  private void touchBeganHandler(object sender, TouchScript.TouchEventArgs e) {
    if (TouchManager.Instance.ActiveTouches.Count > 1) {
      return;
    }
    TouchManagerChanged(sender, e, TouchPhase.Began);
  }

  /// <summary>
  /// Forwards only moves longer than moveThreshold. With a threshold of 2, a step from (100,100) to
  /// (101,101) (about 1.41) is dropped, while a step to (103,100) passes.
  /// </summary>
  private void touchMovedHandler(object sender, TouchScript.TouchEventArgs e) {
    var activeTouches = TouchManager.Instance.ActiveTouches;
    if (activeTouches.Count > 1) {
      return;
    }
    var touch = activeTouches[0];
    if (Vector2.Distance(touch.Position, touch.PreviousPosition) > moveThreshold) {
      TouchManagerChanged(sender, e, TouchPhase.Moved);
    }
  }

  private void touchEndedHandler(object sender, TouchScript.TouchEventArgs e) {
    if (TouchManager.Instance.ActiveTouches.Count > 1) {
      return;
    }
    TouchManagerChanged(sender, e, TouchPhase.Ended);
  }

  private void touchCanceledHandler(object sender, TouchScript.TouchEventArgs e) {
    TouchManagerChanged(sender, e, TouchPhase.Canceled);
  }

  /// <summary>
  /// Updates the touch snapshot and drag direction before the panel checks, so direction tracking
  /// continues even while input is blocked. It then calls the Detect* method for the current mode.
  /// </summary>
  private void TouchManagerChanged(object sender, TouchScript.TouchEventArgs e, TouchPhase touchPhase) {
    if (!isInit) {
      return;
    }

    var numOfTouches = TouchManager.Instance.NumberOfTouches;
    var activeTouches = TouchManager.Instance.ActiveTouches;

    currentTouchPhase = touchPhase;
    // With several touches the phase is forced to Canceled, so the running operation ends as if
    // the finger had lifted.
    if (numOfTouches == 1) {
      currentTouch = activeTouches[0];
    } else if (numOfTouches > 1) {
      currentTouch = activeTouches[0];
      currentTouchPhase = TouchPhase.Canceled;
    }

    // Each new touch starts without a direction, which unlocks the choice made on the next move.
    if (touchPhase == TouchPhase.Began) {
      currentMoveDirection = MOVE_DIRECTION.NONE;
    }

    if (touchPhase == TouchPhase.Moved) {
      // In ADD, DELETE and COLOR the first detected direction sticks for the whole drag, so a
      // stroke stays on one line. MOVE keeps updating it.
      bool isDirectionLocked = (buildMode == BuildMode.ADD ||
                                buildMode == BuildMode.DELETE ||
                                buildMode == BuildMode.COLOR) &&
                               currentMoveDirection != MOVE_DIRECTION.NONE;

      if (!isDirectionLocked) {
        Vector2 vdiff = activeTouches[0].Position - activeTouches[0].PreviousPosition;
        // The larger screen component wins, and a tie goes to the vertical branch. A delta of
        // (5,-3) gives RIGHT, (2,-4) gives DOWN and (3,3) gives UP.
        if (Mathf.Abs(vdiff.x) > Mathf.Abs(vdiff.y)) {
          if (vdiff.x > 0) {
            currentMoveDirection = MOVE_DIRECTION.RIGHT;
          } else {
            currentMoveDirection = MOVE_DIRECTION.LEFT;
          }

        } else {
          if (vdiff.y > 0) {
            currentMoveDirection = MOVE_DIRECTION.UP;
          } else {
            currentMoveDirection = MOVE_DIRECTION.DOWN;
          }
        }
      }
    }

    // Input is dropped while a UI element is selected, while BlockHolder is rotating, or while the
    // inventory, palette, shop, option, webview or alert panel is open.
    if (UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject != null) {
      return;
    }
    if (BlockHolder.Instance.IsRotating) {
      return;
    }
    if (UIInventoryManager.HasInstance && UIInventoryManager.Instance.IsOpened) {
      return;
    }
    if (UIColorPaletteManager.HasInstance && UIColorPaletteManager.Instance.IsOpened) {
      return;
    }
    if (UIShopManager.HasInstance && UIShopManager.Instance.IsOpened) {
      return;
    }
    if (UIOptionPanel.HasInstance && UIOptionPanel.Instance.IsOpened) {
      return;
    }
    if (UIWebviewPanel.HasInstance && UIWebviewPanel.Instance.IsOpened) {
      return;
    }
    if (UIAlertManager.HasInstance && UIAlertManager.Instance.IsShown) {
      return;
    }

    switch (buildMode) {
    case BuildMode.ADD:
      DetectBuilding();
      break;
    case BuildMode.SELECT:
      break;
    case BuildMode.MOVE:
      DetectMove();
      break;
    case BuildMode.DELETE:
      DetectDeleting();
      break;
    case BuildMode.COLOR:
      DetectColoring();
      break;
    }
  }

  /// <summary>
  /// For each of the camera's up and right vectors, picks the closest of the six world axis
  /// directions by distance between unit vectors. Because the test is &lt;=, a tie goes to the
  /// later entry. For a camera right of (0.6,0,-0.8), the distance to right is about 0.89 and to
  /// back about 0.63, so back is chosen.
  /// </summary>
  private void FindCurrentDirSurfaces() {
    Transform cameraTransform = Camera.main.transform;
    List<Vector3> directions = new List<Vector3>() { Vector3.up, Vector3.down, Vector3.right, Vector3.left, Vector3.forward, Vector3.back };
    float minDistanceUp = Mathf.Infinity;
    float minDistanceRight = Mathf.Infinity;
    foreach (var dir in directions) {
      var distanceUp = Vector3.Distance(dir.normalized, cameraTransform.up.normalized);
      if (distanceUp <= minDistanceUp) {
        minDistanceUp = distanceUp;
        nearSurfaceAngleUp = dir;
      }
      var distanceRight = Vector3.Distance(dir.normalized, cameraTransform.right.normalized);
      if (distanceRight <= minDistanceRight) {
        minDistanceRight = distanceRight;
        nearSurfaceAngleRight = dir;
      }
    }
  }
  #endregion


  #region LifeCycle
  /// <summary>
  /// Clears the error label and caches the camera's orbit controller, which Start and every
  /// placement step use.
  /// </summary>
  protected override void Awake() {
    base.Awake();
    ShowError(string.Empty);

    mouseOrbit = Camera.main.GetComponent<MouseOrbitImproved>();
  }

  void Start() {
    // Default prefab for ADD, shown in BlockHolder with the default color.
    ItemBlock = BlockSet.Instance.GetDefault().gameObject.transform;
    SetBlockHolder(ItemBlock);
    SelectColor(ColorSet.Instance.GetDefaultColor());

    // An 'Artifact' already in the scene is reused and its children are registered as they stand.
    // Otherwise a new one is created and filled either with a single block at the origin, when
    // BuildSettings has no data, or from the saved car entity.
    Artifact = GameObject.Find("Artifact");
    if (Artifact == null)
    {
      // create baseplate as a new artifact
      Artifact = new GameObject();
      Artifact.transform.position = Vector3.zero;
      Artifact.name = "Artifact";
      Artifact.isStatic = true;
      if (!BuildSettings.Instance.HasData()) {
        isNew = true;
        _GameSaveLoad.Instance.Reset();
        _GameSaveLoad.Instance.isNew = isNew;
        // The first block of a fresh artifact goes through AddBlock(Vector3), with the same
        // validation as a user placement.
        AddBlock(Vector3.zero);
      } else {
        if (BuildSettings.Instance.isNew) {
          isNew = true;
          _GameSaveLoad.Instance.isNew = isNew;
        } else {
          isNew = false;
          _GameSaveLoad.Instance.isNew = isNew;
        }
        LoadArtifact(BuildSettings.Instance.playerCarEntity);
      }
    } else {
      AddBlockEntities(Artifact.transform);
    }

    // Forces the first Update to compute the car parameters.
    isDirty = true;
    mouseOrbit.Target = Artifact.transform;
    // Keeps the orbit's starting distance before it is replaced by one fitted to the artifact
    // size.
    defaultCameraDistance = mouseOrbit.distance;
    float distance =  CalculateDistance();
    mouseOrbit.distance = distance;

    // The panel shows 1 until the first Update writes the real capacity.
    UICapacityPanel.Instance.Capacity = 1;
    UICapacityPanel.Instance.MaxCapacity = MaxCapacity;

    // Not forced, so the recomputed distance is clamped to within 0.25 of mouseOrbit.distance. The
    // main effect here is centering the orbit on the artifact.
    AdjustArtifactPositionByDistance(false);

    blockWireRenderer = Camera.main.GetComponent<BlockWireRenderer>();
    // Opens touch handling only after the artifact, camera and wire renderer are ready.
    isInit = true;

    OnBuildModeChanged(buildMode);
  }

  void Update() {
    // The aggregate work runs at most once per frame, however many changes set isDirty.
    if (isDirty) {
      artifactParameter = CarAssembler.CalculateCarParameter(blocks);
      UICarInfoPanel.Instance.CarParameter(artifactParameter);

      UICapacityPanel.Instance.Capacity = artifactParameter.Capacity;

      artifactMass = CalculateArtifactMass();
      artifactSize = CalculateArtifactSize();
      isDirty = false;
    }
    // Draws a wire box around the target block, using its position, size and center from
    // BlockHelper.
    if (targetBlock) {
      blockWireRenderer.position = targetBlock.position;
      blockWireRenderer.size = BlockHelper.GetSize(targetBlock);
      blockWireRenderer.center = BlockHelper.GetCenter(targetBlock);
      blockWireRenderer.isVisible = true;
    } else {
      blockWireRenderer.isVisible = false;
    }

    // Escape triggers the same confirm-and-exit flow as the back button.
    if (Input.GetKeyDown(KeyCode.Escape)) {
      OnClickBackButton();
    }
  }
  #endregion

  /// <summary>
  /// Clones each child of template at the same world pose under Artifact. It does not register the
  /// clones with AddBlockEntity.
  /// </summary>
  private void AddTemplate(Transform template) {
    foreach (Transform child in template) {
      Vector3 position = child.position;
      Quaternion rotation = child.rotation;
      Transform block = (Transform)Instantiate(child, position, rotation);
      block.parent = Artifact.transform;
    }
  }

  /// <summary>
  /// Registers target's cells in the occupancy model. Each BuildingColliders child gives one cell:
  /// its local offset rotated by the block's rotation and truncated, plus the truncated position,
  /// converted to a grid unit. Each cell goes into blockCells and bumps the counts of its own unit
  /// and its 26 neighbor units. If a unit is already in blockCells, it stops and returns false, and
  /// the entity is not added to blocks.
  /// </summary>
  private bool AddBlockEntity(Transform target, Vector3 position) {
    bool isValid = true;
    BlockEntity newEntity = new BlockEntity();
    newEntity.instanceID = target.GetInstanceID();
    newEntity.blockItem = target.GetComponent<Block>();
    newEntity.position = position;
    newEntity.unitPosition = GridManager.Instance.WorldToUnit(position);

    Transform colliders = target.FindChild("BuildingColliders");
    for (int i = 0; i < colliders.childCount; i++) {
      Transform child = colliders.GetChild(i);
      // A collider child at local (1,0,0) on a block turned 90 degrees about Y ends up at (0,0,-1)
      // relative to the block before the block position is added.
      Vector3 localPosition = MathUtil.TruncateVector3(target.rotation * child.localPosition);
      Vector3 cellPosition = localPosition + MathUtil.TruncateVector3(position);
      Vector3 unitPosition = GridManager.Instance.WorldToUnit(cellPosition);

      BlockCellEntity cellEntity = new BlockCellEntity();
      cellEntity.position = cellPosition;
      cellEntity.unitPosition = unitPosition;
      cellEntity.rootBlock = target;
      if (!blockCells.ContainsKey(unitPosition)) {
        blockCells.Add(unitPosition, cellEntity);
        newEntity.cells.Add(cellEntity);
      } else {
        isValid = false;
        break;
      }

      // Counts rather than flags, so RemoveBlockEntity can undo overlapping neighborhoods of
      // adjacent cells one cell at a time.
      if (!usedUnitPositions.ContainsKey(unitPosition)) {
        usedUnitPositions.Add(unitPosition, 1);
      } else {
        usedUnitPositions[unitPosition]++;
      }

      var neighbors = GetNeighborPositions(cellPosition);
      foreach (var neighbor in neighbors) {
        if (!usedUnitPositions.ContainsKey(neighbor)) {
          usedUnitPositions.Add(neighbor, 1);
        } else {
          usedUnitPositions[neighbor]++;
        }
      }
    }

    if (isValid) {
      blocks.Add(newEntity);
    } else {
      RemoveBlockEntity(target.GetInstanceID());
    }

    return isValid;
  }

  // should be called before real destroy when game object is exist
  private bool RemoveBlockEntity(int instanceId) {
    // Looks the entity up by instance ID. If none is registered, it returns false and leaves all
    // maps untouched.
    BlockEntity entity = blocks.Find((BlockEntity v) => {
      return v.instanceID == instanceId;
    });
    if (entity == null) {
      return false;
    }

    Vector3 rootPosition = entity.position;
    for (int j = 0; j < entity.cells.Count; j++) {
      BlockCellEntity cellEntity = entity.cells[j];
      Vector3 cellPosition = cellEntity.position;
      Vector3 unitPosition = cellEntity.unitPosition;
      // Reverses AddBlockEntity per cell: it frees the cell and decrements its own count and its
      // 26 neighbor counts. A unit with no entry gets 0 rather than a negative count.
      blockCells.Remove(unitPosition);

      List<Vector3> neighbors = GetNeighborPositions(cellPosition);
      foreach (var neighbor in neighbors) {
        if (!usedUnitPositions.ContainsKey(neighbor)) {
          usedUnitPositions.Add(neighbor, 0);
        } else {
          usedUnitPositions[neighbor]--;
        }
      }
      if (!usedUnitPositions.ContainsKey(unitPosition)) {
        usedUnitPositions.Add(unitPosition, 0);
      } else {
        usedUnitPositions[unitPosition]--;
      }
    }

    return blocks.Remove(entity);
  }

  /// <summary>
  /// Returns the 26 grid units one gridLength away from p along each ALL_DIRS direction, converted
  /// with WorldToUnit. p's own unit is not included.
  /// </summary>
  private List<Vector3> GetNeighborPositions(Vector3 p) {
    List<Vector3> neighbors = new List<Vector3>();
    foreach (var dir in ALL_DIRS) {
      var neighbor = GridManager.Instance.WorldToUnit(p + (dir * GridManager.gridLength));
      neighbors.Add(neighbor);
    }
    return neighbors;
  }

  /// <summary>
  /// Every combination of -1, 0 and 1 on the three axes except (0,0,0), giving 26 offsets across
  /// faces, edges and corners.
  /// </summary>
  private List<Vector3> ALL_DIRS = new List<Vector3>() {
    new Vector3(1,1,1),new Vector3(1,1,0), new Vector3(1, 1, -1),
    new Vector3(1,0,1),new Vector3(1,0,0), new Vector3(1, 0, -1),
    new Vector3(1,-1,1),new Vector3(1,-1,0), new Vector3(1, -1, -1),
    new Vector3(0,1,1),new Vector3(0,1,0), new Vector3(0, 1, -1),
    new Vector3(0,0,1),new Vector3(0,0,-1),
    new Vector3(0,-1,1),new Vector3(0,-1,0), new Vector3(0, -1, -1),
    new Vector3(-1,1,1),new Vector3(-1,1,0), new Vector3(-1, 1, -1),
    new Vector3(-1,0,1),new Vector3(-1,0,0), new Vector3(-1, 0, -1),
    new Vector3(-1,-1,1),new Vector3(-1,-1,0), new Vector3(-1, -1, -1),
  };

  /// <summary>
  /// Registers every direct child of target at its world position.
  /// </summary>
  private void AddBlockEntities(Transform target) {
    foreach (Transform child in target) {
      Vector3 position = child.position;
      AddBlockEntity(child, position);
    }
  }

  /// <summary>
  /// Registers each block at its localPosition relative to its parent. For an Artifact at the
  /// origin with identity rotation and unit scale, as Start creates it, that matches the world
  /// position.
  /// </summary>
  private void AddBlockEntities(List<Transform> list) {
    foreach (Transform child in list) {
      Vector3 position = child.localPosition;
      AddBlockEntity(child, position);
    }
  }

  /// <summary>
  /// Resets all three occupancy structures together, since they describe the same set of blocks.
  /// </summary>
  private void ClearBlockEntities() {
    blocks.Clear();
    blockCells.Clear();
    usedUnitPositions.Clear();
  }

  /// <summary>
  /// Destroy is deferred to the end of the frame, so the old children remain under
  /// Artifact.transform until then, while the model is cleared at once.
  /// </summary>
  public void EmptyArtifact() {
    foreach (Transform child in Artifact.transform) {
      Destroy(child.gameObject);
    }
    ClearBlockEntities();
  }

  /// <summary>
  /// Replaces the artifact with blocks built from template and registers them. It then refits the
  /// camera distance without the 0.25 limit and recenters.
  /// </summary>
  public void LoadArtifactFromTemplate(List<SerializedCar> template) {
    EmptyArtifact();
    var list = BlockStore.MakeObject(template, Artifact.transform, BlockSet.Instance);
    AddBlockEntities(list);
    AdjustArtifactPositionByDistance(true);
    CenterizeArtifactPosition();
    isDirty = true;
  }

  /// <summary>
  /// Hands carEntity to _GameSaveLoad, loads its binary data and lets it build the block objects
  /// under Artifact. Only then are they registered.
  /// </summary>
  private void LoadArtifact(CarEntity carEntity) {
    _GameSaveLoad.Instance.carEntity = carEntity;
    _GameSaveLoad.Instance.LoadBinary();

    _GameSaveLoad.Instance.MakeObject(Artifact.transform);

    AddBlockEntities(Artifact.transform);
    AdjustArtifactPositionByDistance(true);
    CenterizeArtifactPosition();
    isDirty = true;
  }

  /// <summary>
  /// Casts up to 50 units against the Block layer only. The hit is accepted only when the
  /// collider's root is Artifact; otherwise it returns null.
  /// </summary>
  private RaycastHit? RaycastBlock(Vector2 position) {
    var ray = Camera.main.ScreenPointToRay(position);
    RaycastHit hit;
    // NameToLayer gives a layer index, and the shift turns it into the mask bit.
    int mask = LayerMask.NameToLayer("Block");
    if (Physics.Raycast(ray, out hit, 50.0f, 1 << mask) &&
        hit.collider.gameObject.transform.root == Artifact.transform
      ) {
      return hit;
    } else {
      return null;
    }
  }

  /// <summary>
  /// Recenters the orbit and sets its distance to the size-based value. Unless force is set, the
  /// change is limited to 0.25 either way per call, so a current distance of 10 and a computed 12
  /// gives 10.25.
  /// </summary>
  public void AdjustArtifactPositionByDistance(bool force = false) {
    float distance = CalculateDistance();

    if (!force) {
      float delta = 0.25f;
      float maxDistance = mouseOrbit.distance + delta;
      float minDistance = mouseOrbit.distance - delta;

      distance = Mathf.Clamp(distance, minDistance, maxDistance);
    }

    AdjustArtifactPosition(distance);
  }

  /// <summary>
  /// Recenters the orbit. When the tapped block was closer than 1 unit, it pushes the camera 0.25
  /// further back, clamped to the orbit's min and max.
  /// </summary>
  private void AdjustArtifactPosition(RaycastHit hit) {
    Vector3 center = CalculateArtifactCenter();
    mouseOrbit.CenterPosition = center;

    float newDistance = hit.distance;
    float currentDistance = mouseOrbit.distance;

    if (newDistance < 1) {
      float distanceClamp = Mathf.Clamp(currentDistance + 0.25f, mouseOrbit.distanceMin, mouseOrbit.distanceMax);
      mouseOrbit.Distance = distanceClamp;
    }
  }

  /// <summary>
  /// Recenters the orbit and sets the distance exactly as given.
  /// </summary>
  private void AdjustArtifactPosition(float distance) {
    Vector3 center = CalculateArtifactCenter();
    mouseOrbit.CenterPosition = center;
    mouseOrbit.Distance = distance;
  }

  public void CenterizeArtifactPosition() {
    Vector3 center = CalculateArtifactCenter();
    mouseOrbit.CenterPosition = center;
  }

  /// <summary>
  /// Uses the diagonal length of the artifact's bounding size as the camera distance, clamped to
  /// the orbit limits. A size of (3,4,12) gives 13 before clamping.
  /// </summary>
  private float CalculateDistance() {
    Vector3 size = CalculateArtifactSize();
    float distance = size.magnitude;
    float clampedDistance  = Mathf.Clamp(distance, mouseOrbit.distanceMin, mouseOrbit.distanceMax);
    return clampedDistance;
  }

  /// <summary>
  /// Also updates artifactSize and prevArtifactSize as a side effect.
  /// </summary>
  private Vector3 CalculateArtifactSize() {
    Vector3 size = CarAssembler.CalculateSize(blocks);

    prevArtifactSize = artifactSize;
    artifactSize = size;
    return artifactSize;
  }

  private Vector3 CalculateArtifactCenter() {
    Vector3 center = CarAssembler.CalculateCenter(blocks);
    return center;
  }

  /// <summary>
  /// Stores the total weight from CarAssembler in artifactMass and returns it.
  /// </summary>
  private float CalculateArtifactMass() {
    artifactMass = CarAssembler.CalculateTotalWeight(blocks);
    return artifactMass;
  }
  #region Block Event Handlers
  /// <summary>
  /// Sets the prefab for later adds and shows it in BlockHolder.
  /// </summary>
  public void SetBlock(Transform block) {
    ItemBlock = block;
    SetBlockHolder(ItemBlock);
  }

  /// <summary>
  /// Updates the button tint, the current color and the holder preview. When a block is selected it
  /// is recolored directly, and that recolor is not recorded as an operation.
  /// </summary>
  public void SelectColor(Color color) {
    UIBuildingManager.Instance.colorButtonSprite.color = color;
    blockColor = color;

    BlockHolder.Instance.SetColor(blockColor);

    if (targetBlock) {
      SetColor(targetBlock);
    }
  }

  /// <summary>
  /// In MOVE mode the holder takes the touched block's own color, which also becomes blockColor. In
  /// other modes the current blockColor is used.
  /// </summary>
  private void SetBlockHolder(Transform target) {
    if (buildMode == BuildMode.MOVE) {
      Color color = BlockHelper.GetColor(target);
      blockColor = color;
      BlockHolder.Instance.SetBlock(target, color);
    } else {
      BlockHolder.Instance.SetBlock(target, blockColor);
    }
  }

  #endregion

  #region Block Rotation
  /// <summary>
  /// In MOVE mode, applies the holder's new rotation to the selected block. The rotation is
  /// recorded as its own group only when RotateBlock kept it.
  /// </summary>
  private void HandleBlockRotation() {
    if (buildMode == BuildMode.MOVE && targetBlock) {
      var beforeRotation = targetBlock.rotation;
      var afterRotation = BlockHolder.Instance.GetRotation();
      bool isSucc = RotateBlock(targetBlock, afterRotation);
      if (isSucc) {
        BuilderOperationManager.Instance.StartGrouping();
        BuilderOperationManager.Instance.RecordOperationRotate(targetBlock.GetComponent<Block>(), beforeRotation);
        BuilderOperationManager.Instance.FinishGrouping();
      }
    }
  }
  /// <summary>
  /// Copies the holder's rotation onto targetBlock without any occupancy checks.
  /// </summary>
  private void HandleRotationIndicators() {
    if (targetBlock) {
      targetBlock.transform.rotation = BlockHolder.Instance.GetRotation();
    }
  }
  #endregion


  #region Build Operations
  /// <summary>
  /// Began takes the touched block's root, remembers its start position and touch offset, and opens
  /// a group. Moved snaps the offset touch point to the grid, pins the axes off the drag's dominant
  /// screen axis and tries MoveBlock. Ended or Canceled records one move from the start position if
  /// the block ended elsewhere, then closes the group.
  /// </summary>
  void DetectMove()
  {
    if (currentTouchPhase == TouchPhase.Began)
    {
      var hit = RaycastBlock(currentTouch.Position);
      if (hit.HasValue)
      {
        var hitInfo = hit.Value;
        // Hit colliders sit two levels below the block root, as GetRootTransformByHit also
        // assumes.
        if (hitInfo.transform.parent.parent) {
          targetBlock = hitInfo.transform.parent.parent;
          FindCurrentDirSurfaces();
          ItemBlock = GetBlockTypeFromInstance(targetBlock);
          SetBlockHolder(targetBlock);
          BuilderOperationManager.Instance.StartGrouping();

          Vector3 targetScreen = Camera.main.WorldToScreenPoint(targetBlock.position);
          // Using the block's screen depth places the touch point at the block's distance from the
          // camera.
          Vector3 currentTouchPoint = Camera.main.ScreenToWorldPoint(new Vector3(currentTouch.Position.x, currentTouch.Position.y, targetScreen.z));
          currentTouchMovedOffset = targetBlock.position - currentTouchPoint;
          lastOperationBlockPosition = targetBlock.position;
          isOperating = true;
        }
        // Camera orbiting is suspended for any hit on the artifact, even when no target was taken.
        mouseOrbit.IsActivated = false;
      }

    }
    else if (currentTouchPhase == TouchPhase.Moved)
    {
      if (!isOperating) {
        return;
      }

      if (targetBlock != null)
      {
        // move block
        Vector3 targetBlockScreen = Camera.main.WorldToScreenPoint(targetBlock.position);
        Vector3 targetPositionRaw = Camera.main.ScreenToWorldPoint(new Vector3(currentTouch.Position.x, currentTouch.Position.y, targetBlockScreen.z));
        Vector3 targetPositionOffsetted = targetPositionRaw + currentTouchMovedOffset;
        Vector3 targetPosition = GridManager.Instance.WorldToGrid(targetPositionOffsetted);

        switch (currentMoveDirection) {
        case MOVE_DIRECTION.RIGHT:
        case MOVE_DIRECTION.LEFT:
          // Only the world axis nearest the camera's right (horizontal drags) or up (vertical
          // drags) stays free. With nearSurfaceAngleRight = (1,0,0), y and z are reset to the
          // block's current values and only x follows the finger.
          if (nearSurfaceAngleRight.x == 0.0f) { targetPosition.x = targetBlock.position.x; }
          if (nearSurfaceAngleRight.y == 0.0f) { targetPosition.y = targetBlock.position.y; }
          if (nearSurfaceAngleRight.z == 0.0f) { targetPosition.z = targetBlock.position.z; }
          break;
        case MOVE_DIRECTION.UP:
        case MOVE_DIRECTION.DOWN:
          if (nearSurfaceAngleUp.x == 0.0f) { targetPosition.x = targetBlock.position.x; }
          if (nearSurfaceAngleUp.y == 0.0f) { targetPosition.y = targetBlock.position.y; }
          if (nearSurfaceAngleUp.z == 0.0f) { targetPosition.z = targetBlock.position.z; }
          break;
        default:
          break;
        }

        MoveBlock(targetBlock, targetPosition);

      }
    }
    else if (currentTouchPhase == TouchPhase.Ended || currentTouchPhase == TouchPhase.Canceled)
    {
      // isOperating is checked first, and a drag that ends where it started records nothing.
      if (isOperating && lastOperationBlockPosition != targetBlock.position) {
        BuilderOperationManager.Instance.RecordOperationMove(targetBlock.GetComponent<Block>(), lastOperationBlockPosition);
      }
      BuilderOperationManager.Instance.FinishGrouping();
      isOperating = false;
      mouseOrbit.IsActivated = true;

      CenterizeArtifactPosition();
      isDirty = true;
    }
  }

  /// <summary>
  /// Began places one block on the tapped face after checking part caps, stock or cart, capacity
  /// and attachment rules, then opens a group with that add. Moved extends a straight line of
  /// copies from the last added block toward the finger, one grid step at a time. Ended or Canceled
  /// closes the group and clears the selection.
  /// </summary>
  void DetectBuilding()
  {
    Block block = ItemBlock.GetComponent<Block>();

    if (currentTouchPhase == TouchPhase.Began) {
      var hit = RaycastBlock(currentTouch.Position);
      if (hit.HasValue) {
        var hitInfo = hit.Value;

        if (buildMode == BuildMode.ADD) {
          // The checks run in order (part caps, stock or cart, capacity, attachment), and the
          // first failing one decides the error message.
          if (block.type == Block.BlockType.TYRE && artifactParameter.NumOfTire >= MAX_TIRE_NUM) {
            ShowError("REACHED_MAX_NUM");
            return;
          } else if (block.type == Block.BlockType.WEAPON && artifactParameter.NumOfWeapon >= MAX_WEAPON_NUM) {
            ShowError("REACHED_MAX_NUM");
            return;
          }
          if (!CanUseItem(block)) {
            ShowError("NO_STOCK_AND_MONEY");
            return;
          }

          int totalCapacity = artifactParameter.Capacity + block.capacity;
          if (totalCapacity > MaxCapacity) {
            ShowError("REACHED_MAX_CAPACITY");
            return;
          }

          // A block can be attached to a weapon or tyre only when the new block is a BODY.
          var hitRootBlock = GetRootTransformByHit(hitInfo).gameObject.GetComponent<Block>();
          if (hitRootBlock.type == Block.BlockType.WEAPON && block.type != Block.BlockType.BODY) {
            ShowError("CANT_CONNECT_WITH_IT");
            return;
          }
          if (hitRootBlock.type == Block.BlockType.TYRE && block.type != Block.BlockType.BODY) {
            ShowError("CANT_CONNECT_WITH_IT");
            return;
          }

          // A failed AddBlock leaves no object behind and opens no group.
          if (AddBlock(hitInfo)) {
            FindCurrentDirSurfaces();
            // Offset from the touch to the new block, so later Moved events place copies relative
            // to it.
            Vector3 targetScreen = Camera.main.WorldToScreenPoint(lastAddedBlock.transform.position);
            Vector3 currentTouchPoint = Camera.main.ScreenToWorldPoint(new Vector3(currentTouch.Position.x, currentTouch.Position.y, targetScreen.z));
            currentTouchMovedOffset = lastAddedBlock.transform.position - currentTouchPoint;
            UseItem(block);
            // Uses the hit distance to back the camera off when the tapped block was very close.
            AdjustArtifactPosition(hitInfo);
            CenterizeArtifactPosition();
            isDirty = true;

            lastOperationBlockPosition = lastAddedBlock.transform.position;

            // record operation
            BuilderOperationManager.Instance.StartGrouping();
            BuilderOperationManager.Instance.RecordOperationAdd(lastAddedBlock);

            targetBlock = lastAddedBlock.transform;

            AudioManager.Instance.Play("PutBlock");

            // isOperating is set only after a successful add, so the moves that follow a rejected
            // Began do nothing.
            isOperating = true;
            mouseOrbit.IsActivated = false;
          } else {
            ShowError("CANT_PLACE");
            return;
          }
        }

      }
    }
    else if (currentTouchPhase == TouchPhase.Moved) {
      bool isSucc = false;
      if (isOperating) {
        Vector3 targetScreen = Camera.main.WorldToScreenPoint(lastAddedBlock.transform.position);
        Vector3 currentTouchPoint = Camera.main.ScreenToWorldPoint(new Vector3(currentTouch.Position.x, currentTouch.Position.y, targetScreen.z));
        Vector3 targetPosRaw = currentTouchPoint + currentTouchMovedOffset;
        Vector3 targetPos = GridManager.Instance.WorldToGrid(targetPosRaw);

        switch (currentMoveDirection) {
        case MOVE_DIRECTION.RIGHT:
        case MOVE_DIRECTION.LEFT:
          if (nearSurfaceAngleRight.x == 0.0f) { targetPos.x = lastAddedBlock.transform.position.x; }
          if (nearSurfaceAngleRight.y == 0.0f) { targetPos.y = lastAddedBlock.transform.position.y; }
          if (nearSurfaceAngleRight.z == 0.0f) { targetPos.z = lastAddedBlock.transform.position.z; }
          break;
        case MOVE_DIRECTION.UP:
        case MOVE_DIRECTION.DOWN:
          if (nearSurfaceAngleUp.x == 0.0f) { targetPos.x = lastAddedBlock.transform.position.x; }
          if (nearSurfaceAngleUp.y == 0.0f) { targetPos.y = lastAddedBlock.transform.position.y; }
          if (nearSurfaceAngleUp.z == 0.0f) { targetPos.z = lastAddedBlock.transform.position.z; }
          break;
        default:
          break;
        }

        // Each target is one grid step further from the last successful add. The loop stops at the
        // first failed cap, stock or capacity check, skips targets where AddBlock fails, and the
        // seriesCount guard limits one event to 51 adds.
        int seriesCount = 0;
        List<Vector3> targets = FindSpaceBetween(lastOperationBlockPosition, targetPos);
        foreach (Vector3 t in targets) {
          if (seriesCount > 50) {
            break;
          }
          if (block.type == Block.BlockType.TYRE) {
            // Blocks added earlier in this event are counted through seriesCount. With 18 tyres
            // and one already added, 18+1=19 passes and the next check, 18+2=20, stops.
            if (artifactParameter.NumOfTire + seriesCount >= MAX_TIRE_NUM) {
              ShowError("REACHED_MAX_NUM");
              break;
            }
          } else if (block.type == Block.BlockType.WEAPON && artifactParameter.NumOfWeapon + seriesCount >= MAX_WEAPON_NUM) {
            ShowError("REACHED_MAX_NUM");
            break;
          }
          if (!CanUseItem(block)) {
            ShowError("NO_STOCK_AND_MONEY");
            break;
          }
          // artifactParameter is only recalculated in Update, so within one move event the blocks
          // already added in this loop are counted through seriesCount, by the part caps above and
          // here. With capacity 1400, block capacity 40 and a limit of 1500, the first and second
          // blocks pass (1440, 1480) and the third stops at 1520.
          int totalCapacity = artifactParameter.Capacity + (block.capacity * (seriesCount + 1));
          if (totalCapacity > MaxCapacity) {
            ShowError("REACHED_MAX_CAPACITY");
            break;
          }

          if (AddBlock(t)) {
            seriesCount++;
            UseItem(block);
            targetBlock = lastAddedBlock.transform;
            lastOperationBlockPosition = lastAddedBlock.transform.position;
            // record operation
            BuilderOperationManager.Instance.RecordOperationAdd(lastAddedBlock);

            AudioManager.Instance.Play("PutBlock");
            isSucc = true;
          }
        }
        // Recentering and marking dirty happen once per event, not once per block.
        if (isSucc) {
          CenterizeArtifactPosition();
          isDirty = true;
        }
      }
    }
    else if (currentTouchPhase == TouchPhase.Ended || currentTouchPhase == TouchPhase.Canceled) {
      // Ends the drag: closes the group, refreshes the aggregates, restores camera orbiting and
      // drops the wire-frame selection.
      isOperating = false;
      BuilderOperationManager.Instance.FinishGrouping();
      isDirty = true;

      CenterizeArtifactPosition();
      mouseOrbit.IsActivated = true;
      ResetTargetBlock();
    }
  }

  /// <summary>
  /// Began deletes the touched block when CanDelete allows it. Moved walks grid steps from the last
  /// delete position toward the finger and deletes each block found. Ended or Canceled closes the
  /// group. Each DeleteBlock returns the part to stock or cart and records the operation.
  /// </summary>
  void DetectDeleting()
  {
    if (currentTouchPhase == TouchPhase.Began) {

      var hit = RaycastBlock(currentTouch.Position);
      if (hit.HasValue) {
        var hitInfo = hit.Value;
        if (CanDelete(GetRootTransformByHit(hitInfo))) {
          FindCurrentDirSurfaces();
          BuilderOperationManager.Instance.StartGrouping();
          // Uses the hit collider's own position, not the root block's, and later steps are
          // measured from it.
          lastOperationBlockPosition = hitInfo.transform.position;
          DeleteBlock(GetRootTransformByHit(hitInfo));
          CenterizeArtifactPosition();
          isDirty = true;

          AudioManager.Instance.Play("DeleteBlock");

          isOperating = true;
          mouseOrbit.IsActivated = false;
        } else {
          ShowError("CANT_DELETE");
        }
      }
    }
    else if (currentTouchPhase == TouchPhase.Moved) {
      if (isOperating) {
        Vector3 targetScreen = Camera.main.WorldToScreenPoint(lastOperationBlockPosition);
        Vector3 currentTouchPoint = Camera.main.ScreenToWorldPoint(new Vector3(currentTouch.Position.x, currentTouch.Position.y, targetScreen.z));
        Vector3 targetPosRaw = currentTouchPoint + currentTouchMovedOffset;
        Vector3 targetPos = GridManager.Instance.WorldToGrid(targetPosRaw);

        switch (currentMoveDirection) {
        case MOVE_DIRECTION.RIGHT:
        case MOVE_DIRECTION.LEFT:
          if (nearSurfaceAngleRight.x == 0.0f) { targetPos.x = lastOperationBlockPosition.x; }
          if (nearSurfaceAngleRight.y == 0.0f) { targetPos.y = lastOperationBlockPosition.y; }
          if (nearSurfaceAngleRight.z == 0.0f) { targetPos.z = lastOperationBlockPosition.z; }
          break;
        case MOVE_DIRECTION.UP:
        case MOVE_DIRECTION.DOWN:
          if (nearSurfaceAngleUp.x == 0.0f) { targetPos.x = lastOperationBlockPosition.x; }
          if (nearSurfaceAngleUp.y == 0.0f) { targetPos.y = lastOperationBlockPosition.y; }
          if (nearSurfaceAngleUp.z == 0.0f) { targetPos.z = lastOperationBlockPosition.z; }
          break;
        default:
          break;
        }

        int seriesCount = 0;

        List<Vector3> targets = FindSpaceBetween(lastOperationBlockPosition, targetPos);
        foreach (Vector3 t in targets) {
          if (seriesCount > 50) {
            break;
          }

          Transform target = FindBlockByPosition(t);
          // FindBlockByPosition goes through blockCells, so any cell of a multi-cell block finds
          // that block.
          if (target != null && CanDelete(target)) {
            // The anchor moves to the finger's snapped target rather than to the deleted block, so
            // the next event starts from there.
            lastOperationBlockPosition = targetPos;
            DeleteBlock(target);
            seriesCount++;
            AudioManager.Instance.Play("DeleteBlock");
          }
        }
        if (seriesCount > 0) {
          isDirty = true;
        }
      }
    }
    else if (currentTouchPhase == TouchPhase.Ended || currentTouchPhase == TouchPhase.Canceled) {
      isDirty = true;
      isOperating = false;
      CenterizeArtifactPosition();
      BuilderOperationManager.Instance.FinishGrouping();
      mouseOrbit.IsActivated = true;
    }
  }


  /// <summary>
  /// Gets the rootblock transform from hit hit.
  /// </summary>
  /// <returns>The root transform.</returns>
  /// <param name="hit">Hit.</param>
  Transform GetRootTransformByHit(RaycastHit hit) {
    // 'Colliders' and 'Body'
    return hit.transform.parent.parent;
  }

  bool isSameBlock(Block target, Block other) {
    return false;
  }

  /// <summary>
  /// Returns grid points stepping from p1 toward p2 by ATOMICITY along one axis only: x if the
  /// points differ on it, else y, else z. p1 is excluded, and p2 is included when the gap is a
  /// whole number of steps. For p2 three steps away on x and five on y, it gives the points one,
  /// two and three steps along x; the y gap is ignored. Equal points give an empty list.
  /// </summary>
  List<Vector3> FindSpaceBetween(Vector3 p1, Vector3 p2) {
    List<Vector3> results = new List<Vector3>();
    Vector3 delta = p1 - p2;
    float xDelta = Mathf.Abs(delta.x);
    float yDelta = Mathf.Abs(delta.y);
    float zDelta = Mathf.Abs(delta.z);
    if (xDelta != 0) {
      // FloorToInt drops a partial step, so a gap of two and a half steps gives two points.
      int count = Mathf.FloorToInt(xDelta / BlockHelper.ATOMICITY);
      for (int i = 1; i <= count; i++) {
        Vector3 tmp;
        if (delta.x > 0) {
          tmp = p1 - new Vector3(i * BlockHelper.ATOMICITY, 0, 0);
        } else {
          tmp = p1 + new Vector3(i * BlockHelper.ATOMICITY, 0, 0);
        }
        tmp = GridManager.Instance.WorldToGrid(tmp);
        results.Add(tmp);
      }
    } else if (yDelta != 0) {
      int count = Mathf.FloorToInt(yDelta / BlockHelper.ATOMICITY);
      for (int i = 1; i <= count; i++) {
        Vector3 tmp;
        if (delta.y > 0) {
          tmp = p1 - new Vector3(0, i * BlockHelper.ATOMICITY, 0);
        } else {
          tmp = p1 + new Vector3(0, i * BlockHelper.ATOMICITY, 0);
        }
        tmp = GridManager.Instance.WorldToGrid(tmp);
        results.Add(tmp);
      }
    } else if (zDelta != 0) {
      int count = Mathf.FloorToInt(zDelta / BlockHelper.ATOMICITY);
      for (int i = 1; i <= count; i++) {
        Vector3 tmp;
        if (delta.z > 0) {
          tmp = p1 - new Vector3(0, 0, i * BlockHelper.ATOMICITY);
        } else {
          tmp = p1 + new Vector3(0, 0, i * BlockHelper.ATOMICITY);
        }
        tmp = GridManager.Instance.WorldToGrid(tmp);
        results.Add(tmp);
      }
    }
    return results;
  }


  /// <summary>
  /// Instantiates ItemBlock at buildPos with the holder's rotation and the current color. The block
  /// is kept only if BlockHelper.ValidatePositions passes, HasSpace finds every cell free, and the
  /// enlarged artifact still fits GridManager.WorldSize. Otherwise it is unregistered and
  /// destroyed. Only success updates lastAddedBlock.
  /// </summary>
  bool AddBlock(Vector3 buildPos) {
    bool isSucc = false;
    Quaternion rotation = BlockHolder.Instance.GetRotation();
    Transform block = (Transform)Instantiate(ItemBlock, buildPos, rotation);
    SetColor(block);
    block.parent = Artifact.transform;

    if (!BlockHelper.ValidatePositions(block)) {
      isSucc = false;
    } else if (HasSpace(block, block.position)) {
      AddBlockEntity(block, block.position);
      // IsValidSize reads the blocks list, so it has to follow AddBlockEntity for the new block to
      // be included.
      if (IsValidSize()) {
        lastAddedBlock = block.GetComponent<Block>();
        isSucc = true;
      }
    }
    // Intentional flow down
    if (!isSucc) {
      // Also reached when the size check fails after registration, which is why the entity is
      // removed before the object is destroyed.
      RemoveBlockEntity(block.GetInstanceID());
      Destroy(block.gameObject);
    }
    return isSucc;
  }

  /// <summary>
  /// Starts from the cell one ATOMICITY beyond the hit collider along the hit normal.
  /// FindBuildPosition then looks nearby for a spot that clears the block's extent; if none is
  /// found, the block stays at that first cell for the checks below.
  /// </summary>
  bool AddBlock(RaycastHit hit) {

    bool isSucc = false;

    // Truncation strips float noise before the grid snap. For a collider at (2,0,0) hit on its +x
    // face, planePos is (2,0,0) moved one ATOMICITY along x.
    Vector3 beforeRawPosition = MathUtil.TruncateVector3(hit.collider.transform.position);
    Vector3 normalizedNormal = MathUtil.TruncateVector3(hit.normal.normalized);
    Vector3 planePos = MathUtil.TruncateVector3(beforeRawPosition + (normalizedNormal * BlockHelper.ATOMICITY));
    planePos = GridManager.Instance.WorldToGrid(planePos);


    Vector3 hitNormal = hit.normal.normalized;


    Quaternion rotation = BlockHolder.Instance.GetRotation();
    Transform block = (Transform)Instantiate(ItemBlock, planePos, rotation);
    SetColor(block);
    block.parent = Artifact.transform;

    // Calculate buildPos
    Vector3? buildPos = FindBuildPosition(block, hitNormal, planePos);
    if (buildPos != null) {
      block.position = MathUtil.TruncateVector3(buildPos.Value);
    }

    if (!BlockHelper.ValidatePositions(block)) {
      isSucc = false;
    } else if (HasSpace(block, block.position)) {
      AddBlockEntity(block, block.position);
      if (IsValidSize()) {
        lastAddedBlock = block.GetComponent<Block>();
        isSucc = true;
      }
    }

    // Intentional flow down
    if (!isSucc) {
      RemoveBlockEntity(block.GetInstanceID());
      Destroy(block.gameObject);
    }
    return isSucc;
  }

  void ClearOperatingBlocks() {
    operatingBlocks.Clear();
  }

  /// <summary>
  /// Recreates a block from a recorded operation: it builds the block by id at the recorded
  /// position, rotation and color, checking only HasSpace. On success it consumes stock or cart
  /// like a user add and refits the camera; otherwise the object is destroyed and null is returned.
  /// </summary>
  public Block AddBlockByOperation(BuilderOperationBlock operation) {
    bool isSucc = false;
    Vector3 buildPos = operation.position;
    Quaternion rotation = operation.rotation;
    Block itemBlock = BlockSet.Instance.GetOneById(operation.blockId);
    Transform block = (Transform)Instantiate(itemBlock.transform, buildPos, rotation);
    BlockHelper.SetColor(block, operation.color);
    block.parent = Artifact.transform;

    if (HasSpace(block, block.position)) {
      UseItem(itemBlock);
      AddBlockEntity(block, block.position);
      lastAddedBlock = block.GetComponent<Block>();
      AdjustArtifactPositionByDistance(false);
      CenterizeArtifactPosition();
      isDirty = true;
      isSucc = true;
      return lastAddedBlock;
    } else {
      Destroy(block.gameObject);
    }
    return null;
  }

  /// <summary>
  /// Finds the block covering the recorded position, returns its part to stock or cart and removes
  /// it at once. Unlike DeleteBlock, it records no new operation.
  /// </summary>
  public void DeleteBlockByOperation(BuilderOperationBlock operation) {
    Transform target = FindBlockByPosition(operation.position);
    if (target) {
      Block targetBlock = target.GetComponent<Block>();
      RestoreItem(targetBlock);
      DeleteBlockDirect(targetBlock);
      AdjustArtifactPositionByDistance(false);
      CenterizeArtifactPosition();
      isDirty = true;
    }
  }

  /// <summary>
  /// Changes only the color; occupancy and aggregates are not touched.
  /// </summary>
  public void ColorBlockByOperation(BuilderOperationBlock operation, Color color) {
    Transform target = FindBlockByPosition(operation.position);
    if (target) {
      BlockHelper.SetColor(target, color);
    }
  }

  /// <summary>
  /// Goes through RotateBlock, so a blocked rotation leaves the block as it was.
  /// </summary>
  public void RotateBlockByOperation(BuilderOperationBlock operation, Quaternion rotation) {
    Transform target = FindBlockByPosition(operation.position);
    if (target) {
      RotateBlock(target, rotation);
      AdjustArtifactPositionByDistance(false);
      CenterizeArtifactPosition();
      isDirty = true;
    }
  }

  /// <summary>
  /// Goes through MoveBlock, so a blocked move leaves the block where it was.
  /// </summary>
  public void MoveBlockByOperation(BuilderOperationBlock operation, Vector3 position) {
    Transform target = FindBlockByPosition(operation.position);
    if (target) {
      MoveBlock(target, position);
      AdjustArtifactPositionByDistance(false);
      CenterizeArtifactPosition();
      isDirty = true;
    }
  }

  /// <summary>
  /// Linear scan of Artifact's direct children.
  /// </summary>
  Transform FindBlockByInstanceId(int instanceId) {
    foreach (Transform child in Artifact.transform) {
      if (child.GetInstanceID() == instanceId) {
        return child;
      }
    }
    return null;
  }

  /// <summary>
  /// Resolves any world point in a registered cell's unit to the block owning that cell. Returns
  /// null for an empty unit.
  /// </summary>
  Transform FindBlockByPosition(Vector3 position) {
    Vector3 unitPosition = GridManager.Instance.WorldToUnit(position);
    if (!blockCells.ContainsKey(unitPosition)) {
      return null;
    }

    BlockCellEntity cell = blockCells[unitPosition];

    if (cell != null && cell.rootBlock != null) {
      return cell.rootBlock;
    }
    return null;
  }

  /// <summary>
  /// Moves target to the cell beyond the hit face, shifted by CalculateBuildPositionOffset so the
  /// block's extent clears that face. Returns true only when HasSpace, CanPlace and the size check
  /// all pass; on failure the transform goes back to its earlier position.
  /// </summary>
  bool MoveBlock(Transform target, RaycastHit hit) {
    bool isSucc = false;
    Vector3 beforeRawPosition = MathUtil.TruncateVector3(hit.collider.transform.position);
    Vector3 normalizedNormal = MathUtil.TruncateVector3(hit.normal.normalized);
    Vector3 planePos = MathUtil.TruncateVector3(beforeRawPosition + (normalizedNormal * BlockHelper.ATOMICITY));
    Vector3 hitNormal = hit.normal.normalized;
    Vector3 offset = CalculateBuildPositionOffset(target, hitNormal);
    planePos += offset;

    Vector3 beforePosition = target.position;
    target.position = planePos;

    if (HasSpace(target, planePos) && CanPlace(target, planePos)) {
      RemoveBlockEntity(target.GetInstanceID());
      AddBlockEntity(target, planePos);
      if (IsValidSize()) {
        isSucc = true;
      }
    } else {
      target.position = beforePosition;
    }

    // Intentional flow down
    if (!isSucc) {
      target.position = beforePosition;
      RemoveBlockEntity(target.GetInstanceID());
      AddBlockEntity(target, planePos);
    }
    return isSucc;
  }

  /// <summary>
  /// Unregisters the block first so its own cells do not block HasSpace at the new spot. It then
  /// registers the block at buildPos, or back at its old position when the spot is taken. Any
  /// failure, including an oversized artifact, ends with both the transform and its registration at
  /// the old position.
  /// </summary>
  bool MoveBlock(Transform target, Vector3 buildPos) {
    bool isSucc = false;
    Vector3 beforePosition = target.position;
    target.position = buildPos;
    RemoveBlockEntity(target.GetInstanceID());
    if (HasSpace(target, buildPos) && CanPlace(target, buildPos)) {
      AddBlockEntity(target, buildPos);
      if (IsValidSize()) {
        isSucc = true;
      }
    } else {
      target.position = beforePosition;
      AddBlockEntity(target, beforePosition);
    }

    // Intentional flow down
    if (!isSucc) {
      target.position = beforePosition;
      RemoveBlockEntity(target.GetInstanceID());
      AddBlockEntity(target, beforePosition);
    }
    return isSucc;
  }

  /// <summary>
  /// Applies the new rotation and recomputes the block's cells at its unchanged position,
  /// unregistering first as MoveBlock does. ValidatePositions, HasSpace, CanPlace and the size
  /// check must all pass; otherwise the rotation and registration are put back. Returns whether the
  /// new rotation stayed.
  /// </summary>
  bool RotateBlock(Transform target, Quaternion newRotation) {
    bool isSucc = false;
    Quaternion beforeRotation = target.rotation;

    Quaternion normalizedRotation = BlockHelper.NormalizeRotation(newRotation);
    target.rotation = newRotation;

    Vector3 tmpPosition = target.position;
    Vector3 beforePosition = target.position;

    RemoveBlockEntity(target.GetInstanceID());

    if (!BlockHelper.ValidatePositions(target)) {
      target.position = beforePosition;
      target.rotation = beforeRotation;
      AddBlockEntity(target, beforePosition);
      isSucc = false;
    } else if (HasSpace(target, tmpPosition) && CanPlace(target, tmpPosition)) {
      AddBlockEntity(target, tmpPosition);
      if (IsValidSize()) {
        isSucc = true;
      } else {
        RemoveBlockEntity(target.GetInstanceID());
        target.rotation = beforeRotation;
        AddBlockEntity(target, beforePosition);
      }
    } else {
      target.position = beforePosition;
      target.rotation = beforeRotation;
      AddBlockEntity(target, beforePosition);
      isSucc = false;
    }
    return isSucc;
  }

  /// <summary>
  /// Unregisters and destroys at once, without recording or restoring inventory; callers do that
  /// themselves.
  /// </summary>
  bool DeleteBlockDirect(Block block) {
    RemoveBlockEntity(block.transform.GetInstanceID());
    // DestroyImmediate, unlike Destroy, removes the child from Artifact at once, so CanDelete's
    // scan over Artifact's children sees the change in the same frame.
    DestroyImmediate(block.gameObject);
    return true;
  }

  /// <summary>
  /// Returns the part to inventory and records the delete while the block still exists, then
  /// unregisters and destroys it at once. Returns false when target has no Block component.
  /// </summary>
  bool DeleteBlock(Transform target) {
    Transform root = target;
    Block block = root.GetComponent<Block>();
    if (block) {
      RestoreItem(block);
      // ここのblockはまだ消されていないので、記録できる
      BuilderOperationManager.Instance.RecordOperationDelete(block);
      RemoveBlockEntity(root.GetInstanceID());
      DestroyImmediate(root.gameObject);
      return true;
    }
    return false;
  }

  Transform FindRootBlock(Transform target) {
    if (target.parent.parent && target.parent.parent.GetInstanceID() != Artifact.GetInstanceID()) {
      return target.parent.parent;
    } else if (target.parent && target.parent.GetInstanceID() != Artifact.GetInstanceID()) {
      return target.parent;
    }
    return target;
  }

  /// <summary>
  /// Computes each BuildingColliders cell of target at position the same way AddBlockEntity does.
  /// Returns true only when every cell's unit is free; a block with no collider children counts as
  /// fitting (0 of 0).
  /// </summary>
  bool HasSpace(Transform target, Vector3 position) {
    Transform colliders = target.FindChild("BuildingColliders");
    int total = colliders.childCount;
    int count = 0;
    for (int i = 0; i < total; i++) {
      Transform child = colliders.GetChild(i);
      Vector3 localPosition = MathUtil.TruncateVector3(target.rotation * child.localPosition);
      Vector3 cellPosition = localPosition + MathUtil.TruncateVector3(position);

      Vector3 unitPosition = GridManager.Instance.WorldToUnit(cellPosition);

      if (IsAllUnitsAvailable(unitPosition)) {
        count++;
      }
    }
    if (count == total) {
      return true;
    }
    return false;
  }

  /// <summary>
  /// A unit is free when it has no entry or a count of 0. RemoveBlockEntity leaves zero entries
  /// behind rather than deleting them.
  /// </summary>
  bool IsAllUnitsAvailable(Vector3 unitPosition) {
    bool isSucc = true;
    if (usedUnitPositions.ContainsKey(unitPosition)) {
      if (usedUnitPositions[unitPosition] > 0) {
        isSucc = false;
      }
    }

    return isSucc;
  }

  bool IsNeighborPositionsAvailable(Vector3 p) {
    bool isSucc = true;
    return isSucc;
  }


  /// <summary>
  /// Accepts the five listed block types and rejects any other type value.
  /// </summary>
  bool CanPlace(Transform target, Vector3 position) {
    bool isSucc = false;
    Block block = target.GetComponent<Block>();
    switch (block.type) {
    case Block.BlockType.BODY:
      isSucc = true;
      break;
    case Block.BlockType.TYRE:
      isSucc = true;
      break;
    case Block.BlockType.WEAPON:
      isSucc = true;
      break;
    case Block.BlockType.ACCESSORY:
      isSucc = true;
      break;
    case Block.BlockType.ENGINE:
      isSucc = true;
      break;
    default:
      isSucc = false;
      break;
    }
    return isSucc;
  }


  /// <summary>
  /// Keeps at least one BODY block. A BODY target starts the count at -1, so two BODY children
  /// under Artifact are needed, while any other type needs one. With one BODY and two tyres, the
  /// tyres can go but the body cannot. A null target returns false.
  /// </summary>
  bool CanDelete(Transform target) {
    if (target == null) {
      return false;
    }
    bool isSucc = false;
    int validBlockCount = 0;
    // Validate selected block
    Block block = target.GetComponent<Block>();
    switch (block.type) {
    case Block.BlockType.BODY:
      validBlockCount = -1;
      break;
    default:
      break;
    }

    // Find valid body
    foreach (Transform child in Artifact.transform) {
      Block childBlock = child.GetComponent<Block>();
      switch (childBlock.type) {
      case Block.BlockType.BODY:
        validBlockCount++;
        break;
      default:
        break;
      }
      if (validBlockCount > 0) {
        isSucc = true;
        break;
      }
    }

    return isSucc;
  }

  /// <summary>
  /// Compares the artifact's current bounding size, axis by axis, with GridManager.WorldSize; a
  /// size equal to the limit still fits.
  /// </summary>
  bool IsValidSize() {
    Vector3 limit = GridManager.Instance.WorldSize;
    Vector3 size = CalculateArtifactSize();
    if (limit.x >= size.x && limit.y >= size.y && limit.z >= size.z) {
      return true;
    }
    return false;
  }

  /// <summary>
  /// Tries the hit normal and the normal turned ±90 degrees about each axis. Each candidate offsets
  /// tmpPos by the block's length in that direction, and by one more ATOMICITY on the second pass.
  /// The first position passing HasSpace and CanPlace wins; null if none passes in either pass.
  /// </summary>
  Vector3? FindBuildPosition(Transform target, Vector3 normal, Vector3 tmpPos) {
    Vector3? result = null;

    // Rotations about the normal's own axis reproduce it. For (0,1,0) the list becomes up, up, up,
    // forward, back, left, right.
    List<Vector3> allDirs = new List<Vector3>() {
      normal,
      Quaternion.Euler(0, 90, 0) * (normal), // right
      Quaternion.Euler(0, -90, 0) * (normal),// left
      Quaternion.Euler(90, 0, 0) * (normal), // up
      Quaternion.Euler(-90, 0, 0) * (normal),// down
      Quaternion.Euler(0, 0, 90) * (normal),
      Quaternion.Euler(0, 0, -90) * (normal),
    };

    var limit = 2;
    for (int i = 0; i < limit; i++) {
      bool isSucc = false;
      foreach (Vector3 dir in allDirs) {
        float length = BlockHelper.GetLength(target, dir);
        float plus = length + (BlockHelper.ATOMICITY * i);
        Vector3 position = tmpPos + plus * dir;
        if (HasSpace(target, position) && CanPlace(target, position)) {
          result = position;
          isSucc = true;
          break;
        }
      }
      if (isSucc) {
        break;
      }
    }
    return result;
  }

  /// <summary>
  /// Same two-pass search as FindBuildPosition, over the six world axes in the order forward, back,
  /// right, left, up, down.
  /// </summary>
  Vector3? FindRotatePosition(Transform target, Vector3 tmpPos) {
    Vector3? result = null;

    List<Vector3> allDirs = new List<Vector3>() {
      Vector3.forward, //front
      Vector3.back, // back
      Vector3.right, // right
      Vector3.left,// left
      Vector3.up,// up
      Vector3.down,// down
    };

    var limit = 2;
    for (int i = 0; i < limit; i++) {
      bool isSucc = false;
      foreach (Vector3 dir in allDirs) {
        float length = BlockHelper.GetLength(target, dir);
        float plus = length + (BlockHelper.ATOMICITY * i);
        Vector3 position = tmpPos + plus * dir;
        if (HasSpace(target, position) && CanPlace(target, position)) {
          result = position;
          isSucc = true;
          break;
        }
      }
      if (isSucc) {
        break;
      }
    }
    return result;
  }

  /// <summary>
  /// Only the first matching axis of an exact unit normal counts. A positive normal uses the
  /// block's min on that axis and a negative one the negated max, so normal (0,-1,0) with max.y 2
  /// gives (0,-2,0). Normals not aligned to an axis give zero.
  /// </summary>
  Vector3 CalculateBuildPositionOffset(Transform target, Vector3 normal) {
    Vector3 max = GetMax(target);
    Vector3 min = GetMin(target);
    float xOffset = 0.0f;
    float yOffset = 0.0f;
    float zOffset = 0.0f;
    // Left-Front-Top
    if (normal.x == 1) {
      xOffset = 1.0f * min.x;
    } else if (normal.y == 1) {
      yOffset = 1.0f * min.y;
    } else if (normal.z == 1) {
      zOffset = 1.0f * min.z;
      // Right-Back-Bottom
    } else if (normal.x == -1) {
      xOffset = -1.0f * max.x;
    } else if (normal.y == -1) {
      yOffset = -1.0f * max.y;
    } else if (normal.z == -1) {
      zOffset = -1.0f * max.z;
    }
    return new Vector3(xOffset, yOffset, zOffset);
  }

  Vector3 GetMax(Transform target) {
    return BlockHelper.GetMax(target);
  }

  Vector3 GetMin(Transform target) {
    return BlockHelper.GetMin(target);
  }

  /// <summary>
  /// Logs each collider child's truncated world position.
  /// </summary>
  private void PrintChildren(Transform target) {
    Transform colliders = target.FindChild("BuildingColliders");
    for (int i = 0; i < colliders.childCount; i++) {
      Transform child = colliders.GetChild(i);
      print("c" + i + ":" + Vector3ToString(MathUtil.TruncateVector3(child.position)));
    }
  }

  #endregion


  #region Coloring
  /// <summary>
  /// Began recolors the touched block's root with blockColor if its color differs, recording the
  /// old color. Moved walks grid steps from the last colored block toward the finger and recolors
  /// each block found. Ended or Canceled closes the group and drops the selection. Only changed
  /// blocks are recorded, though a group is opened on every hit.
  /// </summary>
  void DetectColoring()
  {
    if (currentTouchPhase == TouchPhase.Began)
    {
      var hit = RaycastBlock(currentTouch.Position);
      if (hit.HasValue)
      {
        FindCurrentDirSurfaces();
        var hitInfo = hit.Value;
        targetBlock = GetRootTransformByHit(hitInfo);
        Color before = BlockHelper.GetColor(targetBlock);
        BuilderOperationManager.Instance.StartGrouping();
        if (before != blockColor) {
          SetColor(targetBlock);
          BuilderOperationManager.Instance.RecordOperationColor(targetBlock.GetComponent<Block>(), before);
          AudioManager.Instance.Play("PutBlock");
        }
        lastOperationBlockPosition = targetBlock.position;
        isOperating = true;
        mouseOrbit.IsActivated = false;
      }
    }
    else if (currentTouchPhase == TouchPhase.Moved) {
      if (isOperating) {
        Vector3 targetScreen = Camera.main.WorldToScreenPoint(lastOperationBlockPosition);
        Vector3 currentTouchPoint = Camera.main.ScreenToWorldPoint(new Vector3(currentTouch.Position.x, currentTouch.Position.y, targetScreen.z));
        Vector3 targetPosRaw = currentTouchPoint + currentTouchMovedOffset;
        Vector3 targetPos = GridManager.Instance.WorldToGrid(targetPosRaw);

        switch (currentMoveDirection) {
        case MOVE_DIRECTION.RIGHT:
        case MOVE_DIRECTION.LEFT:
          if (nearSurfaceAngleRight.x == 0.0f) { targetPos.x = lastOperationBlockPosition.x; }
          if (nearSurfaceAngleRight.y == 0.0f) { targetPos.y = lastOperationBlockPosition.y; }
          if (nearSurfaceAngleRight.z == 0.0f) { targetPos.z = lastOperationBlockPosition.z; }
          break;
        case MOVE_DIRECTION.UP:
        case MOVE_DIRECTION.DOWN:
          if (nearSurfaceAngleUp.x == 0.0f) { targetPos.x = lastOperationBlockPosition.x; }
          if (nearSurfaceAngleUp.y == 0.0f) { targetPos.y = lastOperationBlockPosition.y; }
          if (nearSurfaceAngleUp.z == 0.0f) { targetPos.z = lastOperationBlockPosition.z; }
          break;
        default:
          break;
        }

        List<Vector3> targets = FindSpaceBetween(lastOperationBlockPosition, targetPos);
        foreach (Vector3 t in targets) {
          Transform target = FindBlockByPosition(t);
          if (target != null) {
            Color before = BlockHelper.GetColor(target);
            targetBlock = target;
            // The anchor moves to the block's own position, which can differ from the step point t
            // for multi-cell blocks.
            lastOperationBlockPosition = targetBlock.position;
            if (before != blockColor) {
              SetColor(targetBlock);
              BuilderOperationManager.Instance.RecordOperationColor(targetBlock.GetComponent<Block>(), before);
              AudioManager.Instance.Play("PutBlock");
            }
          }
        }
      }
    }
    else if (currentTouchPhase == TouchPhase.Ended || currentTouchPhase == TouchPhase.Canceled) {
      isOperating = false;
      BuilderOperationManager.Instance.FinishGrouping();
      mouseOrbit.IsActivated = true;
      ResetTargetBlock();
    }
  }

  /// <summary>
  /// Applies the current blockColor. Used by the add, color and SelectColor paths.
  /// </summary>
  private void SetColor(Transform target) {
    BlockHelper.SetColor(target, blockColor);
  }

  /// <summary>
  /// Maps a placed block back to its prefab through its Block id and BlockSet.
  /// </summary>
  Transform GetBlockTypeFromInstance(Transform target) {
    int id = target.GetComponent<Block>().id;
    Transform item = BlockSet.Instance.GetOneById(id).gameObject.transform;
    return item;
  }

  /// <summary>
  /// An item is usable when it is in stock, or else when it can be added to the cart.
  /// </summary>
  bool CanUseItem(Block item) {
    if (InventoryItemStockDataManager.Instance.Has(item)) {
      return true;
    }
    if (InventoryCartDataManager.Instance.CanAddToCart(item)) {
      return true;
    }
    return false;
  }

  /// <summary>
  /// Same order as CanUseItem: stock is consumed first, and the item goes into the cart only when
  /// there is no stock. Returns false when neither applies.
  /// </summary>
  bool UseItem(Block item) {
    if (InventoryItemStockDataManager.Instance.Has(item)) {
      InventoryItemStockDataManager.Instance.Consume(item);
      return true;
    }
    if (InventoryCartDataManager.Instance.CanAddToCart(item)) {
      InventoryCartDataManager.Instance.AddToCart(item);
      return true;
    }
    return false;
  }

  /// <summary>
  /// Reverses UseItem: if the cart holds the item it is taken out, otherwise one is returned to
  /// stock.
  /// </summary>
  void RestoreItem(Block item) {
    if (InventoryCartDataManager.Instance.Has(item)) {
      InventoryCartDataManager.Instance.Takeout(item);
    } else {
      InventoryItemStockDataManager.Instance.Increase(item);
    }
  }
  #endregion


  #region Utility
  /// <summary>
  /// Shows the localized text for key msg for 2 seconds. It is also used for non-error messages
  /// such as the save result.
  /// </summary>
  private void ShowError(string msg) {
    StartCoroutine(_ShowError(msg));
  }

  private IEnumerator _ShowError(string msg) {
    var translatedMsg = LocalizationHelper.__(msg);
    errorMessageText.text = translatedMsg;
    yield return new WaitForSeconds(2.0f);
    errorMessageText.text = string.Empty;
  }

  /// <summary>
  /// Reloads the current scene by name.
  /// </summary>
  private void Reload()
  {
    Application.LoadLevel(Application.loadedLevelName);
  }

  /// <summary>
  /// Resets build settings and destroys the artifact, plus whichever of the save, stock, cart and
  /// operation singletons exist, before the menu is loaded.
  /// </summary>
  private void DestroyAll() {
    BuildSettings.Instance.Reset();
    Destroy(Artifact);
    if (_GameSaveLoad.HasInstance) {
      Destroy(_GameSaveLoad.Instance.gameObject);
    }
    if (InventoryItemStockDataManager.HasInstance) {
      Destroy(InventoryItemStockDataManager.Instance.gameObject);
    }
    if (InventoryCartDataManager.HasInstance) {
      Destroy(InventoryCartDataManager.Instance.gameObject);
    }
    if (BuilderOperationManager.HasInstance) {
      Destroy(BuilderOperationManager.Instance.gameObject);
    }
  }

  /// <summary>
  /// Clearing the target hides the wire frame on the next Update.
  /// </summary>
  private void ResetTargetBlock()
  {
    targetBlock = null;
  }
  #endregion


  #region Log
  string Vector3ToString(Vector3 vec3) {
    return MathUtil.FormatVector3(MathUtil.TruncateVector3(vec3));
  }
  #endregion

  /// <summary>
  /// Refuses to save when the cart's expenses cannot be paid; otherwise writes through
  /// _GameSaveLoad.SaveBinary.
  /// </summary>
  bool SaveArtifact() {
    if (!InventoryCartDataManager.Instance.CanPayExpenses()) {
      return false;
    }
    _GameSaveLoad.Instance.SaveBinary();
    return true;
  }

  /// <summary>
  /// Marks the artifact and the save object to survive loading the TryRun scene.
  /// </summary>
  void GoToTryRun() {
    DontDestroyOnLoad(Artifact);
    DontDestroyOnLoad(_GameSaveLoad.Instance);
    Application.LoadLevel("TryRun");
  }

  void GoToMenu() {
    DestroyAll();
    Application.LoadLevel("Menu");
  }

  #region Button Handlers
  /// <summary>
  /// Asks for confirmation first. OK saves and shows the result; Cancel does nothing.
  /// </summary>
  public void OnClickSaveButton() {
    AudioManager.Instance.Play("Click");
    var message = LocalizationHelper.__("CONFIRM_TO_SAVE");
    UIAlertManager.Instance.Create(message, () => {
      // OK
      if (SaveArtifact()) {
        ShowError("SAVED");
        AudioManager.Instance.Play("Save");
      } else {
        ShowError("FAILED_TO_SAVE");
        AudioManager.Instance.Play("Fail");
      }
    }, () => {
      // Cancel
    });
  }

  public void OnClickTryRunButton() {
    AudioManager.Instance.Play("Click");
    UILoadingManager.Instance.Show();
    GoToTryRun();
  }

  /// <summary>
  /// OK saves and leaves for the menu, but if expenses cannot be paid it shows a no-money alert and
  /// stays. Cancel leaves without saving. Both exits go through DestroyAll.
  /// </summary>
  public void OnClickBackButton() {
    AudioManager.Instance.Play("Click");
    var message = LocalizationHelper.__("SAVE_AND_EXIT");
    UIAlertManager.Instance.Create(message, () => {
      // OK
      if (!InventoryCartDataManager.Instance.CanPayExpenses()) {
        UIAlertManager.Instance.Create(LocalizationHelper.__("NO_MONEY"));
        return;
      }
      _GameSaveLoad.Instance.SaveBinary();
      UILoadingManager.Instance.Show();
      GoToMenu();
    }, () => {
      // Cancel
      UILoadingManager.Instance.Show();
      GoToMenu();
    }, true);
  }

  /// <summary>
  /// Dispatches on the selected UI object's name, so button names in the scene have to match these
  /// strings. SelectButton enters MOVE mode. Undo and redo are skipped while
  /// BuilderOperationManager reports an operation in progress.
  /// </summary>
  public void OnClickBuildingButton() {
    GameObject target = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;

    switch (target.name) {
    case "AddButton":
      SelectMode(BuildMode.ADD);
      AudioManager.Instance.Play("Select");
      break;
    case "SelectButton":
      SelectMode(BuildMode.MOVE);
      AudioManager.Instance.Play("Select");
      break;
    case "DeleteButton":
      SelectMode(BuildMode.DELETE);
      AudioManager.Instance.Play("Select");
      break;
    case "InventoryButton":
      SelectMode(BuildMode.ADD);
      UIInventoryManager.Instance.Open();
      AudioManager.Instance.Play("Select");
      break;
    case "ColorButton":
      UIColorPaletteManager.Instance.Open();
      SelectMode(BuildMode.COLOR);
      AudioManager.Instance.Play("Select");
      break;
    case "UndoButton":
      if (BuilderOperationManager.Instance.IsOperating) {
        return;
      }
      BuilderOperationManager.Instance.PerformUndo();
      AudioManager.Instance.Play("UndoBlock");
      break;
    case "RedoButton":
      if (BuilderOperationManager.Instance.IsOperating) {
        return;
      }
      BuilderOperationManager.Instance.PerformRedo();
      AudioManager.Instance.Play("UndoBlock");
      break;
    }
  }

  /// <summary>
  /// Switching modes drops the current target and notifies OnBuildModeChanged listeners.
  /// </summary>
  public void SelectMode(BuildMode mode) {
    buildMode = mode;
    ResetTargetBlock();
    OnBuildModeChanged(buildMode);
  }

  private void SelectBuildingButton(Button button) {
    button.interactable = false;
  }
  #endregion


  #region Other Event Handlers
  /// <summary>
  /// Each panel-open handler stops camera orbiting and hides the BlockHolder preview, and the
  /// matching close handler restores both. TouchManagerChanged separately ignores touches while
  /// these panels are open.
  /// </summary>
  void HandleInventoryOpened () {
    mouseOrbit.IsActivated = false;
    BlockHolder.Instance.gameObject.SetActive(false);
  }

  void HandleInventoryClosed () {
    mouseOrbit.IsActivated = true;
    BlockHolder.Instance.gameObject.SetActive(true);
  }

  void HandleColorPaletteOpened () {
    mouseOrbit.IsActivated = false;
    BlockHolder.Instance.gameObject.SetActive(false);
  }

  void HandleColorPaletteClosed () {
    mouseOrbit.IsActivated = true;
    BlockHolder.Instance.gameObject.SetActive(true);
  }

  void HandleShopPanelOpened () {
    mouseOrbit.IsActivated = false;
    BlockHolder.Instance.gameObject.SetActive(false);
  }

  void HandleShopPanelClosed () {
    mouseOrbit.IsActivated = true;
    BlockHolder.Instance.gameObject.SetActive(true);
  }

  void HandleFullscreenPanelOpened () {
    mouseOrbit.IsActivated = false;
    BlockHolder.Instance.gameObject.SetActive(false);
  }

  void HandleFullscreenPanelClosed () {
    mouseOrbit.IsActivated = true;
    BlockHolder.Instance.gameObject.SetActive(true);
  }
  #endregion
}
