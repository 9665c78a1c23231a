using UnityEngine;

public class UIGameCenterButton : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void OnClicked() {
		// Initialisation starts only when the player is not signed in; the leaderboard is
		// requested right afterwards either way.
		if (GameCentersManager.Instance.IsAuthenticated == false) {
			GameCentersManager.Instance.Init();
		}

		GameCentersManager.Instance.ShowLeaderBoards();
	}
}
