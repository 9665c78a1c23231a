using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Mirrors the room status message every frame while the label is enabled.
/// </summary>
public class UIRoomStatusText : MonoBehaviour
{
    public Text statusText;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
        // Skips the update when no MultiplayManager exists yet, so the text keeps its last value.
        if (MultiplayManager.HasInstance
            && statusText != null 
            && statusText.enabled) {
            statusText.text = MultiplayManager.Instance.roomStatusMessage;
        }
	}
}
