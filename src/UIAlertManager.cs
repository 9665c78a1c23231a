using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// Shows one alert at a time over the UI. With one action (or none) the panel offers OK only;
/// with two it offers Yes and No, or OK and Cancel.
/// </summary>
public class UIAlertManager : MonoSingleton<UIAlertManager>
{
	private const string panelPrefabPath = "Prefabs/UI/AlertBgPanel";

	public Image panelPrefab;

	private Image panel;

	private bool isShown;

	private Action callback;
	private Action noCallback;

	public static Action OnOpened = () => { };
	public static Action OnClosed = () => { };

	public bool IsShown {
		get {
			return isShown;
		}
	}

	void Awake()
	{
		if (panelPrefab == null)
		{
			panelPrefab = Resources.Load<Image>(panelPrefabPath);
		}
	}

	public void Create(string body)
	{
		Create(body, null);
	}

	public void Create(string body, Action okAction)
	{
		MakeAlertPanel(body, "OK", "");

		panel.GetComponent<UIAlertPanel>().noButton.gameObject.SetActive(false);

		callback = okAction;

		OnOpened();
	}

	public void Create(string body, Action yesAction, Action noAction)
	{
		Create(body, yesAction, noAction, false);
	}

	/// <summary>
	/// isOkCancel labels the two buttons OK and Cancel instead of Yes and No.
	/// </summary>
	public void Create(string body, Action yesAction, Action noAction, bool isOkCancel)
	{
		MakeAlertPanel(body, isOkCancel ? "OK" : "Yes", isOkCancel ? "Cancel" : "No");

		callback = yesAction;
		noCallback = noAction;

		OnOpened();
	}

	public void __(string key)
	{
		Create(LocalizationHelper.__(key));
	}

	public void __(string key, Action okAction)
	{
		Create(LocalizationHelper.__(key), okAction);
	}

	public void __(string key, Action yesAction, Action noAction)
	{
		Create(LocalizationHelper.__(key), yesAction, noAction);
	}

	private void MakeAlertPanel(string body, string yesLabel, string noLabel)
	{
		callback = null;
		noCallback = null;

		if (panelPrefab == null)
		{
			Debug.LogWarning("Couldn't find prefab from " + panelPrefabPath);
		}

		// Only one panel at a time; an open one is replaced, closed, and its callbacks are lost.
		if ((bool)panel)
		{
			if (isShown)
			{
				OnClosed();
			}
			DestroyImmediate(panel.gameObject);
		}

		isShown = true;

		Canvas canvas = FindObjectOfType(typeof(Canvas)) as Canvas;

		panel = Instantiate(panelPrefab, Vector3.zero, Quaternion.identity) as Image;
		panel.transform.SetParent(canvas.transform, false);
		panel.transform.SetAsLastSibling();

		UIAlertPanel alert = panel.GetComponent<UIAlertPanel>();

		alert.bodyText.text = body;
		alert.yesButton.GetComponentInChildren<Text>().text = yesLabel;
		alert.noButton.GetComponentInChildren<Text>().text = noLabel;

		alert.OnClicked += ClickedCallback;
	}

	public void ClickedCallback(UIAlertPanel.RESPONSE response)
	{
		AudioManager.Instance.Play("Click");

		UIAlertPanel alert = panel.GetComponent<UIAlertPanel>();

		// Closes the panel before running the callback, so a callback can open a new alert.
		alert.OnClicked -= ClickedCallback;

		isShown = false;

		OnClosed();

		Destroy(panel.gameObject);

		Action action = response == UIAlertPanel.RESPONSE.YES ? callback : noCallback;
		if (action != null)
		{
			action();
		}
	}
}
