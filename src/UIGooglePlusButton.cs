using UnityEngine;

public class UIGooglePlusButton : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void OnClick() {
		// When connected, disconnecting needs the player's confirmation; when not connected, it
		// connects at once.
		if (GooglePlayConnection.Instance.IsConnected == true) {
			UIAlertManager.Instance.__("CONFIRM_DISCONNECT", () => {
				GooglePlayConnection.Instance.Disconnect();
			}, () => {
				
			});
		} else {
			GooglePlayConnection.Instance.Connect();
		}
	}
}
