/*
 * Toggles gameplay video recording from one button. Start asks the recording manager whether a
 * recording is already running, so the label matches it. A click flips the local flag and swaps
 * the label. It then either stops the recording and plays it back, or starts a new recording named
 * after the player's car.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIVideoCameraButton : MonoBehaviour {
	bool isRecording;
	Button button;
	public Text recText;
	public Text text;

	/// <summary>
	/// The recording events are static, so they are removed here to stop them calling into a
	/// destroyed button.
	/// </summary>
	void OnDestroy() {
		EveryplayManager.ReadyForRecording -= HandleReadyForRecording;
		EveryplayManager.RecordingStarted -= HandleRecordingStarted;
		EveryplayManager.RecordingStopped -= HandleRecordingStopped;
	}

	void Start () {
		button = gameObject.GetComponent<Button> ();

		EveryplayManager.ReadyForRecording += HandleReadyForRecording;
		EveryplayManager.RecordingStarted += HandleRecordingStarted;
		EveryplayManager.RecordingStopped += HandleRecordingStopped;

		if (EveryplayManager.Instance.IsRecording ()) {
			isRecording = true;
			ChangeButtonState (isRecording);
		} else {
			isRecording = false;
			ChangeButtonState (isRecording);
		}
	}

	void Update () {

	}

	/// <summary>
	/// Only one of the two labels is visible at a time: recText while recording, text otherwise.
	/// </summary>
	void ChangeButtonState(bool recording) {
		if (recording) {
			recText.gameObject.SetActive (true);
			text.gameObject.SetActive (false);
		} else {
			recText.gameObject.SetActive (false);
			text.gameObject.SetActive (true);
		}
	}

	public void HandleClicked() {
		AudioManager.Instance.Play("Click");

		if (isRecording) {
			isRecording = false;
			ChangeButtonState (isRecording);

			EveryplayManager.Instance.StopRecording ();
			EveryplayManager.Instance.PlayLastRecording();

			
		} else {
			isRecording = true;
			ChangeButtonState (isRecording);

			string carName = BuildSettings.Instance.playerCarEntity.name;

			EveryplayManager.Instance.StartRecordingWithCarName (carName);
		}
	}


	/// <summary>
	/// This only ever enables the button. A false readiness leaves it as it is.
	/// </summary>
	public void HandleReadyForRecording(bool isReady) {
		// enable record button
		if (isReady) {
			button.enabled = true;
		}
	}

	public void HandleRecordingStarted() {
	}

	public void HandleRecordingStopped() {
	}
}
