/*
 * Hides the loading overlay through UILoadingManager's shared instance when this scene starts.
 */
using UnityEngine;

public class BuildSceneController: MonoBehaviour {
	void Start() {
		UILoadingManager.Instance.Hide();
	}

	void Update() {
	}
}
