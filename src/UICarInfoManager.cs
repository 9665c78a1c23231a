/// <summary>
/// Gives static entry points that open or close the car info panel by handing off to it.
/// ToggleCarInfoPanel flips the panel's active state based on its activeSelf.
/// </summary>
public class UICarInfoManager : MonoInstance<UICarInfoManager> {
    public UICarInfoManager() {}

    private void Awake() {
        base.Awake();
    }

    // Use this for initialization
    private void Start () {
    }
    
    // Update is called once per frame
    private void Update () {
    }

    public static void Open() {
        UICarInfoPanel.Open();
    }

    public static void Close() {
        UICarInfoPanel.Close();
    }

    public void ToggleCarInfoPanel() {
        var showed = UICarInfoPanel.instance.gameObject.activeSelf;
        UICarInfoPanel.instance.gameObject.SetActive(!showed);
    }
}
