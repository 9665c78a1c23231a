/// <summary>
/// Builds and controls the colour palette window. Start hides the window, clears the palette panel
/// and fills it with swatches: a 27-colour grid, two fixed colours, then one per ColorSet material.
/// Each swatch is a prefab instance given its colour and parented under the palette panel. Open and
/// Close toggle the GameObject, track IsOpened and raise the static OnOpened or OnClosed events.
/// Tabs are chosen by the clicked button's name, and the chosen tab's button is made
/// non-interactable to mark it as current.
/// </summary>
public class UIColorPaletteManager : MonoInstance<UIColorPaletteManager> {
    public UnityEngine.UI.Image colorItemPanelPrefab;
    public UnityEngine.UI.Button cancelButton;
    public UnityEngine.UI.Button paletteTab;
    public UnityEngine.UI.Button pickerTab;
    public UnityEngine.UI.Image palettePanel;
    public UnityEngine.UI.Image pickerPanel;

    public static System.Action<UnityEngine.Color> OnColorChanged;
    public static System.Action OnOpened;
    public static System.Action OnClosed;
        
    private System.Collections.Generic.List<UnityEngine.UI.Image> itemPanels = new System.Collections.Generic.List<UnityEngine.UI.Image>();
    private bool isOpened = false;

    public UIColorPaletteManager() {}

    public bool IsOpened {
        get{return isOpened;}
    }

    private void OnEnable() {
    }

    private void OnDisable() {
    }
    
    private void Awake() {
        base.Awake();
    }

    // Use this for initialization
    private void Start () {
        // Close deactivates the GameObject and raises OnClosed, so the window starts hidden; the
        // rest of Start still runs and builds the swatches.
        this.Close();

        // clear all
        var panels = new UnityEngine.UI.Image[]{
            this.palettePanel
        };
        foreach(var panel in panels){
            // Existing children are only queued here, because Destroy completes at the end of the
            // frame.
            foreach(UnityEngine.Transform child in panel.transform){
                UnityEngine.Object.Destroy(child.gameObject);
            }
        }

        var rValues = new System.Collections.Generic.List<float>(){ 0, 0.5f, 1 };
        var colors = new System.Collections.Generic.List<UnityEngine.Color>(){
            new UnityEngine.Color(0.56f,0.443f,0.31f,1),
            new UnityEngine.Color(0.56f,0.57f,0.58f,1)            
        };
        // Three levels per channel give 27 colours from black to white.
        foreach(var r in rValues){
            foreach(var g in rValues){
                foreach(var b in rValues){
                    var col = new UnityEngine.Color(r,g,b,1);
                    this.Add(col);
                }
            }
        }

        // Swatches appear in the order they are added: the grid colours, then these two, then the
        // ColorSet materials.
        foreach(var col in colors){            
            this.Add(col);
        }

        foreach(var mat in ColorSet.Instance.GetAll()){            
            this.Add(mat);
        }

        SelectTab("PaletteButton");
    }
    
    // Update is called once per frame
    private void Update () {
    }

    private void Add(UnityEngine.Material material){
        var newItem = UnityEngine.Object.Instantiate(this.colorItemPanelPrefab);
        var script = newItem.GetComponent<UIColorPaletteItem>();
        // Only the material's colour is used; the swatch keeps no reference to the material.
        script.SetColor(material.color);
        newItem.transform.SetParent(this.palettePanel.transform, false);
    }

    private void Add (UnityEngine.Color color) {
        var newItem = UnityEngine.Object.Instantiate(this.colorItemPanelPrefab);
        var script = newItem.GetComponent<UIColorPaletteItem>();
        script.SetColor(color);
        newItem.transform.SetParent(this.palettePanel.transform, false);
    }

    public void Open(){
        this.gameObject.SetActive(true);
        isOpened = true;

        // The static events are raised only when something has subscribed.
        if(OnOpened != null){
            OnOpened();
        }
    }

    public void Close(){
        this.gameObject.SetActive(false);
        isOpened = false;

        if(OnClosed != null){
            OnClosed();
        }
    }

    public void OnClickColorPaletteButton(){
        Open();

        AudioManager.Instance.Play("Click");
    }

    public void OnClickCancelButton(){
        Close();

        AudioManager.Instance.Play("Click");
    }

    private void SelectTab(string tabName){        
        // DisableAll first re-enables both tab buttons and hides both panels, so only the chosen
        // panel ends up visible; an unknown name leaves both hidden.
        this.DisableAll();
        switch(tabName){
            case "PaletteButton":
            this.paletteTab.interactable = false;
            this.palettePanel.gameObject.SetActive(true);
            break;

            case "PickerButton":
            this.pickerTab.interactable = false;
            this.pickerPanel.gameObject.SetActive(true);
            break;
        }        
    }

    public void OnClickTabButton(){
        // The tab is identified by the selected GameObject's name, so the tab buttons must be
        // named "PaletteButton" or "PickerButton"; any other name does nothing and plays no sound.
        var gObj = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;

        switch(gObj.name){
            case "PaletteButton":
            case "PickerButton":
            SelectTab(gObj.name);
            AudioManager.Instance.Play("Select");
            break;
        }
    }

    public void DisableAll(){
        UnityEngine.UI.Button[] buttons = new UnityEngine.UI.Button[]{
            this.paletteTab,
            this.pickerTab
        };
        UnityEngine.UI.Image[] panels = new UnityEngine.UI.Image[]{
            this.palettePanel,
            this.pickerPanel          
        };

        foreach(var b in buttons){
            b.interactable = true;
        }

        foreach(var p in panels){
            p.gameObject.SetActive(false);
        }
    }
}
