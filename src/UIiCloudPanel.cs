/*
 * Lets the player save game data to iCloud or load it back. Each button confirms through an alert
 * and then asks the cloud data manager to start. The completion events report the outcome and
 * clear isOperating, which blocks new requests in the meantime.
 */
using System;
using UnityEngine;

public class UIiCloudPanel : MonoInstance<UIiCloudPanel> {

	public static Action OnOpened = () => { };
	public static Action OnClosed = () => { };

	bool isOpened = false;
	public bool IsOpened{
		get {
			return isOpened;
		}
	}

	/// <summary>
	/// This is set only when the manager accepted a request, and only the completion handlers clear
	/// it.
	/// </summary>
	bool isOperating = false;

	// ui
	public UnityEngine.UI.Text statusText;
	
	// Subscribed for the panel's whole life, so an operation that ends while it is closed still
	// clears isOperating.
	protected override void Awake () {
		base.Awake ();
		CloudDataManager.OnCloudDataSaved += HandleCloudDataSaved;
		CloudDataManager.OnCloudSavedDataLoaded += HandleCloudSavedDataLoaded;
	}
	
	void OnDestroy () {
		CloudDataManager.OnCloudDataSaved -= HandleCloudDataSaved;
		CloudDataManager.OnCloudSavedDataLoaded -= HandleCloudSavedDataLoaded;
	}

	void Start () {
		SetStatusMessage (string.Empty);
		Close ();
	}

	void Update () {
	}
	
	public void Open () {
		// make active
		gameObject.SetActive (true);
		
		isOpened = true;
		OnOpened ();

		// clear the message
		SetStatusMessage (string.Empty);
	}

	public void Close () {
		// make deactive
		gameObject.SetActive (false);
		
		isOpened = false;
		OnClosed ();
	}
	
	/// <summary>
	/// The text is a localization key, so status values are keys such as "SAVING" rather than
	/// display text. Nothing happens without a status label.
	/// </summary>
	void SetStatusMessage (string text) {
		if (statusText != null) {
			statusText.text = LocalizationHelper.__ (text);
		}
	}

	#region button callbacks
	public void HandleSaveClicked () {
		// A click during a running operation is ignored entirely, without even the click sound.
		if (isOperating) {
			return;
		}

		AudioManager.Instance.Play ("Click");
		
		if (iCloudManager.Instance.CheckCloudAvailability ()) {
			UIAlertManager.Instance.__ ("CONFIRM_TO_CLOUD_SAVE", () => {
				// A false return means nothing started, so no status is shown and no completion is
				// awaited.
				if (CloudDataManager.Instance.SaveDocuments ()) {
					isOperating = true;
					SetStatusMessage ("SAVING");
				} else {
					isOperating = false;
				}

			}, () => {
			});
		} else {
			UIAlertManager.Instance.__ ("ICLOUD_UNAVAILABLE");
		}
	}

	public void HandleLoadClicked () {
		if (isOperating) {
			return;
		}

		AudioManager.Instance.Play ("Click");

		// Loading checks for saved data before checking cloud availability, so a missing save
		// gives its own message.
		if (! CloudDataManager.Instance.HasSaveData ()) {
			UIAlertManager.Instance.__("NO_DATA_TO_SYNC");
			return;
		}

		if (iCloudManager.Instance.CheckCloudAvailability ()) {
			UIAlertManager.Instance.__ ("CONFIRM_TO_CLOUD_SYNC", () => {
				if (CloudDataManager.Instance.LoadDocuments ()) {
					isOperating = true;
					SetStatusMessage ("SYNCING");
				} else {
					isOperating = false;
				}
			}, () => {
			});
		} else {
			UIAlertManager.Instance.__ ("ICLOUD_UNAVAILABLE");
		}
	}
	#endregion
	
	#region callback methods
	void HandleCloudDataSaved (bool success) {
		if (success) {
			UIAlertManager.Instance.__ ("CLOUD_SAVE_SUCCESS");
		} else {
			UIAlertManager.Instance.__ ("CLOUD_SAVE_FAIL");
		}

		SetStatusMessage (string.Empty);
		isOperating = false;
	}

	void HandleCloudSavedDataLoaded (CloudDataManager.LoadResult result) {
		// On success the alert's confirm action shows the loading screen and reloads the Menu
		// scene. LATEST and other results only show a message.
		if (result == CloudDataManager.LoadResult.SUCCESS) {

			UIAlertManager.Instance.__ ("CLOUD_SYNC_SUCCESS_AND_LOAD", () => {
				UILoadingManager.Instance.Show ();
				Application.LoadLevel ("Menu");
			});
		} else if (result == CloudDataManager.LoadResult.LATEST) {
			UIAlertManager.Instance.__ ("CLOUD_SYNC_LATEST");
		} else {
			UIAlertManager.Instance.__ ("CLOUD_SYNC_FAIL");
		}

		SetStatusMessage (string.Empty);
		isOperating = false;
	}
	#endregion
}
