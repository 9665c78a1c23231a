/*
 * Checks whether rotating an object 90 degrees about X changes the local positions of the children
 * under its BuildingColliders child. Each button records those positions, rotates the chosen
 * object, records them again, and logs how many post-rotation positions have no match in the
 * earlier list.
 */
using UnityEngine;
using System.Collections.Generic;

public class TestRotatedChildPosition : MonoBehaviour {
	public Transform obj1;
	public Transform obj2;

	void Start () {
	}
	
	void Update () {
	
	}

	void OnGUI () {
		if (GUI.Button(new Rect(10, 10, 100, 50), "Obj1")) {
			this.RotateAndCheck(this.obj1);
		}

		if (GUI.Button(new Rect(10, 120, 100, 50), "Obj2")) {
			this.RotateAndCheck(this.obj2);
		}
	}

	private void RotateAndCheck (Transform obj) {
		List<Vector3> childrenPositions = ShowChildPosition(obj);
		// Rotate is cumulative, so each press adds another 90 degrees to the current orientation.
		obj.Rotate(new Vector3(90, 0, 0));
		List<Vector3> childrenPositionAtRotated = ShowChildPosition(obj);
		
		foreach (Vector3 childPosition in childrenPositions) {
			// Remove drops only one matching entry per earlier position, so duplicates are paired
			// one to one; whatever remains counts as changed.
			childrenPositionAtRotated.Remove(childPosition);
		}
		
		Debug.Log ("Diff:" + childrenPositionAtRotated.Count);
	}
	
	private List<Vector3> ShowChildPosition (Transform obj) {
		List<Vector3> positions = new List<Vector3>();
		
		// The object must have a child named BuildingColliders; only its immediate children are
		// recorded.
		Transform parentTransform = obj.FindChild("BuildingColliders");
		for (int i=0; i<parentTransform.childCount; i++) {
			Transform child = parentTransform.GetChild(i);
			
			// Only the local position is recorded.
			Vector3 localPos = MathUtil.TruncateVector3(child.localPosition, 1000);
			
			positions.Add(localPos);
		}
		
		return positions;
	}
}
