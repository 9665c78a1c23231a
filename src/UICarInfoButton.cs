/// <summary>
/// Forwards a button press to the car info panel's toggle.
/// </summary>
public class UICarInfoButton : MonoInstance<UICarInfoButton> {
    public UICarInfoButton() {}

    public void ToggleCarInfoPanel() {
        UICarInfoPanel.Instance.TogglePanel();
    }
}
