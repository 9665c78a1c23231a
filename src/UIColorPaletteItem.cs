/// <summary>
/// A single swatch that stores a colour and tints its panel with it. Clicking it makes that colour
/// the builder's current colour, moves the picker sliders to match and closes the palette.
/// </summary>
public class UIColorPaletteItem : UnityEngine.MonoBehaviour {

    private UnityEngine.Color color;
    public UnityEngine.UI.Image itemPanel;

    public UIColorPaletteItem() {}

    public UnityEngine.Color Color{
        get{ return color; }
    }

    private void Awake () {
    }
    
    // Use this for initialization
    private void Start () {
        Build();
    }
    
    // Update is called once per frame
    private void Update () {
    }

    public void SetColor(UnityEngine.Color col){
        color = col;
        itemPanel.color = col;
    }

    private void Build(){
    }

    public void OnClickItem(){
        BlockBuilder.Instance.SelectColor(color);
        UIColorPickerManager.Instance.SetSliderValuesByColor(color);
        
        UIColorPaletteManager.Instance.Close();
    }
}
