using UnityEngine;

/// <summary>
/// An enemy car: it heads for the player's car, closes in to firing range and fires while the
/// player is ahead of it; close by, it backs up until it faces the player again.
/// </summary>
public class AICarController : CarController
{
    public float fireRange = 40f;
    public float fireAngle = 15f;
    public float stopRange = 8f;

    protected CarManager carManager;

    protected override void Initialise()
    {
        carManager = GetComponent<CarManager>();
    }

    protected override void CarUpdate()
    {
        GameObject player = GameObject.FindWithTag("Player");
        if (player == null || player.GetComponent<CarController>() == null || player.GetComponent<CarController>().Dead)
        {
            throttle = 0f;
            steer = 0f;
            return;
        }

        Vector3 toPlayer = player.transform.position - transform.position;
        toPlayer.y = 0f;
        Vector3 localDirection = transform.InverseTransformDirection(toPlayer);
        float angle = Mathf.Atan2(localDirection.x, localDirection.z) * Mathf.Rad2Deg;
        float distance = toPlayer.magnitude;

        // A car turns only with speed, on a fixed circle, and the other way when it backs up. So
        // within its stop range and not facing its target, it backs up: its nose then turns
        // toward a target inside its forward circle. It steers for the way it rolls, and so
        // keeps turning toward its target while it comes to a stop.
        bool backUp = distance <= stopRange && Mathf.Abs(angle) > fireAngle;
        steer = Mathf.Clamp(angle / maxSteerAngle, -1f, 1f) * (Speed < 0f ? -1f : 1f);
        throttle = backUp ? -1f : distance > stopRange ? 1f : 0f;

        if (distance <= fireRange && Mathf.Abs(angle) <= fireAngle)
        {
            carManager.ShootMachineguns(0f);
            carManager.ShootRocketLaunchers(0f);
        }
    }
}
