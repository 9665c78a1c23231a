/*
 * Compares the running bundle version with the store's public version at most once per run, and
 * only when a network is reachable. If the store reports a newer version, it shows a localized
 * alert whose confirm action opens the store page.
 */
using UnityEngine;

public class AppUpdateChecker : MonoSingleton<AppUpdateChecker> {
	
	static bool isAlreadyChecked = false;
	public static bool IsAlreadyChecked {
		get {
			return isAlreadyChecked;
		}
	}

	void Awake () {
	}

	public void Check () {
		if (isAlreadyChecked) {
			return;
		}
		
		if (Application.internetReachability == NetworkReachability.NotReachable) {
			return;
		}

		// The flag is set before the asynchronous comparison starts, so repeated calls cannot
		// start a second check. An offline call returns before this line, so a later call can
		// still try.
		isAlreadyChecked = true;

		// Check for Store version
		var currentVersion = CurrentBundleVersion.version;
		
		// compare current version to app store public version
		StoreVersionChecker.Instance.IsLatest (currentVersion, (bool isLatest) => {
			if (! isLatest) {
				
				string text = LocalizationHelper.__ ("NEWVERSION_AVAILABLE");

				UIAlertManager.Instance.Create (text, () => {
					StoreVersionChecker.Instance.OpenStore ();
				});
			}
		});
	}
}
