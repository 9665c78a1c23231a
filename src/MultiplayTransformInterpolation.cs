/*
 * Applies the newest networked state to a remote car. The two setters store a sample only if its
 * timestamp is newer than the last stored one, then mark it dirty. In each physics step while
 * IsActive is set, Interpolate consumes a pending sample once. It sets throttle and steer from the
 * stored axis, applies both velocities, and moves the rigidbody straight to the stored pose.
 * Without a new sample, later steps leave the body to physics.
 */
using UnityEngine;

[RequireComponent(typeof(Transform))]
public class MultiplayTransformInterpolation : MonoBehaviour {

    public bool IsActive;
    private long lastTime;
    private bool isDirty;
    private float lastUpdateTime;
    private Rigidbody rigidbody;
    private CarController carController;
    private Vector3 lastPosition = Vector3.zero;
    private Quaternion lastRotation = Quaternion.identity;
    private Vector3 lastVelocity = Vector3.zero;
    private Vector3 lastAngularVelocity = Vector3.zero;
    private Vector2 lastInputAxis = Vector2.zero;
    private float updateFrequency = 0.1f;

    // Use this for initialization
    void Start()
    {
        rigidbody = GetComponent<Rigidbody>();
        carController = GetComponent<CarController>();
    }

    // Update is called once per frame
    void Update()
    {
        if (IsActive) {
        }
    }

    void FixedUpdate()
    {
        if (IsActive) {
            // This counts seconds since the last applied sample and is reset when a sample is
            // applied.
            lastUpdateTime += Time.fixedDeltaTime;
            Interpolate();
        }
    }

    public void SetTransformValues(Vector3 position, Quaternion rotation, Vector3 velocity,
                                   Vector3 angularVelocity, long time)
    {
        // Equal timestamps are rejected. This setter keeps lastInputAxis from the last
        // input-carrying call, or zero.
        if (time > lastTime) {
            lastPosition = position;
            lastRotation = rotation;
            lastVelocity = velocity;
            lastAngularVelocity = angularVelocity;
            lastTime = time;
            isDirty = true;
        }
    }

    public void SetTransformValueWithInput(Vector3 position, Quaternion rotation, Vector3 velocity,
                                           Vector3 angularVelocity, Vector2 axis, long time)
    {
        if (time > lastTime) {
            lastPosition = position;
            lastRotation = rotation;
            lastVelocity = velocity;
            lastAngularVelocity = angularVelocity;
            lastInputAxis = axis;
            lastTime = time;
            isDirty = true;
        }
    }

    private Vector3 ExpectCurrentPosition()
    {
        // It returns the last received position as is, whatever the elapsed time.
        var currentTime = MultiplayBattleManager.Instance.CommonDateTime.Ticks;
        long elapsedTime = currentTime - lastTime;
        var expectPosition = lastPosition;
        return expectPosition;
    }

    private void Interpolate()
    {
        if (isDirty) {
            // The axis y maps to throttle and x to steer.
            carController.throttle = lastInputAxis.y;
            carController.steer = lastInputAxis.x;
            rigidbody.velocity = lastVelocity;
            rigidbody.angularVelocity = lastAngularVelocity;
            lastUpdateTime = 0f;
            isDirty = false;

            var currentTime = MultiplayBattleManager.Instance.CommonDateTime.Ticks;
            // Ticks are 100 ns, so dividing by 100,000 gives 10 ms units. For example, 0.5 s is
            // 5,000,000 ticks, which gives 50.
            long elapsedTime = (currentTime - lastTime) / (100 * 1000);

            var expectPosition = ExpectCurrentPosition();
            Vector3 toPosition;
            Quaternion toRotation;
            // The move below goes to the received pose in one step, whatever these distance and
            // angle values are.
            float distance = Vector3.Distance(expectPosition, transform.position);
            float angle = Quaternion.Angle(lastRotation, transform.rotation);
            toPosition = expectPosition;
            toRotation = lastRotation;
            rigidbody.MovePosition(toPosition);
            rigidbody.MoveRotation(toRotation);
        }
    }
}
