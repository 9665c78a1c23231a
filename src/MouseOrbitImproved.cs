using UnityEngine;

/// <summary>
/// Orbit camera on the main camera: it circles CenterPosition (the Target's position when one is
/// set) at a distance, turned by dragging ("Mouse X" and "Mouse Y" axes) while IsActivated.
/// </summary>
public class MouseOrbitImproved : MonoBehaviour
{
    public Transform Target;
    public float distance = 5.0f;
    public float distanceMin = 1f;
    public float distanceMax = 15f;
    public float xSpeed = 120.0f;
    public float ySpeed = 120.0f;
    public float yMinLimit = -20f;
    public float yMaxLimit = 80f;

    private bool isActivated = true;
    private Vector3 centerPosition;
    private float x = 30f;
    private float y = 20f;

    public bool IsActivated
    {
        get { return isActivated; }
        set { isActivated = value; }
    }

    public float Distance
    {
        get { return distance; }
        set { distance = Mathf.Clamp(value, distanceMin, distanceMax); }
    }

    public Vector3 CenterPosition
    {
        get { return centerPosition; }
        set { centerPosition = value; }
    }

    /// <summary>
    /// Where the camera stands relative to the centre.
    /// </summary>
    public Vector3 BasePosition
    {
        get { return Quaternion.Euler(y, x, 0) * new Vector3(0.0f, 0.0f, -distance); }
    }

    void LateUpdate()
    {
        if (isActivated)
        {
            x += Input.GetAxis("Mouse X") * xSpeed * 0.02f;
            y -= Input.GetAxis("Mouse Y") * ySpeed * 0.02f;
            y = Mathf.Clamp(y, yMinLimit, yMaxLimit);
        }

        Vector3 center = Target != null ? Target.position + centerPosition : centerPosition;
        transform.rotation = Quaternion.Euler(y, x, 0);
        transform.position = center + BasePosition;
    }
}
