/*
 * Shows one block instance in a preview view and lets touch gestures turn it. SetBlock
 * instantiates the prefab under the holder on the GUI layer, centers its rotated bounds at the
 * world origin, and sets the GUI camera's distance from the block's size. Each LateUpdate points
 * the GUI camera like the main camera and recenters the block whenever its rotation has changed. A
 * press pauses camera orbiting, and a pan turns the block about the block axes nearest the
 * camera's up or right, then snaps it to a fixed set of Euler angles when the pan ends. The
 * release restores orbiting and raises OnRotated.
 */
using UnityEngine;
using TouchScript.Gestures;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using UnityEngine.EventSystems;

public class BlockHolder : MonoInstance<BlockHolder> {

	public Text blockNameText;
	public Text blockUnitSizeText;

	private const float BASE_CAMERA_DISTANCE = 12f;
	public GameObject mainCamera;
	public GameObject GUICamera;
	private MouseOrbitImproved mouseOrbit;
	private BlockBuilder builder;
	
	private Transform block;
	/// <summary>
	/// Weapons and tyres get HORIZONTAL, which keeps only yaw while panning, and every other block
	/// gets BOTH.
	/// </summary>
	private PAN_DIRECTION panDirection = PAN_DIRECTION.UNDEFINED;
	private TARGET_TYPE targetType;

	private float cameraDistance;
	/// <summary>
	/// Last rotation the block was centered for. LateUpdate compares it against the live rotation
	/// to decide whether to recenter.
	/// </summary>
	private Quaternion internalRotation;

	private ROTATION_STATE rotationState = ROTATION_STATE.NONE;

	private ROTATION_DIRECTION rotatingDirection;
	private bool isRotating;

	public static event RotateAction OnRotated;

	/// <summary>
	/// Signed block axes chosen at pan start as the turning axes for horizontal and vertical drags.
	/// </summary>
	private Vector3 nearSurfaceAngleUp = Vector3.zero;
	private Vector3 nearSurfaceAngleRight = Vector3.zero;
	
	public float rotativeSensitivityX = 5f;
	public float rotativeSensitivityY = 5f;

	public ROTATION_STATE RotationState
	{
		get
		{
			return rotationState;
		}
	}
	
	public bool IsRotating
	{
		get
		{
			return isRotating;
		}
	}

	void Awake () 
	{
		base.Awake ();
		mainCamera = Camera.main.gameObject;
		mouseOrbit = mainCamera.GetComponent<MouseOrbitImproved> ();
		cameraDistance = BASE_CAMERA_DISTANCE;
	}

	void Start () 
	{
		builder = BlockBuilder.Instance;
		if (!builder)
		{
			throw new Exception ("Must set BlockBuilder");
		}
		
		if (blockNameText == null)
		{
			throw new Exception ("Must set blockTextName");
		}
	}

	void Update ()
	{
	}
	
	/// <summary>
	/// The GUI camera sits along the orbit's base direction at cameraDistance and copies the main
	/// camera's rotation, so the preview is seen from the same angle as the scene.
	/// </summary>
	void LateUpdate()
	{
		GUICamera.transform.position = mouseOrbit.BasePosition.normalized * cameraDistance;
		GUICamera.transform.rotation = mainCamera.transform.rotation;

		if(! internalRotation.Equals(block.rotation))
		{
			SetBlockPosition();
			internalRotation = block.rotation;
		}
	}

	void FixedUpdate() 
	{
	}
	
	/// <summary>
	/// Any previous instance is destroyed immediately, so GetBlock and LateUpdate never see it
	/// again.
	/// </summary>
	public void SetBlock(Transform blockPrefab)
	{
		if(block)
		{
			DestroyImmediate(block.gameObject);
			block = null;
		}
		block = (Transform)Instantiate(blockPrefab, new Vector3(0, 0, 0), blockPrefab.rotation);

		blockNameText.text = LocalizationHelper.__(block.GetComponent<Block>().displayName);

		// The unit size is shown as a label such as "3x1x1".
		Vector3 unit = block.GetComponent<Block>().GetUnitSize();
		blockUnitSizeText.text = unit.x + "x" + unit.y + "x" + unit.z;
		block.parent = transform;

		int layerGUI = LayerMask.NameToLayer("GUI");
		SetLayerRecursively(block, layerGUI);
		
		// Recorded before centering so that the next LateUpdate does not recenter again.
		internalRotation = block.rotation;
		
		Vector3 sizes = BlockHelper.GetSize(block);

		// Scales with the block's diagonal. For example, a size of 0.75 by 0.25 by 0.25 has
		// magnitude 0.83, giving about 9.95.
		cameraDistance = (sizes.magnitude) * BASE_CAMERA_DISTANCE;
		
		SetBlockPosition();

		if (block.GetComponent<Block>().type == Block.BlockType.WEAPON)
		{
			panDirection = PAN_DIRECTION.HORIZONTAL;
		}
		else if (block.GetComponent<Block>().type == Block.BlockType.TYRE)
		{
			panDirection = PAN_DIRECTION.HORIZONTAL;
		}
		else
		{
			panDirection = PAN_DIRECTION.BOTH;
		}
	}

	public void SetBlock(Transform blockPrefab, Color color)
	{
		SetBlock(blockPrefab);
		SetColor(color);
	}
	
	/// <summary>
	/// GetCenter is the offset of the rotated bounds center from the pivot, so moving the pivot to
	/// its negation puts that center at the world origin.
	/// </summary>
	private void SetBlockPosition()
	{
		Vector3 center = BlockHelper.GetCenter (block);
		
		block.position = -center;
	}
	
	private void SetBlockHolderCollider()
	{
		BoxCollider blockCollider = block.GetComponent<BoxCollider> ();
		Vector3 blockSizes = blockCollider.size;
		float maxSize = Mathf.Max (new float[]{blockSizes.x, blockSizes.y, blockSizes.z});

		BoxCollider holderCollider = GetComponent<BoxCollider>();
		holderCollider.size = new Vector3 (maxSize, maxSize, maxSize);
		holderCollider.center = Vector3.zero;
	}
	
	private void SetLayerRecursively(Transform t, int layer)
	{
		t.gameObject.layer = layer;
		
		for (int i = 0; i < t.childCount; i++)
		{
			SetLayerRecursively(t.GetChild(i), layer);
		}
	}
	
	public void SetColor(Color col)
	{
		if (block)
		{
			BlockHelper.SetColor(block, col);
		}
	}
	
	public Transform GetBlock()
	{
		return block;
	}
	
	/// <summary>
	/// Snaps the live rotation to quarter turns before returning it, which changes the block
	/// itself.
	/// </summary>
	public Quaternion GetRotation()
	{
		NormalizeRotation ();
		return block.rotation;
	}
	
	public void ResetRotation()
	{
		block.rotation = Quaternion.identity;
	}
	
	private void NormalizeRotation()
	{
		if(block == null)
		{
			return;
		}
		Vector3 euler = block.eulerAngles;
		euler.x = Mathf.Round (euler.x / 90.0f) * 90.0f;
		euler.y = Mathf.Round (euler.y / 90.0f) * 90.0f;
		euler.z = Mathf.Round (euler.z / 90.0f) * 90.0f;
		euler = MathUtil.TruncateVector3(euler, 10);

		block.eulerAngles = euler;
	}

	private void OnGUI() 
	{
	}
	
	void OnDrawGizmos()
	{
	}
	
	private void AddEventsListener()
	{
		GetComponent<PanGesture>().Panned += HandlePanned;
		GetComponent<PanGesture>().PanStarted += HandlePanStarted;
		GetComponent<PanGesture>().PanCompleted += HandlePanCompleted;
		GetComponent<PressGesture>().Pressed += HandlePressed;
		GetComponent<ReleaseGesture> ().Released += HandleReleased;
	}
	
	private void RemoveEventsListener()
	{
		GetComponent<PanGesture>().Panned -= HandlePanned;
		GetComponent<PanGesture>().PanStarted -= HandlePanStarted;
		GetComponent<PanGesture>().PanCompleted -= HandlePanCompleted;
		GetComponent<PressGesture>().Pressed -= HandlePressed;
		GetComponent<ReleaseGesture> ().Released -= HandleReleased;
	}
	
	/// <summary>
	/// The gesture components must be on this object. Rotation is snapped on both enable and
	/// disable, so the block is never left at an odd angle.
	/// </summary>
	void OnEnable()
	{
		AddEventsListener ();
		NormalizeRotation ();
		isRotating = false;

	}
	
	void OnDisable()
	{
		RemoveEventsListener ();
		NormalizeRotation ();
		isRotating = false;
	}

	#region TouchScript EventHandlers 

	/// <summary>
	/// Multi-touch presses are ignored, and so are presses made while a UI element is selected.
	/// Orbiting stays active in those cases.
	/// </summary>
	private void HandlePressed (object sender, EventArgs e)
	{
		PressGesture gesture = sender as PressGesture;
		if(gesture.ActiveTouches.Count > 1)
		{
			return;
		}



		if(EventSystem.current.currentSelectedGameObject != null)
		{
			return;
		}

		mouseOrbit.IsActivated = false;
		isRotating = true;
		rotationState = ROTATION_STATE.PRESSED;
	}

	/// <summary>
	/// Runs on every release, even after an ignored press, and raises OnRotated each time.
	/// </summary>
	private void HandleReleased (object sender, EventArgs e)
	{
		mouseOrbit.IsActivated = true;
		isRotating = false;

		OnRotated ();
		rotationState = ROTATION_STATE.RELEASED;
	}

	private void HandlePanStarted (object sender, System.EventArgs e)
	{
		PanGesture gesture = sender as PanGesture;

		// The first movement fixes the drag axis for the whole pan; a tie goes to horizontal.
		Vector2 deltaPosition = gesture.ScreenPosition - gesture.PreviousScreenPosition;

		if(Mathf.Abs(deltaPosition.x) >= Mathf.Abs(deltaPosition.y))
		{
			rotatingDirection = ROTATION_DIRECTION.HORIZONTAL;
		}
		else
		{
			rotatingDirection = ROTATION_DIRECTION.VERTICAL;
		}

		Transform guiCam = GUICamera.transform;

		List<Vector3> nearSurfaces = new List<Vector3> ();
		nearSurfaces.Add (block.up);
		nearSurfaces.Add (-block.up);
		nearSurfaces.Add (block.right);
		nearSurfaces.Add (-block.right);
		nearSurfaces.Add (block.forward);
		nearSurfaces.Add (-block.forward);

		float minDistanceUp = float.PositiveInfinity;
		float minDistanceRight = float.PositiveInfinity;

		// Compares the six signed block axes to the camera's up and right as unit vectors. Because
		// the test is <=, the later axis wins a tie.
		foreach (Vector3 vector3 in nearSurfaces)
		{
			float tempDistanceBetweenUp = Vector3.Distance(vector3.normalized, guiCam.up.normalized);
			if(tempDistanceBetweenUp <= minDistanceUp)
			{
				minDistanceUp = tempDistanceBetweenUp;
				nearSurfaceAngleUp = vector3;
			}

			float tempDistanceBetweenRight = Vector3.Distance(vector3.normalized, guiCam.right.normalized);
			if(tempDistanceBetweenRight <= minDistanceRight)
			{
				minDistanceRight = tempDistanceBetweenRight;
				nearSurfaceAngleRight = vector3;
			}
		}

		rotationState = ROTATION_STATE.PAN_STARTED;
	}

	private void HandlePanned (object sender, System.EventArgs e)
	{
		PanGesture gesture = sender as PanGesture;
		Vector2 deltaPosition = gesture.ScreenPosition - gesture.PreviousScreenPosition;

		// Only single-touch pans rotate, though the state is set to PANNED either way.
		if(gesture.ActiveTouches.Count == 1)
		{
			float factorX = deltaPosition.x * rotativeSensitivityX;
			float factorY = deltaPosition.y * rotativeSensitivityY;

			if(rotatingDirection == ROTATION_DIRECTION.HORIZONTAL)
			{
				block.Rotate(nearSurfaceAngleUp, -factorX, Space.World);
			}
			else
			{
				block.Rotate(nearSurfaceAngleRight, factorY, Space.World);
			}

			// Drops pitch and roll after every step, so HORIZONTAL blocks only ever turn about
			// world up.
			if(panDirection == PAN_DIRECTION.HORIZONTAL)
			{
				Vector3 euler = block.rotation.eulerAngles;
				block.rotation = Quaternion.Euler(new Vector3(0, euler.y, 0));
			}
				
		}
		rotationState = ROTATION_STATE.PANNED;
	}

	private void HandlePanCompleted (object sender, System.EventArgs e)
	{
		Quaternion snap = GetSnappedRotation ();

		block.rotation = snap;
		
		NormalizeRotation ();
		rotationState = ROTATION_STATE.PAN_COMPLETED;
	}
	#endregion

	/// <summary>
	/// Tries every Euler triple drawn from the list and keeps the one closest to the current
	/// rotation by Quaternion.Angle. That is 343 candidates for quarter turns and 27 for half
	/// turns. The 360 seed exceeds any possible angle, so one candidate is always chosen, and ties
	/// go to the last one tried.
	/// </summary>
	private Quaternion CalculateSnappedRotation(List<float> fixedDegrees)
	{
		float minValue = 360f;

		Quaternion resultQuaternion = Quaternion.identity;
		Vector3 resultEuler = Vector3.zero;

		foreach (float degreeX in fixedDegrees)
		{
			foreach (float degreeY in fixedDegrees)
			{
				foreach(float degreeZ in fixedDegrees)
				{
					Vector3 newEuler = new Vector3(degreeX, degreeY, degreeZ);
					Quaternion newQuaternion = Quaternion.Euler(newEuler);
					float angle = Quaternion.Angle (block.rotation, newQuaternion);
					if (angle <= minValue)
					{
						minValue = angle;
						resultQuaternion = newQuaternion;
						resultEuler = newEuler;
					}
				}
			}
		}
		
		return resultQuaternion;
	}
	
	private Quaternion GetSnappedRotation ()
	{
		List<float> halfTurnDegrees = new List<float>{-180f, 0f, 180f};
		List<float> quarterTurnDegrees = new List<float>{-270f, -180f, -90f, 0f, 90f, 180f, 270f};

		// Tyres snap only to half turns on each axis.
		if (block.GetComponent<Block>().type == Block.BlockType.TYRE)
		{
			return CalculateSnappedRotation (halfTurnDegrees);
		}
		else
		{
			return CalculateSnappedRotation (quarterTurnDegrees);
		}
	}
		
	public enum PAN_DIRECTION
	{
		UNDEFINED = -1,
		BOTH = 0,
		HORIZONTAL = 1,
		VERTICAL = 2,
	}

	public enum ROTATION_DIRECTION
	{
		HORIZONTAL,
		VERTICAL
	}


	public enum ROTATION_STATE
	{
		NONE = -1,
		PRESSED, 
		RELEASED, 
		PAN_STARTED,
		PANNED,
		PAN_COMPLETED
	}


	public delegate void RotateAction();

	public enum TARGET_TYPE
	{
		SELECTING = 0,
		PLACED = 1
	}
}
