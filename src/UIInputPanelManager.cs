/*
 * Shows one text-input dialog at a time, built from a prefab under the first Canvas found. Each
 * Create overload builds the panel, then chooses the callbacks, whether the no button shows, and
 * the default text. Closing reads the input, destroys the panel, fires OnClosed, and only then
 * runs the matching callback.
 */
using UnityEngine;
using System;

public class UIInputPanelManager : MonoSingleton<UIInputPanelManager>
{
	private const string panelPrefabPath = "Prefabs/UI/InputBgPanel";

	public UnityEngine.UI.Image panelPrefab;

	private UnityEngine.UI.Image panel;

	private bool isShown;

	private Action<string> callback;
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
			// An Inspector-assigned prefab takes precedence, and Resources is used only when none
			// is set.
			panelPrefab = Resources.Load<UnityEngine.UI.Image>(panelPrefabPath);
		}
	}

	// Use this for initialization
	void Start()
	{
	}

	// Update is called once per frame
	void Update()
	{
	}

	public void Create(string body, Action<string> yesAction)
	{
		MakeAlertPanel(body);
		
		panel.GetComponent<UIInputPanel>().noButton.gameObject.SetActive(false);
		
		callback = yesAction;

		OnOpened();
	}

	public void Create(string body, Action<string> yesAction, string defaultText)
	{
		MakeAlertPanel(body);
		
		panel.GetComponent<UIInputPanel>().noButton.gameObject.SetActive(false);

		panel.GetComponent<UIInputPanel>().inputField.text = defaultText;
		
		callback = yesAction;
		
		OnOpened();
	}

	public void Create(string body, Action<string> yesAction, Action noAction)
	{        
		MakeAlertPanel(body);

		callback = yesAction;
		noCallback = noAction;

		OnOpened();
	}

	public void Create(string body, Action<string> yesAction, Action noAction, string defaultText)
	{        
		MakeAlertPanel(body);

		panel.GetComponent<UIInputPanel>().inputField.text = defaultText;

		callback = yesAction;
		noCallback = noAction;
		
		OnOpened();
	}

	public void Create(string body)
	{
		MakeAlertPanel(body);

		panel.GetComponent<UIInputPanel>().noButton.gameObject.SetActive(false);

		OnOpened();
	}

	private void MakeAlertPanel(string body)
	{
		// Callbacks are cleared first so a dialog created without them cannot fire an earlier
		// dialog's actions.
		callback = null;
		noCallback = null;

		if (panelPrefab == null)
		{
			Debug.LogWarning("Couldn't find prefab from " + panelPrefabPath);
		}

		if (panel != null)
		{
			// The previous panel is removed immediately so only one dialog exists under the
			// canvas.
			DestroyImmediate(panel.gameObject);
		}

		isShown = true;

		Canvas canvas = FindObjectOfType(typeof(Canvas)) as Canvas;

		panel = Instantiate(panelPrefab, Vector3.zero, Quaternion.identity) as UnityEngine.UI.Image;
		panel.transform.SetParent(canvas.transform, false);
		panel.transform.SetAsLastSibling();

		UIInputPanel inputPanel = panel.GetComponent<UIInputPanel>();

		inputPanel.bodyText.text = body;

		inputPanel.OnClicked += ClickedCallback;
	}

	public void ClickedCallback(UIInputPanel.RESPONSE response)
	{
		AudioManager.Instance.Play("Click");

		UIInputPanel alert = panel.GetComponent<UIInputPanel>();
	
		// The text is read before the panel is destroyed, because it is passed to the yes callback
		// afterwards.
		string text = alert.inputField.text;

		alert.OnClicked -= ClickedCallback;

		isShown = false;

		OnClosed();

		// Callbacks run after the panel is destroyed and OnClosed has fired, so a callback can
		// open a new dialog.
		Destroy(panel.gameObject);

		if (response == UIInputPanel.RESPONSE.YES)
		{
			if (callback != null)
				callback(text);
		}
		else if (response == UIInputPanel.RESPONSE.NO)
		{
			if (noCallback != null)
				noCallback();
		}
	}
	
}
