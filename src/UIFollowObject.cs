/// <summary>
/// Keeps a UI element over a world object each frame by projecting the object's position plus an
/// offset into screen space. The element is hidden by scaling it to zero when the object is beyond
/// hideDistance from the main camera, or is behind the camera. Start replaces the canvas and target
/// references with the first Canvas found and this object's own RectTransform.
/// </summary>
public class UIFollowObject : UnityEngine.MonoBehaviour {

    public UnityEngine.RectTransform canvasRectT;
    public UnityEngine.RectTransform target;
    public UnityEngine.Transform objectToFollow;
    public UnityEngine.Vector3 offset = new UnityEngine.Vector3(0f, 2f, 0f);
    public float hideDistance = 80.0f;
    public float fadeDistance = 15.0f;

    public UIFollowObject() {}

    private void Start () {
        canvasRectT = UnityEngine.Object.FindObjectOfType<UnityEngine.Canvas>().GetComponent<UnityEngine.RectTransform>();
        target = this.gameObject.GetComponent<UnityEngine.RectTransform>();
    }

    private void Update () {
        var dist = UnityEngine.Vector3.Distance(UnityEngine.Camera.main.transform.position, objectToFollow.position);
        
        if(dist > hideDistance){
            target.localScale = UnityEngine.Vector3.zero;
        } else {
            var camFwd = UnityEngine.Camera.main.transform.TransformDirection(UnityEngine.Vector3.forward);
            var camTg = objectToFollow.position - UnityEngine.Camera.main.transform.position;

            // A positive dot product of the camera's forward direction and the camera-to-object
            // vector means the object is in front. For example, forward (0,0,1) and an object 10
            // units behind give -10, so the element is hidden instead of being drawn at a
            // projected point.
            float dot = UnityEngine.Vector3.Dot(camFwd, camTg);    

            if(dot > 0) {
                target.localScale = UnityEngine.Vector3.one;
                UnityEngine.Vector3 offsetPosition = objectToFollow.position + offset;
                UnityEngine.Vector2 v2 = UnityEngine.RectTransformUtility.WorldToScreenPoint(UnityEngine.Camera.main, offsetPosition);
                target.transform.position = v2;
            } else {
                target.localScale = UnityEngine.Vector3.zero;
            }
        }
    }
}
