/*
 * Applies lift to the nearest Rigidbody at or above this object each physics step, along the
 * wing's up direction and at its position.
 */
using UnityEngine;

public class Wing : MonoBehaviour {
    Rigidbody body;

    public float liftCoefficient = 0;

	void Start ()
	{
	    // The search starts at this object itself, so a Rigidbody on the same object is used
	    // first.
	    Transform parent = transform;

        // Get the first parent that has a Rigidbody component
	    while (parent != null && parent.GetComponent<Rigidbody>() == null) {
	        parent = parent.parent;
	    }

	    if (parent != null) {
	        body = parent.GetComponent<Rigidbody>();
	    }
	}

    void FixedUpdate() {
        if (body) {
            // Lift grows with speed squared: a coefficient of 0.5 at 10 units per second gives 0.5
            // * 100 = 50, and a negative coefficient pushes down.
            float lift = liftCoefficient*body.velocity.sqrMagnitude;
            body.AddForceAtPosition(lift*transform.up, transform.position);
        }
    }
}
