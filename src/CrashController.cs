using UnityEngine;

public class CrashController : MonoBehaviour {

	public CarAudio sound;
    public CarController car;

	private LayerMask boundaryLayer;
	
	void Start(){
		boundaryLayer = LayerMask.NameToLayer("Boundary");
	}

	void OnCollisionEnter(Collision collInfo) {

        // No sounds... dont worry about it...
        if (!sound || !car)
        {
            return;
        }

        if (enabled && collInfo.contacts.Length > 0) {
			// If we hit a boundary, ignore...
			if (collInfo.gameObject.layer == boundaryLayer) {
				return;
			}

			// Car crash sound effects...
			float velocity = Mathf.Clamp01(collInfo.relativeVelocity.magnitude * 0.08f);
			// Head-on hits count fully, while glancing ones still keep at least 0.3 of the value.
			velocity *= Mathf.Clamp01(0.3f+Mathf.Abs(Vector3.Dot(collInfo.relativeVelocity.normalized, collInfo.contacts[0].normal)));
			// This maps to 0.5..1, so light knocks are still heard. At 10 m/s with a glancing dot
			// of 0, the value is 0.8, then 0.24, then 0.62.
			velocity = velocity * 0.5f + 0.5f;
			// Coroutines cannot start on an inactive object.
			if (gameObject.activeSelf)
				StartCoroutine(sound.Crash(velocity));
		}
	}

	void OnTriggerEnter(Collider collider) {
        // No car... dont worry about it...
        if (!car)
        {
            return;
        }

        if (enabled && collider.tag == "Water") {
			car.IsUnderWater = true;
        }
	}

	void OnTriggerExit(Collider collider) {
        // No car... dont worry about it...
        if (!car)
        {
            return;
        }

        if (enabled && collider.tag == "Water") {
            car.IsUnderWater = false;
        }
    }
}
