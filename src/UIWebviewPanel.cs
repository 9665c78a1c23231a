/*
 * Provides the control bar for an in-app browser. Each button handler only raises the static
 * OnBrowserButtonClicked with its BrowserButton value, and subscribers carry out the navigation.
 * Start closes the panel, so it begins hidden.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIWebviewPanel : MonoInstance<UIWebviewPanel> {
	public Image barPanel;

	public enum BrowserButton {
		FORWARD,
		BACK,
		RELOAD,
		CLOSE
	}

	bool isOpened = false;
	public bool IsOpened {
		get { 
			return isOpened;
		}
	}

	public static Action OnOpened = () => { };
	public static Action OnClosed = () => { };
	public static Action<BrowserButton> OnBrowserButtonClicked = (BrowserButton button) => { };


	void Start () {
		Close ();
	}

	void Update () {

	}

	public void Open () {
		gameObject.SetActive (true);
		isOpened = true;
		OnOpened ();
	}

	public void Close () {
		gameObject.SetActive (false);
		isOpened = false;
		OnClosed ();
	}

	public void HandleForwardButtonClicked () {
		OnBrowserButtonClicked (BrowserButton.FORWARD);
	}

	public void HandleBackButtonClicked () {
		OnBrowserButtonClicked (BrowserButton.BACK);
	}

	public void HandleReloadButtonClicked () {
		OnBrowserButtonClicked (BrowserButton.RELOAD);
	}

	public void HandleCloseButtonClicked () {
		OnBrowserButtonClicked (BrowserButton.CLOSE);
	}

	/// <summary>
	/// sizeDelta equals the bar's size only when its anchors coincide; with stretched anchors it is
	/// the difference from the anchored area.
	/// </summary>
	public Vector2 GetBarSizeDelta () {
		return barPanel.GetComponent<RectTransform> ().sizeDelta;
	}
}
