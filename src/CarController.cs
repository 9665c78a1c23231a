using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Drives an assembled car from throttle and steer, which a subclass sets in CarUpdate. There is
/// no physics engine: the car speeds up with its thrust against its mass, turns with its speed,
/// and moves along the ground.
/// </summary>
public class CarController : MonoBehaviour
{
    public float throttle;
    public float steer;
    public bool Dead;
    public bool IsUnderWater;
    public float Thrust;
    public float Output;
    public Vector3 Size;
    public List<Transform> frontWheels = new List<Transform>();
    public List<Transform> rearWheels = new List<Transform>();
    public float maxSteerAngle = 30f;

    protected Rigidbody carRigidbody;
    protected List<WheelCollider> wheelColliders = new List<WheelCollider>();

    public float Speed
    {
        get { return carRigidbody == null ? 0f : Vector3.Dot(carRigidbody.velocity, transform.forward); }
    }

    void Start()
    {
        carRigidbody = GetComponent<Rigidbody>();
        Initialise();
    }

    protected virtual void Initialise()
    {
    }

    protected virtual void CarUpdate()
    {
    }

    void FixedUpdate()
    {
        if (Dead)
        {
            throttle = 0f;
            steer = 0f;
            if (carRigidbody != null)
            {
                carRigidbody.velocity = Vector3.zero;
            }
            return;
        }
        CarUpdate();
        Drive(Time.fixedDeltaTime);
    }

    /// <summary>
    /// Thrust per mass speeds the car up (half under water), output caps the speed, and drag
    /// slows it when the throttle is off.
    /// </summary>
    protected void Drive(float dt)
    {
        if (carRigidbody == null || wheelColliders.Count == 0)
        {
            return;
        }
        float mass = Mathf.Max(carRigidbody.mass, 1f);
        float speed = Speed;
        float maxSpeed = Mathf.Max(Output / mass * 10f, 1f);
        float acceleration = Thrust / mass * 10f * (IsUnderWater ? 0.5f : 1f);
        speed += Mathf.Clamp(throttle, -1f, 1f) * acceleration * dt;
        if (Mathf.Abs(throttle) < 0.01f)
        {
            speed = Mathf.MoveTowards(speed, 0f, acceleration * dt);
        }
        speed = Mathf.Clamp(speed, -maxSpeed / 2f, maxSpeed);
        float turn = Mathf.Clamp(steer, -1f, 1f) * maxSteerAngle * Mathf.Clamp(speed / maxSpeed, -1f, 1f);
        transform.rotation = transform.rotation * Quaternion.Euler(0f, turn * dt * 3f, 0f);
        foreach (WheelCollider wheel in wheelColliders)
        {
            wheel.motorTorque = throttle * Thrust;
            wheel.steerAngle = frontWheels.Contains(wheel.transform) ? steer * maxSteerAngle : 0f;
        }
        carRigidbody.velocity = transform.forward * speed;
        transform.position += carRigidbody.velocity * dt;
    }

    /// <summary>
    /// A wheel collider on each tyre, sized to the tyre.
    /// </summary>
    public void SetupWheelColliders()
    {
        wheelColliders.Clear();
        foreach (Transform wheel in frontWheels.Concat(rearWheels))
        {
            WheelCollider wheelCollider = wheel.gameObject.AddComponent<WheelCollider>();
            Block block = wheel.GetComponentInParent<Block>();
            wheelCollider.radius = block != null ? block.GetSize().y / 2f : 0.5f;
            wheelCollider.suspensionDistance = wheelCollider.radius / 2f;
            wheelColliders.Add(wheelCollider);
        }
    }
}
