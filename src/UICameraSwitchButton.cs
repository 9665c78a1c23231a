/// <summary>
/// Each click toggles the main camera between follow and orbit by enabling one of its
/// CarSmoothFollow and FollowOrbit components and disabling the other, then plays a click sound.
/// </summary>
public class UICameraSwitchButton : UnityEngine.MonoBehaviour {
    private bool isOrbit = false;

    public UICameraSwitchButton() {}

    public void OnClick() {
        // isOrbit starts false, so the first click switches to orbit; a component missing from the
        // camera is skipped.
        isOrbit = !isOrbit;

        var smoothFollow = UnityEngine.Camera.main.GetComponent<CarSmoothFollow>();
        if(smoothFollow){
            if(isOrbit){
                smoothFollow.enabled = false;
            } else {
                smoothFollow.enabled = true;
            }
        }

        var orbit = UnityEngine.Camera.main.GetComponent<FollowOrbit>();
        if(orbit){
            if(isOrbit){
                orbit.enabled = true;
            } else {
                orbit.enabled = false;
            }
        }

        AudioManager.Instance.Play("Click");
    }
}
