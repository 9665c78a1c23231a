using UnityEngine;

/// <summary>
/// Battle camera that follows behind a car at a distance and height, easing after it as it turns.
/// </summary>
public class CarSmoothFollow : MonoBehaviour
{
    public Transform target;
    public Rigidbody parentRigidbody;
    public float distance = 7.0f;
    public float height = 3.0f;
    public float rotationDamping = 3.0f;
    public float heightDamping = 2.0f;

    void LateUpdate()
    {
        if (target == null)
        {
            return;
        }
        float wantedAngle = target.eulerAngles.y;
        float wantedHeight = target.position.y + height;
        float angle = Mathf.LerpAngle(transform.eulerAngles.y, wantedAngle, rotationDamping * Time.deltaTime);
        float currentHeight = Mathf.Lerp(transform.position.y, wantedHeight, heightDamping * Time.deltaTime);

        Vector3 position = target.position - Quaternion.Euler(0, angle, 0) * Vector3.forward * distance;
        position.y = currentHeight;
        transform.position = position;
        transform.LookAt(target);
    }
}
