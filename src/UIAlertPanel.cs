using UnityEngine;

using UnityEngine.UI;

/// <summary>
/// The alert panel prefab: a message with Yes (or OK) and No (or Cancel) buttons.
/// </summary>
public class UIAlertPanel : MonoBehaviour {

    public Text bodyText;
    public Button yesButton;
    public Button noButton;

    public System.Action<RESPONSE> OnClicked = (UIAlertPanel.RESPONSE obj) => {};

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
