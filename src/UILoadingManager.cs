/*
 * Keeps one loading overlay. On its first call, Show loads the prefab from Resources if none is
 * set in the inspector, creates the panel and parents it under the first Canvas found. Every Show
 * then activates the panel, moves it to the end of its siblings and raises OnShown. Hide
 * deactivates the panel if one exists, and raises OnHidden either way.
 */
using UnityEngine;

using UnityEngine.UI;

public class UILoadingManager : MonoSingleton<UILoadingManager> {
    private const string panelPrefabPath = "Prefabs/UI/LoadingPanel";
    public static System.Action OnShown = () =>
    {
    };
    public static System.Action OnHidden = () =>
    {
    };

    // ----- inspector -----
    public Image panelPrefab; // UILoadingPanel depends UI.Image
    private Image panel;
    private bool isShown = false;

    public bool IsShown {
        get {
            return isShown;
        }
    }

    void Awake() {
    }

    void Start ()
    {
    }
    
    void Update ()
    {
	}
    
    public void Show() {
        if (panel == null) {
            if( panelPrefab == null)
            {
                panelPrefab = Resources.Load<Image> (panelPrefabPath);
            }

            // UILoadingPanel は Imageコンポーネント にもともと依存しているので実質 Image.FindObjectOfType～になる
            panel = Instantiate(panelPrefab, Vector3.zero, Quaternion.identity) as Image;
            var canvas = FindObjectOfType(typeof(Canvas)) as Canvas;
            // Passing false keeps the prefab's local layout rather than its world position.
            panel.transform.SetParent(canvas.transform, false);
        }
        panel.gameObject.SetActive(true);

        // Being the last sibling makes the panel draw above the canvas's other children.
        panel.transform.SetAsLastSibling();

        isShown = true;

        OnShown();
    }
    
    public void Hide() {
        // Hide before any Show creates nothing but still raises OnHidden.
        if (panel != null) {
            panel.gameObject.SetActive(false);
        }

        isShown = false;

        OnHidden();
    }

    Canvas FindCurrentCanvas() {
        var can = GameObject.Find("Canvas");
        return can.GetComponent<Canvas>();
    }
}
