using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Makes this car mirror a Target car with simulated lag. Every frame, while a Target is set, it
/// starts two coroutines that record a UTC timestamp, wait 0.7 to 1.2 seconds, then act. One pushes
/// the Target's current pose and velocities into this object's MultiplayTransformInterpolation. The
/// other copies its throttle and steer onto this car. Since waits vary, a newer-stamped sample can
/// arrive first, and the interpolation then drops the older ones that come after it. Start must
/// have cached this object's components before Target is set.
/// </summary>
public class MultiplayFakeTransform : MonoBehaviour {

    private const float delayVariationTime = 0.5f;
    private Transform target;
    private Rigidbody targetRigidbody;
    private CarController targetCarController;
    private Rigidbody rigidbody;
    private CarController carController;
    private MultiplayTransformInterpolation transformInterpolation;
    private float delayTime = 0.7f;
    /// <summary>
    /// The setter reads components from the value right away, so it expects a non-null transform.
    /// </summary>
    public Transform Target {
        get { return target; }
        set {
            target = value;
            targetRigidbody = target.GetComponent<Rigidbody>();
            targetCarController = target.GetComponent<CarController>();
        }
    }
    public Vector3 Size = Vector3.one;
    public Vector3 Center = Vector3.zero;

    void Start()
    {
        rigidbody = transform.GetComponent<Rigidbody>();
        transformInterpolation = transform.GetComponent<MultiplayTransformInterpolation>();
        carController = transform.GetComponent<CarController>();
    }

    void Update()
    {
        if (Target != null) {
            // The delay is 0.7 plus up to 0.5, so it ranges from 0.7 to 1.2 seconds, and it is
            // shared by both coroutines started this frame.
            var time = delayTime + delayVariationTime * UnityEngine.Random.value;
            // Each frame starts one more coroutine of each kind, so about a second's worth of them
            // are in flight at once.
            StartCoroutine("EnumerableNotifyTargetTransfrom", time);
            StartCoroutine("EnumerableNotifyTargetInputAxis", time);
        }
    }

    private IEnumerator EnumerableNotifyTargetTransfrom(float t)
    {
        // The timestamp is taken before the wait, while the pose is read after it. A sample is
        // therefore stamped earlier than the state it carries.
        var time = System.DateTime.UtcNow.Ticks;
        yield return new WaitForSeconds(t);
        NotifyTargetTransfrom(time);
    }

    private void NotifyTargetTransfrom(long time)
    {
        var position = Target.position;
        var rotation = Target.rotation;
        var velocity = targetRigidbody.velocity;
        var angularVelocity = targetRigidbody.angularVelocity;

        transformInterpolation.SetTransformValues(position, rotation, velocity, angularVelocity, time);
    }

    private IEnumerator EnumerableNotifyTargetInputAxis(float t)
    {
        var time = System.DateTime.UtcNow.Ticks;
        yield return new WaitForSeconds(t);
        NotifyTargetInputAxis(time);
    }

    private void NotifyTargetInputAxis(long time)
    {
        // Input is copied with no timestamp check, so the last coroutine to finish wins.
        var throttle = targetCarController.throttle;
        var steer = targetCarController.steer;
        carController.throttle = throttle;
        carController.steer = steer;
    }

    private IEnumerator EnumerableNotifyTargetFireMachinegun(float t)
    {
        var time = System.DateTime.UtcNow.Ticks;
        yield return new WaitForSeconds(t);
        NotifyTargetFireMachinegun(time);
    }

    private void NotifyTargetFireMachinegun(long time)
    {
    }
}
