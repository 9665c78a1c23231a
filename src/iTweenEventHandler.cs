/*
 * Receives per-step Vector2 move values and completion calls, and forwards each one to a delegate
 * that can be assigned; calls with no delegate set are dropped.
 */
using System;
using UnityEngine;

public class iTweenEventHandler : MonoBehaviour {
	public Action<Vector2> OnUpdateMoveDelegate {
		get;
		set;
	}
	
	public void OnUpdateMove (Vector2 value) {
		if (OnUpdateMoveDelegate != null) {
			OnUpdateMoveDelegate (value);
		}
	}
	
	public Action OnCompleteDelegate {
		get;
		set;
	}
	
	public void OnComplete () {
		if (OnCompleteDelegate != null) {
			OnCompleteDelegate ();
		}
	}
}
