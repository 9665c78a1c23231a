/// <summary>
/// Stores a capacity value and shows it against MaxCapacity in the label; for example, 250 gives
/// "250 / 1000".
/// </summary>
public class UICapacityPanel : MonoInstance<UICapacityPanel> {
    public UnityEngine.UI.Text capacityLabel;

    private int capacity;
    public int MaxCapacity = 1000;

    public UICapacityPanel() {}

    public int Capacity{
        get{return capacity;}
        set{
            capacity = value;
            capacityLabel.text = capacity + " / " + MaxCapacity;
        }
    }
}
