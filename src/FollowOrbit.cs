using UnityEngine;

/// <summary>
/// Battle camera that circles a car, turned by dragging ("Mouse X" and "Mouse Y") and kept
/// between distanceMin and distanceMax.
/// </summary>
public class FollowOrbit : MonoBehaviour
{
    public Transform target;
    public float distance = 7.0f;
    public float distanceMin = 3.0f;
    public float distanceMax = 15.0f;
    public float xSpeed = 120.0f;
    public float ySpeed = 120.0f;

    private float x;
    private float y = 20f;

    void LateUpdate()
    {
        if (target == null)
        {
            return;
        }
        x += Input.GetAxis("Mouse X") * xSpeed * 0.02f;
        y = Mathf.Clamp(y - Input.GetAxis("Mouse Y") * ySpeed * 0.02f, -20f, 80f);
        distance = Mathf.Clamp(distance, distanceMin, distanceMax);

        Quaternion rotation = Quaternion.Euler(y, x, 0);
        transform.rotation = rotation;
        transform.position = target.position + rotation * new Vector3(0.0f, 0.0f, -distance);
    }
}
