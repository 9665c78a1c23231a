/*
 * Sends a fake in-app purchase record to a sales history register endpoint. The Post button builds
 * a result from the current guid, which serves as both the transaction id and the receipt suffix.
 * RegisterSalesHistory posts it as form fields with a username and password. The callback formats
 * the URL, response headers and the start of the body into result for display, and Refresh Guid
 * makes a new id for the next post.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class TestSalesHistoryRegister : MonoBehaviour {

	private string guid;

	private string result = string.Empty;

	private bool sandbox = true;


	void Start () {
		// The "N" format gives 32 hex digits with no hyphens.
		this.guid = System.Guid.NewGuid().ToString("N");
	}
	
	void Update () {
	}

	void OnGUI () {
		if (GUILayout.Button("Post")) {

			InAppPurchaseResult iapResult = new InAppPurchaseResult();
			iapResult.receipt = "Dummyreceipt" + this.guid;
			iapResult.sku = "com.dordevo.battlecarcraft.iap.gold2";
			iapResult.sandbox = true;
			iapResult.transactionId = this.guid;

			this.RegisterSalesHistory(iapResult);
		}
		GUILayout.Label(this.guid);

		if (GUILayout.Button("Refresh Guid")) {
			this.guid = System.Guid.NewGuid().ToString("N");

		}
		GUILayout.Label(this.result);

	}

	/// <summary>
	/// お買い物履歴データを登録
	/// </summary>
	private void RegisterSalesHistory(InAppPurchaseResult iapResult) {

		string url = "https://platform.example/auth/iap/saleshistory/register";

		string platform = String.Empty;
		if (Application.platform == RuntimePlatform.Android) {
			platform = "android";
		} else if (Application.platform == RuntimePlatform.IPhonePlayer) {
			platform = "ios";
		}

		// Overrides the platform detected above, so every post sends android.
		platform = "android";

		// The boolean is sent as the string "1" or "0".
		string sandbox = "0";
		if (iapResult.sandbox) {
			sandbox = "1";
		}
		
		//POSTでセットするデータ
		Dictionary<string, string> data = new Dictionary<string, string>() {
			{"transactionId", iapResult.transactionId},
			{"appId", CurrentBundleVersion.bundleIdentifier},
			{"productId", iapResult.sku},
			{"udid", PreviewLabs.PlayerPrefs.GetGuid()},
			{"receipt", iapResult.receipt},
			{"version", CurrentBundleVersion.version},
			{"platform", platform},
			{"sandbox", sandbox}
		};
		
		string username = "YOUR_AUTH_USERNAME";
		string password = "YOUR_AUTH_PASSWORD";
		
		WWWManager.Instance.RequestPost(
			url,
			data,
			username, 
			password,
			(WWW www) => {
				this.result = this.ResponseHeader(www);
			}
		);
	}

	/// <summary>
	/// HTTPレスポンス
	/// </summary>
	private string ResponseHeader(WWW www) {
		string st = string.Empty;
		
		st += www.url;
		st += "\n\n";
		foreach (KeyValuePair<string,string> kvp in www.responseHeaders) {
			st += kvp.Key + ":" + kvp.Value;
			st += "\n";
		}
		
		// The body is added only when the request has no error.
		if (www.error == null) {
			//コンテンツの長さの制限のために50文字あたりで切る
			st += "\n";
			// Mathf.Min keeps Substring in range for short bodies; a 120-character body is cut to
			// its first 50, while a 30-character body is kept whole.
			int len = Mathf.Min(50, www.text.Length);
			st += www.text.Substring(0, len);
		}

		return st;
	}
}
