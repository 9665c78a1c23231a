/*
 * Posts the first stored car build to a craft upload endpoint. Start loads entry 0. The Post
 * button collects the text fields, then captures a screenshot through the ScreenCapture component
 * on the main camera. In the capture callback it sends the JPEG thumbnail and the build bytes as
 * binary fields. The response ends up in responseText, which OnGUI shows on later repaints.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Test post craft.
/// </summary>
public class TestPostCraft : MonoBehaviour {
	private const string URL = "http://localhost:8080/api/craft/data/add";
	private const string AUTH_USERNAME = "YOUR_AUTH_USERNAME";
	private const string AUTH_PASSWORD = "YOUR_AUTH_PASSWORD";

	private CarEntity entity = null;

	private string responseText = null;

	/// <summary>
	/// スタート
	/// </summary>
	void Start () {
		// OnGUI reads entity.name on every repaint, so index 0 must exist in the build data.
		entity = BuildDataDataManager.Instance.Get(0);
	}
	
	/// <summary>
	/// アップデート
	/// </summary>
	void Update () {
	}

	/// <summary>
	/// GUI
	/// </summary>
	void OnGUI () {
		GUILayout.Label(entity.name);
		if (GUILayout.Button("Post")) {
			this.PostCraftData();
		}
		GUILayout.Label(this.responseText);
	}

	/// <summary>
	/// クラフトデータをポストする
	/// </summary>
	private void PostCraftData () {
		
		//POSTでセットするデータ
		Dictionary<string, string> data = new Dictionary<string, string>() {
			{"udid", PreviewLabs.PlayerPrefs.GetGuid()},
			{"title", entity.name},
			{"description", "gaiyo"},
			{"username", "namae"},
			{"is_sale", "1"},
			{"app_version", CurrentBundleVersion.version},
			{"platform","ios"}
		};

		//Thumbnailはカメラに貼っているスクリプトで撮ったやつを送る
		Camera.main.GetComponent<ScreenCapture>().Take((Texture2D texture) => {

			// Encoding happens inside the capture callback because the texture is only available
			// once Take hands it over.
			byte[] thumbnail = texture.EncodeToJPG();
			byte[] content = entity.data;

			Dictionary<string, byte[]> binaryData = new Dictionary<string, byte[]>() {
				{"thumbnail", thumbnail},
				{"content", content},
			};

			//送信完了したら、レスポンスをメッセージで表示する
			WWWManager.Instance.RequestPost(
				TestPostCraft.URL,
				data,
				binaryData,
				TestPostCraft.AUTH_USERNAME, 
				TestPostCraft.AUTH_PASSWORD,
				(WWW www) => {
					// Each response replaces the previous text: first the header summary, then the
					// body appended after it.
					this.responseText = WWWManager.Instance.ResponseHeader(www);
					this.responseText +=  www.text;
				}
			);
		});
	}
}
