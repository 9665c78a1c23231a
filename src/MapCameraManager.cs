/*
 * Makes the camera follow a target from above, copying its x and z each LateUpdate, so after the
 * target has moved, and easing rotation toward a straight-down view that follows the target's yaw.
 */
using UnityEngine;

public class MapCameraManager : MonoInstance<MapCameraManager> {

    private Transform target;
	private Transform m_Transform;
    private float speed = 1f;

    public Transform Target {
        get {
            return target;
        }
        set {
            target = value;
        }
    }

    void Start() {
		// The transform is cached here, and LateUpdate relies on this having run.
		m_Transform = transform;
    }
	
	void Update() {
		
	}

    void LateUpdate() {
        if(target == null) {
            return;
        }
		Vector3 pos = target.position;
		// The camera keeps its own height.
		m_Transform.position = new Vector3(pos.x, transform.position.y, pos.z);

		Quaternion targetRot = target.rotation;
		Quaternion hRot = Quaternion.Euler(90f, targetRot.eulerAngles.y, targetRot.eulerAngles.z);
		// Each frame closes a deltaTime times speed share of the remaining angle, about 0.017 at
		// 60 fps, so the turn slows as it nears the target.
		Quaternion xRot = Quaternion.Slerp(m_Transform.rotation, hRot, Time.deltaTime * speed);
		m_Transform.rotation = xRot;
    }
}
