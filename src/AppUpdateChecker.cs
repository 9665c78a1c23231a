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

		isAlreadyChecked = true;

		var currentVersion = "1.0";
		
		// Check for Store version
		currentVersion = CurrentBundleVersion.version;
		
		// compare current version to app store public version
		StoreVersionChecker.Instance.IsLatest (currentVersion, (bool obj) => {
			if (! obj) {
				
				string text = LocalizationHelper.__ ("NEWVERSION_AVAILABLE");

				UIAlertManager.Instance.Create (text, () => {
					StoreVersionChecker.Instance.OpenStore ();
				});
			}
		});
	}
}
