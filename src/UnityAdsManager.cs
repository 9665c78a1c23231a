/*
 * Shows a rewarded video ad from one fixed placement. Show does nothing when ads are unsupported
 * or not ready, so in that case neither callback runs. A finished view calls callback; any other
 * result calls noCallback.
 */
using UnityEngine;
using System;
using UnityEngine.Advertisements;

public class UnityAdsManager : MonoSingleton<UnityAdsManager> {
	const string zoneId = "rewardedVideo";
	
	void Awake () {
	}

	public static bool CanShow () {
		if (Advertisement.isSupported && Advertisement.IsReady (zoneId)) {
			return true;
		}

		return false;
	}

	public static void Show (Action callback, Action noCallback) {
		if (!CanShow ()) {
			return;
		}

		var options = new ShowOptions { 
			resultCallback = result => {
				if (result == ShowResult.Finished) {
					callback ();
				} else {
					noCallback ();
				}
			}
		};

		Advertisement.Show (zoneId, options);
	}
}
