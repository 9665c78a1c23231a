/*
 * Holds the input dialog's widgets and forwards yes or no clicks as a single RESPONSE. The empty
 * default delegate lets clicks without a subscriber do nothing.
 */
using UnityEngine;

using UnityEngine.UI;

public class UIInputPanel : MonoBehaviour {

    public Text bodyText;
	public InputField inputField;
	public Button yesButton;
	public Button noButton;

    public System.Action<RESPONSE> OnClicked = (UIInputPanel.RESPONSE obj) => {};

    public enum RESPONSE {
        YES,
        NO
    }

    public void OnClickedYes() {
        OnClicked(RESPONSE.YES);
    }

    public void OnClickedNo() {
        OnClicked(RESPONSE.NO);
    }
}
