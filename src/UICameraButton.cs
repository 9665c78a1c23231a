/// <summary>
/// Takes a screenshot through the main camera's ScreenCapture component without the UI, then hands
/// the image to a share intent with fixed text.
/// </summary>
public class UICameraButton : MonoInstance<UICameraButton> {

    string DATA_PATH = string.Empty;

    public UICameraButton() {}

    // Use this for initialization
    private void Start () {
        DATA_PATH = UnityEngine.Application.dataPath + "/../Screenshot/";
    }
    
    // Update is called once per frame
    private void Update () {
    }

    public void OnClick(){
        Capture();
    }

    public void Capture(System.Action callback = null){
        AudioManager.Instance.Play("Snap");

        var recorder = UnityEngine.Camera.main.GetComponent<ScreenCapture>();

        // ignore UI
        UnityEngine.Canvas currentCanvas = UnityEngine.Object.FindObjectOfType<UnityEngine.Canvas>();
        // The first Canvas found is hidden so that the captured image leaves the UI out.
        if(currentCanvas){
            currentCanvas.gameObject.SetActive(false);
        }

        // The canvas is restored and the optional callback is run only inside the Take callback,
        // once the texture exists; if Take never calls back, the UI stays hidden.
        recorder.Take((tex) => {
            string shareText = " http://m.games.example/battlecarcraft #battlecarcraft";
            AndroidSocialGate.StartShareIntent("Share Result", shareText, tex);

            if(currentCanvas){
                currentCanvas.gameObject.SetActive(true);
            }

            if(callback != null){
                callback.Invoke();
            }
        });
    }
}
