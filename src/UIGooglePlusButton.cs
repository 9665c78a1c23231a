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
		if (SA_Singleton<GooglePlayConnection>.Instance.IsConnected == true) {
			MonoSingleton<UIAlertManager>.Instance.__("CONFIRM_DISCONNECT", () => {
				SA_Singleton<GooglePlayConnection>.Instance.Disconnect();
			}, () => {
				
			});
		} else {
			SA_Singleton<GooglePlayConnection>.Instance.Connect();
		}
	}
}
