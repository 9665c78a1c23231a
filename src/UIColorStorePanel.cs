/// <summary>
/// List of stored colours, capped at maxItemCount, with the newest or most recently used first.
/// </summary>
public class UIColorStorePanel : MonoSingleton<UIColorStorePanel> {

    public UnityEngine.GameObject colorItemPrefab;    
    public UnityEngine.UI.Image list;
	
    public int maxItemCount = 16;

    public UIColorStorePanel() {}

    // Use this for initialization
    private void Start () {
        // clear
        foreach(UnityEngine.Transform child in this.list.transform){
            UnityEngine.Object.Destroy(child.gameObject);
        }
        // Destroy waits for the end of the frame, so the cleared children leave the list now and
        // do not count toward maxItemCount while the saved colours are added.
        this.list.transform.DetachChildren();

        // Stored colours are added with save set to false so that loading them does not write them
        // back.
        var savedColors = ColorStoreDataManager.Instance.GetAll(maxItemCount);
        foreach(var col in savedColors){
            AddItem(col, false);
        }
    }
    
    // Update is called once per frame
    private void Update () {
    }

    public void AddItem(UnityEngine.Color color, bool save = true, bool first = false){
        UnityEngine.GameObject item = (UnityEngine.GameObject)UnityEngine.Object.Instantiate(this.colorItemPrefab, UnityEngine.Vector3.zero, UnityEngine.Quaternion.identity);
        item.GetComponent<UIColorPaletteItem>().SetColor(color);
        item.transform.SetParent(this.list.transform, false);
        if(first){
            item.transform.SetAsFirstSibling();
        }

        if(save){
            ColorStoreDataManager.Instance.Add(color);
        }

        // A click moves the item to the front; the index is read at click time because items
        // change position.
        item.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => {
        	int itemIndex = item.transform.GetSiblingIndex();             
            this.MoveItemFirst(itemIndex);
        });

        // check
        if(this.list.transform.childCount > maxItemCount){
            UnityEngine.Object.Destroy(this.list.transform.GetChild(maxItemCount).gameObject);
        }
    }

    /// <summary>
    /// The view and the stored data both move the same index, so they have to stay in the same
    /// order.
    /// </summary>
    public void MoveItemFirst(int index){
        this.list.transform.GetChild(index).SetAsFirstSibling() ;
        ColorStoreDataManager.Instance.MoveFirst(index);
    }
}
