/// <summary>
/// Mixes a colour from three RGB sliders, shows each channel as a 0 to 255 number plus a preview,
/// and saves the previewed colour to the colour store when the preview is clicked.
/// </summary>
public class UIColorPickerManager : MonoInstance<UIColorPickerManager> {
    public UnityEngine.UI.Slider RSlider;
    public UnityEngine.UI.Slider GSlider;
    public UnityEngine.UI.Slider BSlider;
    public UnityEngine.UI.Text RValueText;
    public UnityEngine.UI.Text GValueText;
    public UnityEngine.UI.Text BValueText;
    public UnityEngine.UI.Image previewImage;

    public UIColorPickerManager() {}

    // Use this for initialization
    private void Start () {
    }
    
    // Update is called once per frame
    private void Update () {
    }

    public void HandleSliderValueChanged(float value){
        // The passed value is ignored. All three sliders are read, so a change on any one
        // refreshes every label and the preview.
        var rValue = RSlider.value;
        var gValue = GSlider.value;
        var bValue = BSlider.value;

        // Values are floored after scaling; for example, 0.5 gives 127 and 1 gives 255.
        RValueText.text = UnityEngine.Mathf.FloorToInt(rValue * 255).ToString();
        GValueText.text = UnityEngine.Mathf.FloorToInt(gValue * 255).ToString();
        BValueText.text = UnityEngine.Mathf.FloorToInt(bValue * 255).ToString();

        previewImage.color = new UnityEngine.Color(rValue, gValue, bValue, 1);
    }

    public void HandleClickPreviewImage() {
        var color = previewImage.color;
        // Saves the colour and places its swatch first in the store list.
        UIColorStorePanel.Instance.AddItem(color, true, true);
    }

    public void SetSliderValuesByColor(UnityEngine.Color color) {
        this.RSlider.value = color.r;
        this.GSlider.value = color.g;
        this.BSlider.value = color.b;
    }
}
